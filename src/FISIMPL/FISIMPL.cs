/*
 * Holds the process-wide static state of the FIS side. It picks the log location, builds one
 * service object per FISLib interface for the chosen platform and, in JSON-RPC mode, exposes those
 * services through FISJsonRpcServer. A host calls InitFISLogPath first, so that logging and, on
 * Android, the machine-info paths exist, and then calls Start, which registers services before the
 * RPC server resolves them through GetService. On Windows and WindowsHost, Start also pairs with
 * the ultrasound program over a named pipe, watches that process and raises CloseFISExeEvent when
 * it is gone. Stop undoes all of this so that Start can run again.
 */
namespace FISIMPL
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Threading;
    using FISLib;
    using FISLib.Consultation;
    using FISLib.Upgrade;
    using Alsaren.vCloud.Common.FIS.Log;
    using Alsaren.vCloud.FIS.CrossPlatform.Common;
    using Alsaren.vCloud.FIS.CrossPlatform.Common.Helper;
    using Log = Alsaren.IUS.Common.Log.Logger;

    public class FISIMPL
    {
        /// <summary>
        /// Maps each FISLib service interface type to the single instance registered for it.
        /// RegisterServices fills it, GetService reads it and DisposeAllService empties it.
        /// </summary>
        private static readonly Dictionary<Type, IService> _serviceDictionary = new Dictionary<Type, IService>();
        /// <summary>
        /// Exists only during the boot pairing in StartInWindows; DisposePipeServer sets it back to
        /// null afterwards.
        /// </summary>
        private static PipeServer _pipeServer;
        private static Alsaren.IUS.Common.Log.LogEngine _logEngine;
        /// <summary>
        /// Watchdog that polls for the paired ultrasound process. _cancellationTokenSource stops
        /// it, and either Stop or the watchdog itself can cancel that source.
        /// </summary>
        private static System.Threading.Tasks.Task _checkUltrasoundExeTask;
        private static CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Set by Start; Stop reads it to decide whether the RPC server and the notification sender
        /// need shutting down.
        /// </summary>
        internal static bool IsRunningJsonRpcMode { get; private set; }

        internal static UltrasoundMachineInfo UltrasoundMachineInfo { get; private set; }
        
        internal static FISPlatform Platform { get; private set; }

        public static bool IsConnectWithOldServer { get; private set; }

        public static string FISLogBasePath { get; private set; }

        /// <summary>
        /// Raised with a null sender in three cases: pairing fails, the received process name is
        /// blank, or the watched process disappears.
        /// </summary>
        public static event EventHandler CloseFISExeEvent;

        /// <summary>
        /// 初始化FIS日志文件的路径
        /// </summary>
        /// <param name="fisLogBaseDirectory">Log日志文件的基础路径，参数为null或空则取AppDomain.CurrentDomain.BaseDirectory</param>
        /// <param name="platform">基础平台(android or windows)</param>
        /// <param name="fisFolderDirectory">FIS组件的基础路径,和paltform变量有关，如果为android平台，则此参数必传</param>
        public static void InitFISLogPath(string fisLogBaseDirectory = null, FISPlatform platform = FISPlatform.Windows, string fisFolderDirectory = null)
        {
            // Platform is set here as well as in Start, so the Android branch below and later
            // SetUltrasoundMachineInfo calls see it before Start runs.
            Platform = platform;

            if (string.IsNullOrEmpty(fisLogBaseDirectory))
            {
                FISLogBasePath = AppDomain.CurrentDomain.BaseDirectory;
            }
            else
            {
                FISLogBasePath = fisLogBaseDirectory;
            }

            var fisLogDir = System.IO.Path.Combine(FISLogBasePath, "FISLogs");

            // On Android the machine info carries the FIS folder and the log path. If
            // SetUltrasoundMachineInfo has not supplied an info object yet, a placeholder with
            // empty fields is created.
            if (Platform == FISPlatform.Android)
            {
                if (UltrasoundMachineInfo == null)
                {
                    UltrasoundMachineInfo = new UltrasoundMachineInfo("", "", false, "", "", "", "", "", 0, 0, "");
                }

                // Without an explicit folder, the parent of the log base is used; for example, a
                // log base of D:\fis\data gives D:\fis.
                if (string.IsNullOrEmpty(fisFolderDirectory))
                {
                    System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(FISLogBasePath);
                    fisFolderDirectory = di.Parent.FullName;
                }

                UltrasoundMachineInfo.FISFolder = fisFolderDirectory;
                UltrasoundMachineInfo.FISLogPath = FISLogBasePath;
            }

            DirectoryHelper.CreateDirectory(fisLogDir);
            Alsaren.IUS.Common.Network.CommonInitializer.Initialize(fisLogDir);

            // The engine is registered only once. After Stop disposes it and sets it to null, a
            // later call registers a fresh engine and a new log writer.
            if (_logEngine == null)
            {
                _logEngine = new FISLogEngine();
                Log.RegisterEngine(_logEngine);
                InitLogWriter();
            }
        }

        /// <summary>
        /// Replaces the shared cross-platform log writer with a new LogWriter; InitFISLogPath also
        /// calls this whenever it registers a new log engine.
        /// </summary>
        public static void InitLogWriter()
        {
            CrossPlatformHelper.Instance.LogWriter = new LogWriter();
        }

        /// <summary>
        /// 启动FIS
        /// </summary>
        /// <param name="machineId">机器ID</param>
        /// <param name="platform">基础平台(android or windows)</param>
        /// <param name="isRunningJsonRpcMode">Need to Start JsonRPCMode?</param>
        public static void Start(string machineId, FISPlatform platform = FISPlatform.Windows, bool isRunningJsonRpcMode = true)
        {
            try
            {
                Log.WriteLineInfo("Ready To Start FISIMPL");

                // From here on, unhandled exceptions anywhere in the AppDomain are logged; both
                // the catch block below and Stop remove this handler again.
                AppDomain.CurrentDomain.UnhandledException += OnDomainOnUnhandledException;

                // A null or empty id is stored as "Unknown" instead of being left unset, whereas
                // ChangeMachineId ignores such ids.
                if (!string.IsNullOrEmpty(machineId))
                {
                    CommonParameter.Instance.MachineId = machineId;
                }
                else
                {
                    CommonParameter.Instance.MachineId = "Unknown";
                }

                Platform = platform;

                IsRunningJsonRpcMode = isRunningJsonRpcMode;

                var version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                Log.WriteLineInfo("FISIMPL Current Version is " + version);

                // Must come before the platform start below, because FISJsonRpcServer.Start
                // resolves every service through GetService and would throw for any service that
                // is missing.
                RegisterServices();

                // With JSON-RPC off, only the services are registered, and callers reach them
                // through GetService directly.
                if (IsRunningJsonRpcMode)
                {
                    switch (Platform)
                    {
                        //在Android_macOS平台下，进程不会退出，会造成桌面程序正常退出进程残留问题。所以此处是跟随WindowsHost一样
                        case FISPlatform.Windows:
                        case FISPlatform.WindowsHost:
                            StartInWindows();
                            break;

                        case FISPlatform.Android:
                            StartInAndroid();
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Rolls back a partial startup (the pipe, the services and the exception handler),
                // then rethrows so the caller sees the original exception.
                Log.WriteLineError(string.Format("FISIMPL Start Error,{0}", ex));
                DisposePipeServer();
                DisposeAllService();
                AppDomain.CurrentDomain.UnhandledException -= OnDomainOnUnhandledException;
                throw;
            }
        }

        public static void ChangeMachineId(string machineId)
        {
            if (!string.IsNullOrEmpty(machineId))
            {
                CommonParameter.Instance.MachineId = machineId;
            }
        }

        /// <summary>
        /// Both branches register the same thirteen interfaces and differ only in the Vid,
        /// LiveVideo, Consultation and Hardware implementations. Any other Platform value registers
        /// nothing, so later lookups throw. Dictionary.Add throws on a duplicate key, so a second
        /// call needs DisposeAllService, or Stop, in between.
        /// </summary>
        private static void RegisterServices()
        {
            switch (Platform)
            {
                //在Android_macOS平台下，此时WindowsHost是被Native调用的，所以参数应该跟Native一致
                case FISPlatform.WindowsHost:
                case FISPlatform.Windows:
                    ConnectionService connectionService = new ConnectionService();
                    _serviceDictionary.Add(typeof(FISLib.Connect.IConnectionService), connectionService);

                    RemedicalService remedicalService = new RemedicalService();
                    _serviceDictionary.Add(typeof(FISLib.Remedical.IRemedicalService), remedicalService);

                    VStationService vStationService = new VStationService();
                    _serviceDictionary.Add(typeof(FISLib.vStation.IVStationService), vStationService);

                    VidServiceForWindows vidService = new VidServiceForWindows();
                    _serviceDictionary.Add(typeof(FISLib.Vid.IVidService), vidService);

                    TranslatorService translatorService = new TranslatorService();
                    _serviceDictionary.Add(typeof(FISLib.Translator.ITranslatorService), translatorService);

                    UpgraderService upgradeService = new UpgraderService();
                    _serviceDictionary.Add(typeof(IUpgraderService), upgradeService);

                    TeachingService teachingService = new TeachingService();
                    _serviceDictionary.Add(typeof(FISLib.Teaching.ITeachingService), teachingService);

                    LiveVideoServiceForWindows liveVideoService = new LiveVideoServiceForWindows();
                    _serviceDictionary.Add(typeof(FISLib.LiveVideo.ILiveVideoService), liveVideoService);

                    LogService logService = new LogService();
                    _serviceDictionary.Add(typeof(FISLib.Log.ILogService), logService);

                    TestService testService = new TestService();
                    _serviceDictionary.Add(typeof(FISLib.Test.ITestService), testService);

                    ConsultationServiceForWindows consultationService = new ConsultationServiceForWindows();
                    _serviceDictionary.Add(typeof(IConsultationService), consultationService);

                    AfterSalesService afterSalesService = new AfterSalesService();
                    _serviceDictionary.Add(typeof(FISLib.AfterSales.IAfterSalesService), afterSalesService);

                    HardwareServiceForWindows hardwareService = new HardwareServiceForWindows();
                    _serviceDictionary.Add(typeof(FISLib.Hardware.IHardwareService), hardwareService);
                    break;
                case FISPlatform.Android:

                    ConnectionService connectionService_ = new ConnectionService();
                    _serviceDictionary.Add(typeof(FISLib.Connect.IConnectionService), connectionService_);

                    RemedicalService remedicalService_ = new RemedicalService();
                    _serviceDictionary.Add(typeof(FISLib.Remedical.IRemedicalService), remedicalService_);

                    VStationService vStationService_ = new VStationService();
                    _serviceDictionary.Add(typeof(FISLib.vStation.IVStationService), vStationService_);

                    VidServiceForAndroid vidService_ = new VidServiceForAndroid();
                    _serviceDictionary.Add(typeof(FISLib.Vid.IVidService), vidService_);

                    TranslatorService translatorService_ = new TranslatorService();
                    _serviceDictionary.Add(typeof(FISLib.Translator.ITranslatorService), translatorService_);

                    UpgraderService upgradeService_ = new UpgraderService();
                    _serviceDictionary.Add(typeof(IUpgraderService), upgradeService_);

                    TeachingService teachingService_ = new TeachingService();
                    _serviceDictionary.Add(typeof(FISLib.Teaching.ITeachingService), teachingService_);

                    LiveVideoServiceForAndroid liveVideoService_ = new LiveVideoServiceForAndroid();
                    _serviceDictionary.Add(typeof(FISLib.LiveVideo.ILiveVideoService), liveVideoService_);

                    LogService logService_ = new LogService();
                    _serviceDictionary.Add(typeof(FISLib.Log.ILogService), logService_);

                    TestService testService_ = new TestService();
                    _serviceDictionary.Add(typeof(FISLib.Test.ITestService), testService_);

                    ConsultationServiceForAndroid consultationService_ = new ConsultationServiceForAndroid();
                    _serviceDictionary.Add(typeof(IConsultationService), consultationService_);

                    AfterSalesService afterSalesService_ = new AfterSalesService();
                    _serviceDictionary.Add(typeof(FISLib.AfterSales.IAfterSalesService), afterSalesService_);

                    HardwareServiceForAndroid hardwareService_ = new HardwareServiceForAndroid();
                    _serviceDictionary.Add(typeof(FISLib.Hardware.IHardwareService), hardwareService_);
                    break;
            }
        }

        /// <summary>
        /// 获取注册过的服务
        /// </summary>
        public static T GetService<T>()
            where T : IService
        {
            // Lookup uses the exact type argument, so asking for a concrete class fails. For
            // example, GetService<ConnectionService>() throws even though an instance is
            // registered under IConnectionService.
            var type = typeof(T);
            if (_serviceDictionary.ContainsKey(type))
            {
                return (T)_serviceDictionary[type];
            }

            // A missing registration surfaces as a NullReferenceException instead of a null return
            // value.
            throw new NullReferenceException($"Can not find instance for type{type}");
        }

        /// <summary>
        /// Disposes each service that implements IDisposable in turn. A failure is logged and the
        /// loop moves on, so one service cannot block the rest. Clearing the dictionary afterwards
        /// lets RegisterServices add the same keys again.
        /// </summary>
        internal static void DisposeAllService()
        {
            foreach (var s in _serviceDictionary)
            {
                try
                {
                    var service = s.Value as IDisposable;
                    if (service != null)
                    {
                        service.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLineError($"Dispose Service {s.Key} failed, ex: {ex}");
                }
            }

            _serviceDictionary.Clear();

            Log.WriteLineInfo("FISIMPL DisposeAllService success");
        }

        /// <summary>
        /// Cancels the watchdog first so it stops polling, then disposes the services. The RPC
        /// server and notifications are stopped only if the last Start ran in JSON-RPC mode. The
        /// log engine is torn down after the messages that the earlier steps write.
        /// </summary>
        public static void Stop()
        {
            Log.WriteLineInfo("FISIMPL Stop Invoke");
            _cancellationTokenSource?.Cancel();

            DisposeAllService();

            if (IsRunningJsonRpcMode)
            {
                FISJsonRpcServer.Stop();
                NotificationSender.Dispose();
            }

            //切换服务器时，这里不释放Log的话，在启动新的FISIMPL的Log时会出现System.IO.IOException异常
            if (_logEngine != null)
            {
                _logEngine.Dispose();
                _logEngine = null;
            }
            AppDomain.CurrentDomain.UnhandledException -= OnDomainOnUnhandledException;
        }

        /// <summary>
        /// The flag is stored before the notification goes out, so a receiver that reads
        /// IsConnectWithOldServer sees the new value; the notification carries the same bool as its
        /// Params.
        /// </summary>
        public static void SetIsConnectWithOldServer(bool isConnectWithOldServer)
        {
            IsConnectWithOldServer = isConnectWithOldServer;


            NotificationSender.SendNotification(new FISLib.Notification.FISNotificationArgs()
            {
                //此通知不受IsReceiveNotification参数控制，一定会发送出去
                NotificationType = FISLib.Notification.FISNotificationType.TipMsg,
                Params = isConnectWithOldServer
            });
        }

        public static void SetUltrasoundMachineInfo(UltrasoundMachineInfo ultrasoundMachineInfo)
        {
            // A null argument is ignored, and the current info stays in place.
            if (ultrasoundMachineInfo == null)
            {
                return;
            }

            // On Android the incoming object takes over FISFolder and FISLogPath from the current
            // info, so the paths set by InitFISLogPath survive the replacement. This step needs a
            // current info object, which InitFISLogPath creates on Android.
            if (Platform == FISPlatform.Android && ultrasoundMachineInfo != null)
            {
                ultrasoundMachineInfo.FISFolder = UltrasoundMachineInfo.FISFolder;
                ultrasoundMachineInfo.FISLogPath = UltrasoundMachineInfo.FISLogPath;
            }

            UltrasoundMachineInfo = ultrasoundMachineInfo;
        }

        /// <summary>
        /// The RPC server and notifications start before pairing, so they are already running when
        /// a failed pairing only raises CloseFISExeEvent.
        /// </summary>
        private static void StartInWindows()
        {
            string processName = null;
            FISJsonRpcServer.Start();
            NotificationSender.Initialize();

            CreatePipeServer();
            Log.WriteLineInfo("FISMPL Start to Pair with Ultrasonic Software");
            // Start(60000) reports whether the ultrasound program connected. On success, the bytes
            // received first are the process name to watch, decoded as UTF-16 through
            // Encoding.Unicode.
            if (_pipeServer.Start(60000))
            {
                Log.WriteLineInfo("FISMPL Pair Success");
                var data = _pipeServer.ReceiveBytes();
                processName = System.Text.Encoding.Unicode.GetString(data);
                // The pipe serves only this handshake, and it is disposed right after either
                // outcome.
                DisposePipeServer();
            }
            else
            {
                Log.WriteLineError("FISMPL Pair Fail");
                DisposePipeServer();
                Log.WriteLineError("CloseFISExeEvent Start to Invoke");
                CloseFISExeEvent?.Invoke(null, EventArgs.Empty);
                return;
            }

            if (string.IsNullOrWhiteSpace(processName))
            {
                Log.WriteLineError("FISMPL The ProcessName is empty,CloseFISExeEvent Start to Invoke");
                CloseFISExeEvent?.Invoke(null, EventArgs.Empty);
                return;
            }

            // The local copy keeps the loop bound to this particular source, even if a later start
            // replaces the field.
            var cancellationTokenSource = _cancellationTokenSource = new CancellationTokenSource();
            _checkUltrasoundExeTask = new System.Threading.Tasks.Task(() =>
            {
                // Polls once per second while the process exists. Once the process is gone, the
                // loop cancels its own token so that it exits after this pass, ends the TRTCClient
                // helper process by name, and raises CloseFISExeEvent on a thread-pool task so the
                // handler does not run inside the watchdog.
                while (!cancellationTokenSource.IsCancellationRequested)
                {
                    try
                    {
                        var result = CheckIsUltrasoundExeExist(processName);
                        if (!result)
                        {
                            Log.WriteLineError("FISMPL checkUltrasoundExe Task:The UltrasoundExe is not Exist,it will Close");
                            cancellationTokenSource.Cancel();

                            // 强关 TRTCClient
                            ProcessHelper.FinishProcessByName("Alsaren.FIS.TRTCClient");

                            System.Threading.Tasks.Task.Run(() =>
                            {
                                Log.WriteLineError("CloseFISExeEvent Start to Invoke");
                                CloseFISExeEvent?.Invoke(null, EventArgs.Empty);
                            });
                        }
                        else
                        {
                            Thread.Sleep(1000);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed check is logged, and the loop keeps going until its token is
                        // cancelled.
                        Log.WriteLineError(string.Format("CheckUltrasoundExe Task Error:{0}", ex));
                    }
                }
            }, cancellationTokenSource.Token);

            _checkUltrasoundExeTask.Start();

            Log.WriteLineInfo("FISMPL Start checkUltrasoundExe Task");
        }

        /// <summary>
        /// Thin pass-throughs that let hosts write into the same FIS log; WriteInfoLog,
        /// WriteErrorLog and WriteWarnLog below do the same.
        /// </summary>
        public static void WriterLineInfo(string msg)
        {
            Log.WriteLineInfo(msg);
        }

        public static void WriteLineWarn(string msg)
        {
            Log.WriteLineWarn(msg);
        }

        public static void WriteLineError(string msg)
        {
            Log.WriteLineError(msg);
        }

        /// <summary>
        /// Reuses an existing pipe server if there is one. Its LogMsgThrow messages are forwarded
        /// to the FIS log through OnLogMsgThrow.
        /// </summary>
        private static void CreatePipeServer()
        {
            if (_pipeServer == null)
            {
                _pipeServer = new PipeServer("PipeForFISExeBootUpCheck");
                _pipeServer.LogMsgThrow += OnLogMsgThrow;
            }

            Log.WriteLineInfo("CreatePipeServer PipeForFISExeBootUpCheck Success");
        }

        /// <summary>
        /// Only logs when no pipe server exists, so the error path in Start can call it whether or
        /// not pairing began.
        /// </summary>
        private static void DisposePipeServer()
        {
            if (_pipeServer != null)
            {
                _pipeServer.Dispose();
                _pipeServer.LogMsgThrow -= OnLogMsgThrow;
                _pipeServer = null;
            }

            Log.WriteLineInfo("DisposePipeServer PipeForFISExeBootUpCheck Success");
        }

        /// <summary>
        /// Maps pipe log categories to logger levels. Unknown categories fall back to Info, and a
        /// null argument is ignored.
        /// </summary>
        private static void OnLogMsgThrow(object sender, FISLogEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            switch (e.LogType)
            {
                case FISDeviceLogCategory.Error:
                    Log.WriteLineError(e.Msg);
                    break;

                case FISDeviceLogCategory.Info:
                    Log.WriteLineInfo(e.Msg);
                    break;

                case FISDeviceLogCategory.Verbose:
                    Log.WriteLineVerbose(e.Msg);
                    break;

                case FISDeviceLogCategory.Warning:
                    Log.WriteLineWarn(e.Msg);
                    break;

                default:
                    Log.WriteLineInfo(e.Msg);
                    break;
            }
        }

        /// <summary>
        /// Android has no pipe pairing or process watchdog; only the RPC server and the
        /// notification sender start.
        /// </summary>
        private static void StartInAndroid()
        {
            FISJsonRpcServer.Start();
            NotificationSender.Initialize();
        }

        private static void OnDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Log.WriteLineError(string.Format("OnDomainOnUnhandledException:{0}", e.ExceptionObject));
        }

        private static bool CheckIsUltrasoundExeExist(string processName)
        {
            return ProcessHelper.IsProcessExistByName(processName);
        }


        /// <summary>
        /// 写入Info日志
        /// </summary>
        /// <param name="logMsg"></param>
        public static void WriteInfoLog(string logMsg)
        {
            Alsaren.IUS.Common.Log.Logger.WriteLineInfo(logMsg);
        }

        /// <summary>
        /// 写入Error日志
        /// </summary>
        /// <param name="logMsg"></param>
        public static void WriteErrorLog(string logMsg)
        {
            Alsaren.IUS.Common.Log.Logger.WriteLineError(logMsg);
        }

        /// <summary>
        /// 写出Warn日志
        /// </summary>
        /// <param name="logMsg"></param>
        public static void WriteWarnLog(string logMsg)
        {
            Alsaren.IUS.Common.Log.Logger.WriteLineWarn(logMsg);
        }
    }
}
