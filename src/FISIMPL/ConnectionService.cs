using System;
using FISLib;
using FISLib.Connect;
using FISLib.Consultation;
using FISLib.LiveVideo;
using FISLib.Remedical;
using Alsaren.IUS.Common.Log;
using Alsaren.IUS.Common.Utilities;
using System.Text;
using System.Collections.Generic;
using Alsaren.vCloud.Common.FIS;
using FISLib.Teaching;
using FISLib.Upgrade;
using FISLib.AfterSales;
using Alsaren.vCloud.FIS.CrossPlatform.Common;
using System.Reflection;
using System.Globalization;
using FISLib.Notification;
#if WIN || DEVELOPER
using WING;
using WING.SC;
#endif
namespace FISIMPL
{
    class ConnectionService : IConnectionService
    {
        private IvCloudTerminal _vCloudTerminal;
        private IvCloudTerminalV2 _vCloudTerminalV2;
        private string _serverUrl;
        public event EventHandler<FISDeviceStatusInfo> FISDeviceStatusChanged;
        private readonly object _loginLock = new object();
        public ConnectionService()
        {
            try
            {
                vCloudTerminalInitializer.Initialize(false);
            }
            catch (Exception e)
            {
                Logger.WriteLineError($"Connection Service Constructor Error:{e}");
            }
        }

        public UltrasoundMachineInfo UpdateUltrasoundMachineInfo(UltrasoundMachineInfo ultrasoundMachineInfo)
        {
            try
            {
                FISIMPL.SetUltrasoundMachineInfo(ultrasoundMachineInfo);
                return FISIMPL.UltrasoundMachineInfo;
            }
            catch (Exception e)
            {
                Logger.WriteLineError($"Connection Service UpdateUltrasoundMachineInfo Error:{e}");
                return FISIMPL.UltrasoundMachineInfo;
            }
        }

        public FISDeviceStatusInfo Connect(FISConnectionInfo fisConnectionInfo, bool isUseOldTerminalSdk, string uniqueId, string terminalId)
        {
            lock (_loginLock)
            {
                try
                {
                    var isOldServer = false;
                    var isHttps = true;
                    ServerTestResult selectedResult;
                    using (var serverSelector = new vCloudServerSelector(fisConnectionInfo.Server.Host,
                        fisConnectionInfo.Server.Port))
                    {
                        selectedResult = serverSelector.Select();
                    }
                    switch (selectedResult)
                    {
                        case ServerTestResult.NewHttps:
                        {
                            isOldServer = false;
                            isHttps = true;
                        }
                            break;
                        case ServerTestResult.NewHttp:
                        {
                            isOldServer = false;
                            isHttps = false;
                        }
                            break;
                        case ServerTestResult.Invalid:
                        {
                            switch (fisConnectionInfo.Server.Port)
                            {
                                case 9096:
                                {
                                    isOldServer = true;
                                    break;
                                }
                                case 80:
                                case 8303:
                                {
                                    isOldServer = false;
                                    isHttps = false;
                                    break;
                                }
                                default:
                                {
                                    isOldServer = false;
                                    break;
                                }
                            }
                        }
                            break;
                        case ServerTestResult.Old:
                        {
                            isOldServer = true;
                        }
                            break;
                    }
                    FISIMPL.SetIsConnectWithOldServer(isOldServer);
                    if (isOldServer)
                    {
                        return ConnectWithOldServer(fisConnectionInfo, isUseOldTerminalSdk, uniqueId, terminalId);
                    }
                    else
                    {
                        return ConnectWithNewServer(fisConnectionInfo, isHttps, isUseOldTerminalSdk, uniqueId, terminalId);
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteLineError($"Connection Service Connect Error:{e}");
                    return null;
                }
            }
        }

        private FISDeviceStatusInfo ConnectWithOldServer(FISConnectionInfo fisConnectionInfo, bool isUseOldTerminalSdk, string uniqueId, string terminalId)
        {
            string name = fisConnectionInfo.Account.Name;
            string password = fisConnectionInfo.Account.Password;

            if (FISIMPL.UltrasoundMachineInfo.IsNonDongleMode && !fisConnectionInfo.Account.IsUserDefined)
            {
                name = CommonParameter.Instance.MachineId;
            }

            if (!fisConnectionInfo.Account.IsUserDefined)
            {
                password = GetPasswordForDongleId(name);
            }
            
            var builder = new vCloudTerminalBuilder();
            _serverUrl = fisConnectionInfo.Server.ToString();
            var accountInfo = new Alsaren.vCloud.Common.FIS.AccountInfo()
            {
                Name = name,
                Password = password,
                IsUserDefined = fisConnectionInfo.Account.IsUserDefined
            };
            var connectionInfo = new Alsaren.vCloud.Common.FIS.ConnectionInfo()
            {
                ServerUrl = _serverUrl,
                Account = accountInfo,
                Organization = fisConnectionInfo.Organization,
                DeviceMode = FISIMPL.UltrasoundMachineInfo.USModel,
                SerialNumber = FISIMPL.UltrasoundMachineInfo.SerialNumber,
                USCPU = FISIMPL.UltrasoundMachineInfo.CPU,
                USOS = FISIMPL.UltrasoundMachineInfo.OSVersion,
                SoftwareVersion = FISIMPL.UltrasoundMachineInfo.USSoftwareVersion,
                EnabledFeatures = GetEnabledFeatureTypes(fisConnectionInfo.FISFeatureSettings),
                LoginSource = FISIMPL.UltrasoundMachineInfo.LoginSource,
                Platform = FISIMPL.UltrasoundMachineInfo.Platform,
                LanguageName = CultureInfo.CurrentCulture.Name,
                DeviceType = FISIMPL.UltrasoundMachineInfo.DeviceType,
                FISFolder = FISIMPL.UltrasoundMachineInfo.FISFolder,
                USScreenHeight = FISIMPL.UltrasoundMachineInfo.USScreenHeight,
                USScreenWidth = FISIMPL.UltrasoundMachineInfo.USScreenWidth,
                FISIMPLVersion = Assembly.GetExecutingAssembly().GetName().Version,
                IsOnlyUsedToRegister = false
            };
            if (_vCloudTerminal != null)
            {
                _vCloudTerminal.StatusChanged -= OnStatusChanged;
                _vCloudTerminal.Dispose();
                _vCloudTerminal = null;
            }
            if (_vCloudTerminalV2 != null)
            {
                _vCloudTerminalV2.StatusChanged -= OnStatusChanged;
                _vCloudTerminalV2.Dispose();
                _vCloudTerminalV2 = null;
            }
            _vCloudTerminal = builder.Connect(connectionInfo, isUseOldTerminalSdk, uniqueId, terminalId);
            UpdateServices();
            if (_vCloudTerminal == null)
            {
                return null;
            }
            _vCloudTerminal.StatusChanged += OnStatusChanged;
            return new FISDeviceStatusInfo()
            {
                UniqueId = _vCloudTerminal.UniqueId,
                Status = _vCloudTerminal.Status
            };
        }

        private FISDeviceStatusInfo ConnectWithNewServer(FISConnectionInfo fisConnectionInfo, bool isUseHttps, bool isUseOldTerminalSdk, string uniqueId, string terminalId)
        {
            string name = fisConnectionInfo.Account.Name;
            string password = fisConnectionInfo.Account.Password;
            
            if (FISIMPL.UltrasoundMachineInfo.IsNonDongleMode && !fisConnectionInfo.Account.IsUserDefined)
            {
                name = CommonParameter.Instance.MachineId;
            }

            if (!fisConnectionInfo.Account.IsUserDefined)
            {
                password = GetPasswordForDongleId(name);
            }

            var builder = new vCloudTerminalBuilderV2();
            _serverUrl = fisConnectionInfo.Server.ToString();
            var accountInfo = new Alsaren.vCloud.Common.FIS.AccountInfo()
            {
                Name = name,
                Password = password,
                IsUserDefined = fisConnectionInfo.Account.IsUserDefined
            };
            var connectionInfo = new Alsaren.vCloud.Common.FIS.ConnectionInfo()
            {
                ServerUrl = _serverUrl,
                Account = accountInfo,
                Organization = fisConnectionInfo.Organization,
                DeviceMode = FISIMPL.UltrasoundMachineInfo.USModel,
                SerialNumber = FISIMPL.UltrasoundMachineInfo.SerialNumber,
                USCPU = FISIMPL.UltrasoundMachineInfo.CPU,
                USOS = FISIMPL.UltrasoundMachineInfo.OSVersion,
                SoftwareVersion = FISIMPL.UltrasoundMachineInfo.USSoftwareVersion,
                EnabledFeatures = GetEnabledFeatureTypes(fisConnectionInfo.FISFeatureSettings),
                LoginSource = FISIMPL.UltrasoundMachineInfo.LoginSource,
                Platform = FISIMPL.UltrasoundMachineInfo.Platform,
                LanguageName = CultureInfo.CurrentCulture.Name,
                DeviceType = FISIMPL.UltrasoundMachineInfo.DeviceType,
                FISFolder = FISIMPL.UltrasoundMachineInfo.FISFolder,
                USScreenHeight = FISIMPL.UltrasoundMachineInfo.USScreenHeight,
                USScreenWidth = FISIMPL.UltrasoundMachineInfo.USScreenWidth,
                FISIMPLVersion = Assembly.GetExecutingAssembly().GetName().Version,
                IsOnlyUsedToRegister = false
            };
            if (_vCloudTerminal != null)
            {
                _vCloudTerminal.StatusChanged -= OnStatusChanged;
                _vCloudTerminal.Dispose();
                _vCloudTerminal = null;
            }
            if (_vCloudTerminalV2 != null)
            {
                _vCloudTerminalV2.StatusChanged -= OnStatusChanged;
                _vCloudTerminalV2.Dispose();
                _vCloudTerminalV2 = null;
            }
            _vCloudTerminalV2 = builder.Connect(connectionInfo, isUseHttps, isUseOldTerminalSdk, uniqueId, terminalId);
            UpdateServices();
            if (_vCloudTerminalV2 == null)
            {
                return null;
            }
            _vCloudTerminalV2.StatusChanged += OnStatusChanged;
            return new FISDeviceStatusInfo()
            {
                UniqueId = _vCloudTerminalV2.UniqueId,
                Status = _vCloudTerminalV2.Status
            };
        }

        public FISServerInfo GetFasterServer(bool isOldServer)
        {
            try
            {
                if (isOldServer)
                {
                    ServerInfo server = vCloudTerminalBuilder.GetFasterServer(FISIMPL.UltrasoundMachineInfo?.FISFolder);
                    if (server == null) return null;
                    return new FISServerInfo(server.Host, server.Port, true);
                }
                else
                {
                    ServerInfo server = vCloudTerminalBuilderV2.GetFasterServer(FISIMPL.UltrasoundMachineInfo?.FISFolder);
                    if (server == null) return null;
                    return new FISServerInfo(server.Host, server.Port, true);
                }
            }
            catch (Exception e)
            {
                Logger.WriteLineError($"Connection Service GetFasterServer Error:{e}");
                return null;
            }
        }

        public void Disconnect()
        {
            lock (_loginLock)
            {
                try
                {
                    if (_vCloudTerminal != null)
                    {
                        if (_vCloudTerminal.Status == TerminalStatus.Logon)
                        {
                            _vCloudTerminal.Disconnect();
                        }

                        _vCloudTerminal.StatusChanged -= OnStatusChanged;
                        _vCloudTerminal.Dispose();
                        _vCloudTerminal = null;
                    }
                    if (_vCloudTerminalV2 != null)
                    {
                        if (_vCloudTerminalV2.Status == TerminalStatus.Logon)
                        {
                            _vCloudTerminalV2.Disconnect();
                        }

                        _vCloudTerminalV2.StatusChanged -= OnStatusChanged;
                        _vCloudTerminalV2.Dispose();
                        _vCloudTerminalV2 = null;
                    }
                    UpdateServices();
                    return;
                }
                catch (Exception e)
                {
                    Logger.WriteLineError($"Connection Service Disconnect Error:{e}");
                    return;
                }
            }
        }

        public void UpdateFeatures(FISFeatureSettings featureSettings)
        {
            try
            {
                var vCloudFeatures = GetEnabledFeatureTypes(featureSettings);
                if (FISIMPL.IsConnectWithOldServer)
                {
                    _vCloudTerminal?.UpdateFeatures(vCloudFeatures);
                }
                else
                {
                    _vCloudTerminalV2?.UpdateFeatures(vCloudFeatures);
                }
                
                UpdateServices();
            }
            catch (Exception e)
            {
                Logger.WriteLineError($"Connection Service UpdateFeatures Error:{e}");
            }
        }
        /*
        + version1     V + dongleid+ N0
         */
        private string GetPasswordForDongleId(string dongleId)
        {
            string strPassword = "V1N" + dongleId + "N0";
            return MD5.GetHashString(strPassword, Encoding.Unicode).ToLower();
        }

        private void UpdateServices()
        {
            if (FISIMPL.IsConnectWithOldServer)
            {
                var remedicalService = (RemedicalService) FISIMPL.GetService<IRemedicalService>();
                remedicalService.Update(_vCloudTerminal);
                var teachingService = (TeachingService) FISIMPL.GetService<ITeachingService>();
                teachingService.Update(_vCloudTerminal);
                var upgraderService = (UpgraderService) FISIMPL.GetService<IUpgraderService>();
                upgraderService.Update(_vCloudTerminal);
                var afterSalesService = (AfterSalesService)FISIMPL.GetService<IAfterSalesService>();
                afterSalesService.Update(_vCloudTerminal);
                var logService = (LogService)FISIMPL.GetService<FISLib.Log.ILogService>();
                logService.Update(_vCloudTerminal);

                switch (FISIMPL.Platform)
                {
                    case FISPlatform.Windows:
                    case FISPlatform.WindowsHost:
                        {
                            var liveVideoService = (LiveVideoServiceForWindows)FISIMPL.GetService<ILiveVideoService>();
                            liveVideoService.Update(_vCloudTerminal);
                            var consultationService = (ConsultationServiceForWindows)FISIMPL.GetService<IConsultationService>();
                            consultationService.Update(_vCloudTerminal);
                        }
                        break;
                    case FISPlatform.Android:
                        {
                            var liveVideoService = (LiveVideoServiceForAndroid)FISIMPL.GetService<ILiveVideoService>();
                            liveVideoService.Update(_vCloudTerminal);
                            var consultationService = (ConsultationServiceForAndroid)FISIMPL.GetService<IConsultationService>();
                            consultationService.Update(_vCloudTerminal);
                        }
                        break;
                }
            }
            else
            {
                var remedicalService = (RemedicalService)FISIMPL.GetService<IRemedicalService>();
                remedicalService.UpdateV2(_vCloudTerminalV2);
                var afterSalesService = (AfterSalesService)FISIMPL.GetService<IAfterSalesService>();
                afterSalesService.UpdateV2(_vCloudTerminalV2);
                var upgraderService = (UpgraderService)FISIMPL.GetService<IUpgraderService>();
                upgraderService.UpdateV2(_vCloudTerminalV2);
                switch (FISIMPL.Platform)
                {
                    case FISPlatform.Windows:
                    case FISPlatform.WindowsHost:
                    {
                        var liveVideoService = (LiveVideoServiceForWindows) FISIMPL.GetService<ILiveVideoService>();
                        liveVideoService.UpdateV2(_vCloudTerminalV2);
                        var consultationService =
                            (ConsultationServiceForWindows) FISIMPL.GetService<IConsultationService>();
                        consultationService.UpdateV2(_vCloudTerminalV2);
                    }
                        break;
                    case FISPlatform.Android:
                    {
                        var liveVideoService = (LiveVideoServiceForAndroid) FISIMPL.GetService<ILiveVideoService>();
                        liveVideoService.UpdateV2(_vCloudTerminalV2);
                        var consultationService =
                            (ConsultationServiceForAndroid) FISIMPL.GetService<IConsultationService>();
                        consultationService.UpdateV2(_vCloudTerminalV2);
                    }
                        break;
                }
            }
        }

        private void OnStatusChanged(object sender, EventArgs e)
        {
            try
            {
                UpdateServices();
                if (FISIMPL.IsConnectWithOldServer)
                {
                    FISDeviceStatusInfo info = new FISDeviceStatusInfo()
                    {
                        Status = _vCloudTerminal.Status,
                        UniqueId = _vCloudTerminal.UniqueId
                    };
                    if (FISIMPL.IsRunningJsonRpcMode)
                    {
                        NotificationSender.SendNotification(new FISNotificationArgs()
                        {
                            Params = info,
                            NotificationType = FISNotificationType.DeviceStatusChanged
                        });
                    }
                    else
                    {
                        FISDeviceStatusChanged?.Invoke(this, info);
                    }
                }
                else
                {
                    FISDeviceStatusInfo info = new FISDeviceStatusInfo()
                    {
                        Status = _vCloudTerminalV2.Status,
                        UniqueId = _vCloudTerminalV2.UniqueId
                    };
                    if (FISIMPL.IsRunningJsonRpcMode)
                    {
                        NotificationSender.SendNotification(new FISNotificationArgs()
                        {
                            Params = info,
                            NotificationType = FISNotificationType.DeviceStatusChanged
                        });
                    }
                    else
                    {
                        FISDeviceStatusChanged?.Invoke(this, info);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"Connection Service OnStatusChanged Error:{ex}");
            }
        }

        private IEnumerable<TerminalFeatureType> GetEnabledFeatureTypes(FISFeatureSettings featureSettings)
        {
            List<TerminalFeatureType> features = new List<TerminalFeatureType>();
            features.Add(TerminalFeatureType.Gateway);
            features.Add(TerminalFeatureType.EchoLink);
            features.Add(TerminalFeatureType.MultiUser);

            if (featureSettings.RemedicalEnabled) features.Add(TerminalFeatureType.Remedical);
            if (featureSettings.TeachingEnabled) features.Add(TerminalFeatureType.Teaching);
            if (featureSettings.AfterSalesEnabled) features.Add(TerminalFeatureType.AfterSales);
            if (featureSettings.ConsultationEnabled) features.Add(TerminalFeatureType.Consultation);
            return features;
        }

        public IEnumerable<string> GetOrganizations(string keyWord)
        {
            try
            {
                if (!FISIMPL.IsConnectWithOldServer)
                {
                    Logger.WriteLineError("Get Organizations error: New Server doesn't support");
                    return null;
                }
                if (_vCloudTerminal == null)
                {
                    Logger.WriteLineError("Get Organizations error: _vcloudTerminal is null");
                    return null;
                }
                return _vCloudTerminal.GetOrganizations(keyWord);
            }
            catch (Exception e)
            {
                Logger.WriteLineError($"Connection Service GetOrganizations Error:{e}");
                return new List<string>();
            }
        }

        public bool UpdateDeviceOrganizationName(string organizationName, bool createNewOrganization)
        {
            try
            {
                if (!FISIMPL.IsConnectWithOldServer)
                {
                    Logger.WriteLineError("Update Terminal Organization Name error: New Server doesn't support");
                    return false;
                }
                if (_vCloudTerminal == null)
                {
                    Logger.WriteLineError("Update Terminal Organization Name error: _vcloudTerminal is null");
                    return false;
                }
                return _vCloudTerminal.UpdatelTerminalOrganizationName(organizationName, createNewOrganization);
            }
            catch (Exception e)
            {
                Logger.WriteLineError($"Connection Service UpdateDeviceOrganizationName Error:{e}");
                return false;
            }
        }

        public string GetOrganizationName()
        {
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_vCloudTerminal == null)
                    {
                        Logger.WriteLineError("Get Organization Name error: _vcloudTerminal is null");
                        return null;
                    }
                    return _vCloudTerminal.GetOrganizationName();
                }
                else
                {
                    if (_vCloudTerminalV2 == null)
                    {
                        Logger.WriteLineError("Get Organization Name error: _vcloudTerminalV2 is null");
                        return null;
                    }
                    return _vCloudTerminalV2.GetOrganizationName();
                }
            }
            catch (Exception e)
            {
                Logger.WriteLineError($"Connection Service GetOrganizationName Error:{e}");
                return null;
            }
        }

        public string GetCurrentFISPackageVersion()
        {
            try
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
            catch (Exception e)
            {
                Logger.WriteLineError($"Connection Service GetCurrentFISPackageVersion Error:{e}");
                return null;
            }
        }

        public bool IsEncryptedShow()
        {
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    Logger.WriteLineError("IsEncryptedShow error: Old Server doesn't support");
                    return false;
                }
                if (_vCloudTerminalV2 == null)
                {
                    Logger.WriteLineError("IsEncryptedShow error: _vCloudTerminalV2 is null");
                    return false;
                }
                return _vCloudTerminalV2.IsEncryptedShow();
            }
            catch (Exception e)
            {
                Logger.WriteLineError($"Connection Service IsEncryptedShow Error:{e}");
                return false;
            }
        }

        public bool SetIsEncryptedShow(bool isEncryptedShow)
        {
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    Logger.WriteLineError("SetIsEncryptedShow error: Old Server doesn't support");
                    return false;
                }
                if (_vCloudTerminalV2 == null)
                {
                    Logger.WriteLineError("SetIsEncryptedShow error: _vCloudTerminalV2 is null");
                    return false;
                }
                return _vCloudTerminalV2.SetIsEncryptedShow(isEncryptedShow);
            }
            catch (Exception e)
            {
                Logger.WriteLineError($"Connection Service SetIsEncryptedShow Error:{e}");
                return false;
            }
        }

        public void StopJsonRpcTransmission()
        {
            try
            {
                FISIMPL.Stop();
            }
            catch (Exception e)
            {
                Logger.WriteLineError($"Connection Service StopJsonRpcTransmission Error:{e}");
            }
        }

        public void Dispose()
        {
            try
            {
                Disconnect();
            }
            catch (Exception e)
            {
                Logger.WriteLineError($"Connection Service Dispose Error:{e}");
            }
        }

        public string GetQRStringForVCloudLogin()
        {
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_vCloudTerminal == null)
                    {
                        Logger.WriteLineError("GetQRStringForVCloudLogin error: _vCloudTerminal is null");
                        return null;
                    }

                    if (!string.IsNullOrWhiteSpace(_vCloudTerminal.UniqueId))
                    {
                        return $"VCloudTerminal://{_vCloudTerminal.UniqueId}";
                    }
                }
                else
                {
                    if (_vCloudTerminalV2 == null)
                    {
                        Logger.WriteLineError("GetQRStringForVCloudLogin error: _vCloudTerminalV2 is null");
                        return null;
                    }
                    if (!string.IsNullOrWhiteSpace(_vCloudTerminalV2.UniqueId))
                    {
                        return _vCloudTerminalV2.UniqueId;
                    }
                }

                return null;
            }
            catch (Exception e)
            {
                Logger.WriteLineError($"Connection Service GetQRStringForVCloudLogin Error:{e}");
                return null;
            }
        }

        public bool GetCurrentDeviceStatusIsLogon()
        {
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_vCloudTerminal != null)
                    {
                        return _vCloudTerminal.Status == TerminalStatus.Logon;
                    }
                }
                else
                {
                    if (_vCloudTerminalV2 != null)
                    {
                        return _vCloudTerminalV2.Status == TerminalStatus.Logon;
                    }
                }
                return false;
            }
            catch (Exception e)
            {
                Logger.WriteLineError($"Connection Service GetQRStringForVCloudLogin Error:{e}");
                return false;
            }
        }

        public void SetIsSonopost(bool isSonopost)
        {
            CommonParameter.Instance.SetIsSonopost(isSonopost);
        }

        public FISUSMachineInfoForFlutter GetUSMachineInfoForFlutter()
        {
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_vCloudTerminal == null)
                    {
                        Logger.WriteLineError("GetUSMachineInfoForFlutter error: _vCloudTerminal is null");

                        return new FISUSMachineInfoForFlutter(string.Empty, false, string.Empty, FISIMPL.Platform, false, FISIMPL.UltrasoundMachineInfo.HasMultiScreens, Assembly.GetExecutingAssembly().GetName().Version.ToString(), FISIMPL.UltrasoundMachineInfo.IsShowCloseButton);
                    }

                    var isConnected = _vCloudTerminal.Status == TerminalStatus.Logon;
                    var serverUrl = string.Empty;
                    var deviceCode = string.Empty;
                    if (isConnected)
                    {
                        serverUrl = _vCloudTerminal.Url;
                        deviceCode = _vCloudTerminal.DeviceCode;
                    }

                    return new FISUSMachineInfoForFlutter(serverUrl, false, deviceCode, FISIMPL.Platform, isConnected, FISIMPL.UltrasoundMachineInfo.HasMultiScreens, Assembly.GetExecutingAssembly().GetName().Version.ToString(), FISIMPL.UltrasoundMachineInfo.IsShowCloseButton);
                }
                else
                {
                    if (_vCloudTerminalV2 == null)
                    {
                        Logger.WriteLineError("GetUSMachineInfoForFlutter error: _vCloudTerminalV2 is null");

                        return new FISUSMachineInfoForFlutter(string.Empty, true, string.Empty, FISIMPL.Platform, false, FISIMPL.UltrasoundMachineInfo.HasMultiScreens, Assembly.GetExecutingAssembly().GetName().Version.ToString(), FISIMPL.UltrasoundMachineInfo.IsShowCloseButton);
                    }

                    var isConnected = _vCloudTerminalV2.Status == TerminalStatus.Logon;
                    var serverUrl = string.Empty;
                    var deviceCode = string.Empty;
                    bool useSSL = false;
                    if (isConnected)
                    {
                        serverUrl = _vCloudTerminalV2.Url;
                        deviceCode = _vCloudTerminalV2.DeviceCode;
                        useSSL = _vCloudTerminalV2.UseSSL;
                    }

                    return new FISUSMachineInfoForFlutter(serverUrl, useSSL, deviceCode, FISIMPL.Platform, isConnected, FISIMPL.UltrasoundMachineInfo.HasMultiScreens, Assembly.GetExecutingAssembly().GetName().Version.ToString(), FISIMPL.UltrasoundMachineInfo.IsShowCloseButton);
                }
            }
            catch (Exception e)
            {
                Logger.WriteLineError($"Connection Service GetUSMachineInfoForFlutter Error:{e}");
                return new FISUSMachineInfoForFlutter(string.Empty, true, string.Empty, FISIMPL.Platform, false, FISIMPL.UltrasoundMachineInfo.HasMultiScreens, Assembly.GetExecutingAssembly().GetName().Version.ToString(), FISIMPL.UltrasoundMachineInfo.IsShowCloseButton);
            }
        }
        public void HideFlyinsonoPageForFlutter()
        {
            try
            {
                Logger.WriteLineInfo("HideFlyinsonoPageForFlutter Invoke");
                if (FISIMPL.IsConnectWithOldServer)
                {
                    Logger.WriteLineError("HideFlyinsonoPageForFlutter error: Old Server doesn't support");
                    return;
                }
                NotificationSender.SendNotification(new FISNotificationArgs()
                {
                    NotificationType = FISNotificationType.FlyinUltrasoundHideButton
                });
            }
            catch (Exception e)
            {
                Logger.WriteLineError($"Connection Service HideFlyinsonoPageForFlutter Error:{e}");
            }
        }
        public void CloseFlyinsonoPageForFlutter()
        {
            try
            {
                Logger.WriteLineInfo("CloseFlyinsonoPageForFlutter Invoke");
                if (FISIMPL.IsConnectWithOldServer)
                {
                    Logger.WriteLineError("CloseFlyinsonoPageForFlutter error: Old Server doesn't support");
                    return;
                }
                NotificationSender.SendNotification(new FISNotificationArgs()
                {
                    NotificationType = FISNotificationType.CloseFlyinUltrasoundPage
                });
            }
            catch (Exception e)
            {
                Logger.WriteLineError($"Connection Service CloseFlyinsonoPageForFlutter Error:{e}");
            }
        }
    }
}
