/*
 * Adapts two upgrade features, an older IUpgraders and a newer IUpgradersV2 taken from terminal
 * objects, and routes package queries and downloads to one or the other depending on
 * FISIMPL.IsConnectWithOldServer. Update and UpdateV2 swap in a new feature instance, disposing
 * the previous one and cancelling the current download first. Downloads run on a background task
 * and share the single _cts field, which StopDownload cancels. Progress values and status codes
 * all go through OnDownloadProgressChanged, which sends a JSON-RPC notification or raises
 * DownloadProgressChanged. The codes are 2 after a download ends, fails or is rejected, 3 after a
 * cancelled download's files are deleted, and 4 when no package URL is found.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using FISLib;
using FISLib.Notification;
using FISLib.Upgrade;
using Alsaren.FIS.TRTCClient.Common;
using Alsaren.IUS.Common.Log;
using Alsaren.vCloud.Common.FIS;
using Alsaren.vCloud.Common.FIS.Upgraders;
using Alsaren.vCloud.FIS.CrossPlatform.Common.Helper;
using Alsaren.vCloud.Protocol.Messages.Upgrade;
using Alsaren.vCloud.Protocol.Infrastructures;

namespace FISIMPL
{
    public class UpgraderService : IUpgraderService
    {
        /// <summary>
        /// Feature used by every operation when FISIMPL.IsConnectWithOldServer is true; it is the
        /// only one whose ForceUpgraded event is subscribed.
        /// </summary>
        private IUpgraders _upgrader;
        /// <summary>
        /// Feature used by the download and lookup operations when not connected to the old server;
        /// GetLatestPackageInfo never uses it.
        /// </summary>
        private IUpgradersV2  _upgraderV2;
        /// <summary>
        /// Holds the source of the most recently started download from either feature; each new
        /// download overwrites it, so StopDownload reaches only the latest one.
        /// </summary>
        private CancellationTokenSource _cts;

        /// <summary>
        /// Raised only outside JSON-RPC mode, carrying both fractional progress values and the
        /// status codes 2, 3 and 4 in the same double.
        /// </summary>
        public event EventHandler<double> DownloadProgressChanged;
        /// <summary>
        /// Compares by reference, so passing a terminal that yields the same feature instance does
        /// nothing. A null terminal, or one without the feature, releases the current one and
        /// cancels the download.
        /// </summary>
        internal void Update(IvCloudTerminal vCloudTerminal)
        {
            try
            {
                var upgrader = vCloudTerminal?.GetFeature<IUpgraders>(TerminalFeatureType.Upgraders);
                if (upgrader != _upgrader)
                {
                    if (_upgrader != null)
                    {
                        // Unsubscribing before Dispose keeps the released feature from reaching
                        // OnForceUpgraded afterwards.
                        _upgrader.ForceUpgraded -= OnForceUpgraded;
                        _upgrader.Dispose();
                        _upgrader = null;
                    }

                    // Because _cts is shared, this also cancels a download started through the V2
                    // feature.
                    StopDownload();
                    _upgrader = upgrader;
                    if (_upgrader != null)
                    {
                        _upgrader.ForceUpgraded += OnForceUpgraded;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteLineError($"UpgraderService Update Error:{e}");
            }
        }
        
        /// <summary>
        /// Same swap as Update but for the V2 feature, which has no ForceUpgraded subscription, so
        /// only Dispose is needed on release.
        /// </summary>
        internal void UpdateV2(IvCloudTerminalV2 vCloudTerminalV2)
        {
            try
            {
                var upgrader = vCloudTerminalV2?.GetFeature<IUpgradersV2>(TerminalFeatureType.Upgraders);
                if (upgrader != _upgraderV2)
                {
                    if (_upgraderV2 != null)
                    {
                        _upgraderV2.Dispose();
                        _upgraderV2 = null;
                    }

                    StopDownload();
                    _upgraderV2 = upgrader;
                }
            }
            catch (Exception e)
            {
                Logger.WriteLineError($"UpgraderService UpdateV2 Error:{e}");
            }
        }
        
        /// <summary>
        /// Converts the feature's patch info and forwards it as a notification only in JSON-RPC
        /// mode; otherwise the event is dropped. Conversion or send errors are logged, not rethrown
        /// to the feature.
        /// </summary>
        private void OnForceUpgraded(object sender, UpgradePatchInfo e)
        {
            try
            {
                if (FISIMPL.IsRunningJsonRpcMode)   //仅json rpc模式
                {
                    var fisUpgradePatchInfo = FISConverter.ConvertToFISPatchInfo(e);
                    NotificationSender.SendNotification(new FISNotificationArgs()
                    {
                        NotificationType = FISNotificationType.ForceUpgraded,
                        Params = fisUpgradePatchInfo
                    });
                }
            }
            catch (Exception exception)
            {
                Logger.WriteLineError($"UpgraderService OnForceUpgraded Error:{exception}");
            }
        }

        /// <summary>
        /// Returns right after starting the background task; the outcome arrives later through
        /// OnDownloadProgressChanged. A missing feature or empty token or path reports 2
        /// synchronously on the caller's thread, and no task starts.
        /// </summary>
        public void DownloadPackage(string fileToken, string packagePath)
        {
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_upgrader == null)
                    {
                        Logger.WriteLineError("Download Package error: Upgrader feature is null");
                        OnDownloadProgressChanged(2);
                        return;
                    }

                    if (string.IsNullOrEmpty(packagePath) || string.IsNullOrEmpty(fileToken))
                    {
                        OnDownloadProgressChanged(2);
                        return;
                    }

                    // The local copy lets the task check its own source even after a later
                    // download replaces _cts.
                    var cts = _cts = new CancellationTokenSource();
                    Task.Run(() =>
                    {
                        try
                        {
                            _upgrader.DownloadPackage(fileToken, packagePath,
                                progress => OnDownloadProgressChanged(progress),
                                cts);
                            // The outcome is judged only from the token state when the feature's
                            // call returns: uncancelled reports 2, cancelled deletes files and
                            // reports 3.
                            if (!cts.IsCancellationRequested)
                            {
                                OnDownloadProgressChanged(2);
                            }
                            else
                            {
                                // The temporary file is the target path plus ".tmp", e.g.
                                // "pkg.zip" gives "pkg.zip.tmp"; both the target and the temporary
                                // file are deleted.
                                string packageTmpFilePath = packagePath + ".tmp";
                                //Cancel后要删除下载到的本地文件
                                FileHelper.DeleteFile(packagePath);
                                FileHelper.DeleteFile(packageTmpFilePath);
                                OnDownloadProgressChanged(3);
                            }
                        }
                        catch (Exception e)
                        {
                            // An exception inside the task is logged and reported with the same
                            // code 2 used for a finished download.
                            Logger.WriteLineError($"Download Package Task Error:{e}");
                            OnDownloadProgressChanged(2);
                        }
                    });
                }
                else
                {
                    // Mirrors the old-server branch using the V2 feature.
                    if (_upgraderV2 == null)
                    {
                        Logger.WriteLineError("Download Package error: UpgraderV2 feature is null");
                        OnDownloadProgressChanged(2);
                        return;
                    }

                    if (string.IsNullOrEmpty(packagePath) || string.IsNullOrEmpty(fileToken))
                    {
                        OnDownloadProgressChanged(2);
                        return;
                    }

                    // Captured locally for the same reason as in the old-server branch.
                    var cts = _cts = new CancellationTokenSource();
                    Task.Run(() =>
                    {
                        try
                        {
                            _upgraderV2.DownloadPackage(fileToken, packagePath,
                                progress => OnDownloadProgressChanged(progress),
                                cts);
                            // Same rule: the token state at return decides between code 2 and the
                            // cleanup with code 3.
                            if (!cts.IsCancellationRequested)
                            {
                                OnDownloadProgressChanged(2);
                            }
                            else
                            {
                                //Cancel后要删除下载到的本地文件
                                string packageTmpFilePath = packagePath + ".tmp";
                                FileHelper.DeleteFile(packagePath);
                                FileHelper.DeleteFile(packageTmpFilePath);
                                OnDownloadProgressChanged(3);
                            }
                        }
                        catch (Exception e)
                        {
                            // Logged and reported as 2, matching the old-server branch.
                            Logger.WriteLineError($"Download Package Task Error:{e}");
                            OnDownloadProgressChanged(2);
                        }
                    });
                }
                
            }
            catch (Exception e)
            {
                // Covers only the synchronous setup; exceptions from the background task are
                // handled inside the task.
                Logger.WriteLineError($"UpgraderService DownloadPackage Error:{e}");
            }
        }

        /// <summary>
        /// In JSON-RPC mode the value goes out as a DownloadProgressChanged notification and the
        /// event is not raised. Otherwise event handlers run on whatever thread calls this, which
        /// may be the download task's thread or the feature's progress callback thread.
        /// </summary>
        private void OnDownloadProgressChanged(double e)
        {
            try
            {
                if (FISIMPL.IsRunningJsonRpcMode)   //仅json rpc模式
                {
                    NotificationSender.SendNotification(new FISNotificationArgs()
                    {
                        Params = e,
                        NotificationType = FISNotificationType.DownloadProgressChanged
                    });
                }
                else
                {
                    DownloadProgressChanged?.Invoke(this, e);
                }
            }
            catch (Exception exception)
            {
                Logger.WriteLineError($"UpgraderService OnDownloadProgressChanged Error:{exception}");
            }
        }

        /// <summary>
        /// Answers only when connected to the old server; in every other case, with a missing
        /// feature, or on any exception it returns null.
        /// </summary>
        public FISUpgradePatchInfo GetLatestPackageInfo(FISDevicePatchType patchType, FISPlatform fisPlatform)
        {
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_upgrader == null)
                    {
                        Logger.WriteLineError("Get Latest Package Info error: Upgrader feature is null");
                        return null;
                    }

                    // OSX64 is the default; None and iPad map to it, Windows to Windows, FUS to
                    // Android, and any other platform value keeps OSX64.
                    ClientOSType clientOSType = ClientOSType.OSX64;
                    switch (fisPlatform)
                    {
                        case FISPlatform.None:
                        case FISPlatform.iPad:
                            clientOSType = ClientOSType.OSX64;
                            break;
                        case FISPlatform.Windows:
                            clientOSType = ClientOSType.Windows;
                            break;
                        case FISPlatform.FUS:
                            clientOSType = ClientOSType.Android;
                            break;
                    }

                    return FISConverter.ConvertToFISPatchInfo(_upgrader.GetLatestFISPatch(patchType, clientOSType));
                }

                return null;
            }
            catch (Exception e)
            {
                Logger.WriteLineError($"UpgraderService GetLatestPackageInfo Error:{e}");
                return null;
            }
        }

        /// <summary>
        /// Only requests cancellation and does not wait; the file cleanup and code 3 come from the
        /// download task once the feature's call returns. Does nothing when no download has been
        /// started.
        /// </summary>
        public void StopDownload()
        {
            try
            {
                _cts?.Cancel();
            }
            catch (Exception e)
            {
                Logger.WriteLineError($"UpgraderService StopDownload Error:{e}");
            }
        }


        /// <summary>
        /// Asks the feature for a full package for the given platform and version, then downloads
        /// it to packagePath. Unlike DownloadPackage, a missing feature only logs and reports no
        /// code, and packagePath is not checked for being empty.
        /// </summary>
        public void DownloadPackageForSonopost(string packagePath, FISPlatform platform, string version)
        {
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_upgrader == null)
                    {
                        Logger.WriteLineError("DownloadPackageForSonopost error: Upgrader feature is null");
                        return;
                    }

                    // iOS is the default; None and iPad map to it, Windows to Windows, FUS to
                    // Android.
                    Alsaren.vCloud.Protocol.Messages.Upgrade.UpgradePlatform upgradePlatform =
                        Alsaren.vCloud.Protocol.Messages.Upgrade.UpgradePlatform.iOS;
                    switch (platform)
                    {
                        case FISPlatform.None:
                        case FISPlatform.iPad:
                            upgradePlatform = Alsaren.vCloud.Protocol.Messages.Upgrade.UpgradePlatform.iOS;
                            break;
                        case FISPlatform.Windows:
                            upgradePlatform = Alsaren.vCloud.Protocol.Messages.Upgrade.UpgradePlatform.Windows;
                            break;
                        case FISPlatform.FUS:
                            upgradePlatform = Alsaren.vCloud.Protocol.Messages.Upgrade.UpgradePlatform.Android;
                            break;
                    }

                    Alsaren.vCloud.Common.FIS.Upgraders.UpgradeInfo upgradeInfo = _upgrader.IsHasNewPackage(upgradePlatform,
                        Alsaren.vCloud.Protocol.Messages.Upgrade.UpgradeType.Full,
                        version);
                    // An empty UpgradeUrl means no package was found: code 4 is reported, no task
                    // starts, and _cts is left unchanged.
                    if (string.IsNullOrEmpty(upgradeInfo.UpgradeUrl))
                    {
                        OnDownloadProgressChanged(4);
                        return;
                    }

                    // Local copy so the task's cancellation check is unaffected by later
                    // downloads.
                    var cts = _cts = new CancellationTokenSource();
                    Task.Run(() =>
                    {
                        try
                        {
                            // Uses the overload taking the looked-up UpgradeInfo rather than a
                            // file token.
                            _upgrader.DownloadPackage(packagePath, upgradeInfo, progress => OnDownloadProgressChanged(progress), cts);
                            if (!cts.IsCancellationRequested)
                            {
                                OnDownloadProgressChanged(2);
                            }
                            else
                            {
                                // Same cleanup as DownloadPackage: the target and its ".tmp"
                                // companion are deleted before reporting 3.
                                string packageTmpFilePath = packagePath + ".tmp";
                                //Cancel后要删除下载到的本地文件
                                FileHelper.DeleteFile(packagePath);
                                FileHelper.DeleteFile(packageTmpFilePath);
                                OnDownloadProgressChanged(3);
                            }
                        }
                        catch (Exception e)
                        {
                            // Task failures are logged and reported as 2.
                            Logger.WriteLineError($"Download Package Task Error:{e}");
                            OnDownloadProgressChanged(2);
                        }
                    });
                }
                else
                {
                    // V2 branch, with the same platform mapping, lookup and download flow as the
                    // old-server branch.
                    if (_upgraderV2 == null)
                    {
                        Logger.WriteLineError("DownloadPackageForSonopost error: UpgraderV2 feature is null");
                        return;
                    }

                    Alsaren.vCloud.Protocol.Messages.Upgrade.UpgradePlatform upgradePlatform =
                        Alsaren.vCloud.Protocol.Messages.Upgrade.UpgradePlatform.iOS;
                    switch (platform)
                    {
                        case FISPlatform.None:
                        case FISPlatform.iPad:
                            upgradePlatform = Alsaren.vCloud.Protocol.Messages.Upgrade.UpgradePlatform.iOS;
                            break;
                        case FISPlatform.Windows:
                            upgradePlatform = Alsaren.vCloud.Protocol.Messages.Upgrade.UpgradePlatform.Windows;
                            break;
                        case FISPlatform.FUS:
                            upgradePlatform = Alsaren.vCloud.Protocol.Messages.Upgrade.UpgradePlatform.Android;
                            break;
                    }

                    Alsaren.vCloud.Common.FIS.Upgraders.UpgradeInfo upgradeInfo = _upgraderV2.IsHasNewPackage(upgradePlatform,
                        Alsaren.vCloud.Protocol.Messages.Upgrade.UpgradeType.Full,
                        version);
                    // Empty URL reports 4 and starts no download, as in the old-server branch.
                    if (string.IsNullOrEmpty(upgradeInfo.UpgradeUrl))
                    {
                        OnDownloadProgressChanged(4);
                        return;
                    }

                    // Captured locally so this task checks its own token.
                    var cts = _cts = new CancellationTokenSource();
                    Task.Run(() =>
                    {
                        try
                        {
                            // Same UpgradeInfo overload, called on the V2 feature.
                            _upgraderV2.DownloadPackage(packagePath, upgradeInfo, progress => OnDownloadProgressChanged(progress), cts);
                            if (!cts.IsCancellationRequested)
                            {
                                OnDownloadProgressChanged(2);
                            }
                            else
                            {
                                //Cancel后要删除下载到的本地文件
                                string packageTmpFilePath = packagePath + ".tmp";
                                FileHelper.DeleteFile(packagePath);
                                FileHelper.DeleteFile(packageTmpFilePath);
                                OnDownloadProgressChanged(3);
                            }
                        }
                        catch (Exception e)
                        {
                            // Logged and reported as 2.
                            Logger.WriteLineError($"Download Package Task Error:{e}");
                            OnDownloadProgressChanged(2);
                        }
                    });
                }
                
            }
            catch (Exception e)
            {
                Logger.WriteLineError($"UpgraderService DownloadPackageForSonopost Error:{e}");
            }
        }

        /// <summary>
        /// The old-server feature is queried by unique code alone and ipAddress is ignored; the V2
        /// feature receives both. Null comes back for a missing feature or any exception.
        /// </summary>
        public FISUpgradePackageInfo GetPackageByUniqueCode(string uniqueCode, string ipAddress)
        {
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_upgrader == null)
                    {
                        Logger.WriteLineError("GetPackageByUniqueCode error: Upgrade feature is null");
                        return null;
                    }

                    return FISConverter.ConvertUpgradePackageInfoToFISUpgradePackageInfo(_upgrader.GetUltrasoundMachineLatestPackageInfo(uniqueCode));
                }
                else
                {
                    if (_upgraderV2 == null)
                    {
                        Logger.WriteLineError("GetPackageByUniqueCode error: UpgradeV2 feature is null");
                        return null;
                    }

                    return FISConverter.ConvertUpgradePackageInfoToFISUpgradePackageInfo(_upgraderV2.GetUltrasoundMachineLatestPackageInfo(uniqueCode, ipAddress));
                }
            }
            catch (Exception e)
            {
                Logger.WriteLineError($"UpgraderService GetPackageByUniqueCode Error:{e}");
            }

            return null;
        }

        /// <summary>
        /// Update(null) unsubscribes and disposes the old-server feature and cancels the download;
        /// UpdateV2(null) disposes the V2 feature. Both catch their own errors, so the outer catch
        /// only logs errors raised outside them.
        /// </summary>
        public void Dispose()
        {
            try
            {
                Update(null);
                UpdateV2(null);
            }
            catch (Exception e)
            {
                Logger.WriteLineError($"UpgraderService Dispose Error:{e}");
            }
        }
    }
}
