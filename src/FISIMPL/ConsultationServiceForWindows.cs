/*
 * Connects a terminal's consultation feature to the rest of the program. Each call goes to either
 * the first-generation feature (_consultation) or the second one (_consultationV2), depending on
 * FISIMPL.IsConnectWithOldServer, and feature events are turned into NotificationSender
 * notifications. Update and UpdateV2 attach or detach a feature and its handlers; in JSON-RPC mode
 * they also open named pipe clients that carry raw frames for ultrasound image, ultrasound camera,
 * local video and each remote member. Per-stream size caches decide when a size-change
 * notification goes out ahead of the bytes. _lock guards the mute list and the remote pipe map,
 * and _flutterLocker runs the Flutter-facing calls one at a time.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text.Json;
using System.Collections.Generic;
using Alsaren.FIS.TRTCClient.Common;
using Alsaren.IUS.Common.Log;
using Alsaren.vCloud.Common.FIS;
using Alsaren.vCloud.Common.FIS.Consultation;
using Alsaren.vCloud.Common.FIS.FLYINSONOLogin;
using Alsaren.vCloud.Common.FIS.Remedicals;
using Alsaren.vCloud.FIS.CrossPlatform.Common;
using Alsaren.vCloud.FIS.CrossPlatform.Common.LiveVideo;
using Alsaren.vCloud.Protocol.Infrastructures;
using FISLib;
using FISLib.Remedical;
using FISLib.Consultation;
using FISLib.LiveVideo;
using FISLib.Notification;

namespace FISIMPL
{
    /// <summary>
    /// 实时视频服务
    /// </summary>
    internal class ConsultationServiceForWindows : IConsultationService
    {
        /// <summary>
        /// 实时视频功能
        /// </summary>
        private IConsultation _consultation;
        /// <summary>
        /// 实时视频功能V2
        /// </summary>
        private IConsultationV2 _consultationV2;

        /// <summary>
        /// 图像尺寸列表
        /// </summary>
        private readonly ConcurrentDictionary<string, ImageSize> _remoteImageSizeList = new ConcurrentDictionary<string, ImageSize>();
        /// <summary>
        /// 远端视频管道客户端列表
        /// </summary>
        private readonly ConcurrentDictionary<string, PipeClient> _remoteVideoPipeClientList = new ConcurrentDictionary<string, PipeClient>();

        /// <summary>
        /// 超声影像管道客户端
        /// </summary>
        private PipeClient _ultrasoundImagePipeClient;
        /// <summary>
        /// 超声相机管道客户端
        /// </summary>
        private PipeClient _ultrasoundCameraPipeClient;
        /// <summary>
        /// 远程会诊视频数据管道客户端
        /// </summary>
        private PipeClient _consultationLocalVideoPipeClient;


        /// <summary>
        /// 超声影像图像宽度
        /// </summary>
        private int _ultrasoundImageWidth;
        /// <summary>
        /// 超声影像图像高度
        /// </summary>
        private int _ultrasoundImageHeight;

        /// <summary>
        /// 超声相机图像宽度
        /// </summary>
        private int _ultrasoundCameraWidth;
        /// <summary>
        /// 超声相机图像高度
        /// </summary>
        private int _ultrasoundCameraHeight;

        /// <summary>
        /// 本地图像宽
        /// </summary>
        private int _localImageWidth;
        /// <summary>
        /// 本地图像高
        /// </summary>
        private int _localImageHeight;

        /// <summary>
        /// 是否显示软键盘
        /// </summary>
        private bool _isSoftKeyBoardShown;

        /// <summary>
        /// 锁对象
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Flutter锁对象
        /// </summary>
        private readonly object _flutterLocker = new object();

        /// <summary>
        /// 静音视频的用户列表
        /// </summary>
        private List<string> _muteVideoUserList = new List<string>();

        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="vcloudTerminal">设备对象</param>
        internal void Update(IvCloudTerminal vcloudTerminal)
        {
            // Swaps the first-generation feature taken from the terminal. Passing null, as Dispose
            // does, only tears down the current feature. Passing the instance already held changes
            // nothing because of the reference check, so handlers are never subscribed twice. Any
            // exception is logged and not rethrown, so the caller's own terminal update goes on.
            try
            {
                // The null-conditional call gives null when no terminal is passed in, which leads
                // to the teardown-only path below.
                var newConsultation = vcloudTerminal?.GetFeature<IConsultation>(TerminalFeatureType.Consultation); //获取功能项;
                // This compares references, not Equals. Only a different instance, or a change to
                // or from null, runs the detach and attach sequence.
                if (!ReferenceEquals(newConsultation, _consultation))
                {
                    // Every handler is detached before the old feature is disposed, so events
                    // raised during or after its disposal no longer reach this service.
                    if (_consultation != null)
                    {
                        // Sixteen handlers are removed here, one for each of the sixteen added
                        // below. A handler added below but missing here would stay subscribed on
                        // the old object after a swap.
                        _consultation.UserStatusChanged -= OnUserStatusChanged;
                        _consultation.ConsultationRecordsChanged -= OnConsultationRecordsChanged;
                        _consultation.ConsultationRecordUpdated -= OnConsultationRecordUpdated;
                        _consultation.ConsultationDisconnected -= OnConsultationDisconnected;
                        _consultation.ConsultationRequestArrived -= OnConsultationRequestArrived;
                        _consultation.JoinConsultationNotifyArrived -= OnJoinConsultationNotifyArrived;
                        _consultation.RejectConsultationNotifyArrived -= OnRejectConsultationNotifyArrived;
                        _consultation.ConsultationLocalVideoFrameArrived -= OnConsultationLocalVideoFrameArrived;
                        _consultation.ConsultationRemoteVideoFrameArrived -= OnConsultationRemoteVideoFrameArrived;
                        _consultation.UltrasoundImageFrameArrived -= OnUltrasoundImageFrameArrived;
                        _consultation.UltrasoundCameraFrameArrived -= OnUltrasoundCameraFrameArrived;
                        _consultation.ConsultationMemberChangedNotificationArrived -= OnConsultationMemberNotificationArrived;
                        _consultation.InteractiveBoardInfoArrived -= OnInteractiveBoardInfoArrived;
                        _consultation.ClearInteractiveBoardArrived -= OnClearInteractiveBoardArrived;
                        _consultation.EmergencyConsultationRequestArrived -= OnEmergencyConsultationRequestArrived;
                        _consultation.MuteVideoUserListNotifyArrived -= OnMuteVideoUserListNotifyArrived;
                        // The old feature is disposed and the field cleared before the new one is
                        // stored. From here on, the public methods treat the old-server feature as
                        // absent and return their missing-feature results.
                        _consultation.Dispose();
                        _consultation = null;

                        // Pipes are created only in JSON-RPC mode further down, so teardown checks
                        // the same flag and leaves non-RPC runs without pipe work.
                        if (FISIMPL.IsRunningJsonRpcMode)
                        {
                            // Each fixed pipe is disposed, its log handler removed and its field
                            // cleared. The frame handlers write to these fields directly on every
                            // frame.
                            _ultrasoundImagePipeClient.Dispose();
                            _ultrasoundImagePipeClient.LogMsgThrow -= OnLogMsgThrow;
                            _ultrasoundImagePipeClient = null;


                            _ultrasoundCameraPipeClient.Dispose();
                            _ultrasoundCameraPipeClient.LogMsgThrow -= OnLogMsgThrow;
                            _ultrasoundCameraPipeClient = null;

                            _consultationLocalVideoPipeClient.Dispose();
                            _consultationLocalVideoPipeClient.LogMsgThrow -= OnLogMsgThrow;
                            _consultationLocalVideoPipeClient = null;

                            // The remote pipe map is drained under _lock. The frame handler takes
                            // the same lock when it creates a remote pipe, so creating a pipe and
                            // this teardown do not run at the same time.
                            lock (_lock)
                            {
                                // ConcurrentDictionary.Keys returns a snapshot of the keys, so
                                // reading entries inside the loop does not fail on concurrent
                                // change. The map is cleared only after every client in the
                                // snapshot has been disposed.
                                foreach (var id in _remoteVideoPipeClientList.Keys)
                                {
                                    // The pipe name is logged before disposal, so the log shows
                                    // which per-member pipe, named with the member id as suffix,
                                    // was closed.
                                    Logger.WriteLineInfo("Close Consultation Remote Video Pipe Client " + _remoteVideoPipeClientList[id].PipeName);
                                    _remoteVideoPipeClientList[id].Dispose();
                                    _remoteVideoPipeClientList[id].LogMsgThrow -= OnLogMsgThrow;
                                }

                                // Sizes are cleared together with the pipes. A member who sends
                                // frames again later gets a new pipe, a new
                                // NewRemoteVideoPipeClientStarted and a new first-size
                                // notification. The mute list is reset too.
                                _remoteVideoPipeClientList.Clear();
                                _remoteImageSizeList.Clear();
                                _muteVideoUserList.Clear();
                            }
                        }
                    }

                    // The new feature, possibly null, is stored before its handlers are attached.
                    // A handler that fires as soon as it is attached, such as the remote frame
                    // handler that queries the live state, already finds the new instance.
                    _consultation = newConsultation;

                    // A null feature stops here, leaving the service detached with no pipes and
                    // with the size caches as they were.
                    if (_consultation != null)
                    {
                        // The handler set for the first generation includes the record, user
                        // status, join, reject and emergency events, which UpdateV2 does not
                        // attach.
                        _consultation.UserStatusChanged += OnUserStatusChanged;
                        _consultation.ConsultationRecordsChanged += OnConsultationRecordsChanged;
                        _consultation.ConsultationRecordUpdated += OnConsultationRecordUpdated;
                        _consultation.UltrasoundImageFrameArrived += OnUltrasoundImageFrameArrived;
                        _consultation.UltrasoundCameraFrameArrived += OnUltrasoundCameraFrameArrived;
                        _consultation.ConsultationDisconnected += OnConsultationDisconnected;
                        _consultation.ConsultationRequestArrived += OnConsultationRequestArrived;
                        _consultation.JoinConsultationNotifyArrived += OnJoinConsultationNotifyArrived;
                        _consultation.RejectConsultationNotifyArrived += OnRejectConsultationNotifyArrived;
                        _consultation.ConsultationLocalVideoFrameArrived += OnConsultationLocalVideoFrameArrived;
                        _consultation.ConsultationRemoteVideoFrameArrived += OnConsultationRemoteVideoFrameArrived;
                        _consultation.ConsultationMemberChangedNotificationArrived += OnConsultationMemberNotificationArrived;
                        _consultation.InteractiveBoardInfoArrived += OnInteractiveBoardInfoArrived;
                        _consultation.ClearInteractiveBoardArrived += OnClearInteractiveBoardArrived;
                        _consultation.EmergencyConsultationRequestArrived += OnEmergencyConsultationRequestArrived;
                        _consultation.MuteVideoUserListNotifyArrived += OnMuteVideoUserListNotifyArrived;

                        // Each pipe name is a fixed string that the receiving side has to use too.
                        // The second argument is true only on Mac, so the client can pick its
                        // platform transport.
                        if (FISIMPL.IsRunningJsonRpcMode)
                        {
                            // The three fixed pipes are created in the order camera, image, local
                            // video. Their teardown above uses a different order, which does not
                            // matter because each one is handled on its own.
                            _ultrasoundCameraPipeClient = new PipeClient("PipeForConsultationUltrasoundCameraData", FISIMPL.Platform == FISPlatform.Mac);
                            _ultrasoundCameraPipeClient.LogMsgThrow += OnLogMsgThrow;
                            // Start is called after the log handler is attached, so any log event
                            // raised while starting already reaches OnLogMsgThrow.
                            _ultrasoundCameraPipeClient.Start();

                            _ultrasoundImagePipeClient = new PipeClient("PipeForConsultationUltrasoundImageData", FISIMPL.Platform == FISPlatform.Mac);
                            _ultrasoundImagePipeClient.LogMsgThrow += OnLogMsgThrow;
                            _ultrasoundImagePipeClient.Start();

                            _consultationLocalVideoPipeClient = new PipeClient("PipeForConsultationLocalVideoFrameData", FISIMPL.Platform == FISPlatform.Mac);
                            _consultationLocalVideoPipeClient.LogMsgThrow += OnLogMsgThrow;
                            _consultationLocalVideoPipeClient.Start();
                        }

                        // The cached sizes go back to zero, so the first frame of each stream with
                        // a nonzero width or height differs from the cache. That frame then sends
                        // a size notification before its bytes go to the pipe.
                        _localImageWidth = 0;
                        _localImageHeight = 0;
                        _ultrasoundCameraWidth = 0;
                        _ultrasoundCameraHeight = 0;
                        _ultrasoundImageWidth = 0;
                        _ultrasoundImageHeight = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(Update)} Error:{ex}");
            }
        }
        

        /// <summary>
        /// 更新V2
        /// </summary>
        /// <param name="vcloudTerminal">设备对象</param>
        internal void UpdateV2(IvCloudTerminalV2 vcloudTerminal)
        {
            // Does the same job as Update for the second-generation feature, with a different
            // handler set. The record, user status, join, reject and emergency events are left
            // out, and the local patient switch, web consultation start, live consultation change
            // and terminal info events are added. Both methods write the same pipe fields and size
            // caches.
            try
            {
                // As in Update, a null terminal gives a null feature and leads to the
                // teardown-only path.
                var newConsultationV2 = vcloudTerminal?.GetFeature<IConsultationV2>(TerminalFeatureType.Consultation); //获取功能项;
                // The same reference check as Update: calling again with the same instance does
                // nothing, and calling with null while already detached does nothing.
                if (!ReferenceEquals(newConsultationV2, _consultationV2))
                {
                    if (_consultationV2 != null)
                    {
                        // Fourteen handlers are removed here and the same fourteen are added
                        // below. The two lists must stay in step so that a swap leaves no handler
                        // on a disposed feature.
                        _consultationV2.ConsultationDisconnected -= OnConsultationDisconnected;
                        _consultationV2.ConsultationRequestArrived -= OnConsultationRequestArrived;
                        _consultationV2.ConsultationLocalVideoFrameArrived -= OnConsultationLocalVideoFrameArrived;
                        _consultationV2.ConsultationRemoteVideoFrameArrived -= OnConsultationRemoteVideoFrameArrived;
                        _consultationV2.UltrasoundImageFrameArrived -= OnUltrasoundImageFrameArrived;
                        _consultationV2.UltrasoundCameraFrameArrived -= OnUltrasoundCameraFrameArrived;
                        _consultationV2.ConsultationMemberChangedNotificationArrived -= OnConsultationMemberNotificationArrived;
                        _consultationV2.InteractiveBoardInfoArrived -= OnInteractiveBoardInfoArrived;
                        _consultationV2.ClearInteractiveBoardArrived -= OnClearInteractiveBoardArrived;
                        _consultationV2.MuteVideoUserListNotifyArrived -= OnMuteVideoUserListNotifyArrived;
                        _consultationV2.SwitchToLocalPatientEvent -= OnSwitchToLocalPatientEvent;
                        _consultationV2.StartWebConsultationEvent -= OnStartWebConsultationEvent;
                        _consultationV2.ChangeLiveConsultationEvent -= OnChangeLiveConsultationEvent;
                        _consultationV2.TerminalInfoChangedEvent -= OnTerminalInfoChangedEvent;
                        // The old feature is disposed and cleared before the pipes, so no new
                        // frame events arrive from it while its pipes are being closed.
                        _consultationV2.Dispose();
                        _consultationV2 = null;

                        // The same pipe teardown as in Update follows: the three fixed pipes and
                        // every remote pipe are disposed, and the size map and mute list are
                        // cleared under _lock.
                        if (FISIMPL.IsRunningJsonRpcMode)
                        {
                            _ultrasoundImagePipeClient.Dispose();
                            _ultrasoundImagePipeClient.LogMsgThrow -= OnLogMsgThrow;
                            _ultrasoundImagePipeClient = null;


                            _ultrasoundCameraPipeClient.Dispose();
                            _ultrasoundCameraPipeClient.LogMsgThrow -= OnLogMsgThrow;
                            _ultrasoundCameraPipeClient = null;

                            _consultationLocalVideoPipeClient.Dispose();
                            _consultationLocalVideoPipeClient.LogMsgThrow -= OnLogMsgThrow;
                            _consultationLocalVideoPipeClient = null;

                            // _lock keeps this drain from running at the same time as remote pipe
                            // creation in OnConsultationRemoteVideoFrameArrived.
                            lock (_lock)
                            {
                                foreach (var id in _remoteVideoPipeClientList.Keys)
                                {
                                    Logger.WriteLineInfo("Close Consultation Remote Video Pipe Client " + _remoteVideoPipeClientList[id].PipeName);
                                    _remoteVideoPipeClientList[id].Dispose();
                                    _remoteVideoPipeClientList[id].LogMsgThrow -= OnLogMsgThrow;
                                }

                                _remoteVideoPipeClientList.Clear();
                                _remoteImageSizeList.Clear();
                                _muteVideoUserList.Clear();
                            }
                        }
                    }

                    // The new second-generation feature, possibly null, is stored before its
                    // handlers are attached.
                    _consultationV2 = newConsultationV2;

                    if (_consultationV2 != null)
                    {
                        // The frame handlers are attached first here. They are the same methods
                        // Update uses, so both generations feed the same pipes and caches.
                        _consultationV2.UltrasoundImageFrameArrived += OnUltrasoundImageFrameArrived;
                        _consultationV2.UltrasoundCameraFrameArrived += OnUltrasoundCameraFrameArrived;
                        _consultationV2.ConsultationDisconnected += OnConsultationDisconnected;
                        _consultationV2.ConsultationRequestArrived += OnConsultationRequestArrived;
                        _consultationV2.ConsultationLocalVideoFrameArrived += OnConsultationLocalVideoFrameArrived;
                        _consultationV2.ConsultationRemoteVideoFrameArrived += OnConsultationRemoteVideoFrameArrived;
                        _consultationV2.ConsultationMemberChangedNotificationArrived += OnConsultationMemberNotificationArrived;
                        _consultationV2.InteractiveBoardInfoArrived += OnInteractiveBoardInfoArrived;
                        _consultationV2.ClearInteractiveBoardArrived += OnClearInteractiveBoardArrived;
                        _consultationV2.MuteVideoUserListNotifyArrived += OnMuteVideoUserListNotifyArrived;
                        // These four handlers exist only for the second generation and forward
                        // their events as notifications after converting them.
                        _consultationV2.SwitchToLocalPatientEvent += OnSwitchToLocalPatientEvent;
                        _consultationV2.StartWebConsultationEvent += OnStartWebConsultationEvent;
                        _consultationV2.ChangeLiveConsultationEvent += OnChangeLiveConsultationEvent;
                        _consultationV2.TerminalInfoChangedEvent += OnTerminalInfoChangedEvent;

                        // The same three fixed pipe names as in Update are used, so the receiving
                        // side reads from the same pipes whichever generation is active.
                        if (FISIMPL.IsRunningJsonRpcMode)
                        {
                            _ultrasoundCameraPipeClient = new PipeClient("PipeForConsultationUltrasoundCameraData", FISIMPL.Platform == FISPlatform.Mac);
                            _ultrasoundCameraPipeClient.LogMsgThrow += OnLogMsgThrow;
                            _ultrasoundCameraPipeClient.Start();

                            _ultrasoundImagePipeClient = new PipeClient("PipeForConsultationUltrasoundImageData", FISIMPL.Platform == FISPlatform.Mac);
                            _ultrasoundImagePipeClient.LogMsgThrow += OnLogMsgThrow;
                            _ultrasoundImagePipeClient.Start();

                            _consultationLocalVideoPipeClient = new PipeClient("PipeForConsultationLocalVideoFrameData", FISIMPL.Platform == FISPlatform.Mac);
                            _consultationLocalVideoPipeClient.LogMsgThrow += OnLogMsgThrow;
                            _consultationLocalVideoPipeClient.Start();
                        }

                        // The size caches drop to zero so that each stream's first frame announces
                        // its size.
                        _localImageWidth = 0;
                        _localImageHeight = 0;
                        _ultrasoundCameraWidth = 0;
                        _ultrasoundCameraHeight = 0;
                        _ultrasoundImageWidth = 0;
                        _ultrasoundImageHeight = 0;
                        // The recorded soft keyboard state is reset as well. After a swap, a hide
                        // request from OperateSoftKeyBoard is therefore not forwarded until a show
                        // request has been seen.
                        _isSoftKeyBoardShown = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(UpdateV2)} Error:{ex}");
            }
        }

        /// <summary>
        /// 终端信息发生改变
        /// </summary>
        /// <param name="sender">发生对象</param>
        /// <param name="e">终端信息</param>
        private void OnTerminalInfoChangedEvent(object sender, TerminalInfo e)
        {
            // Converts the terminal info into the device info shape that notification listeners
            // receive and sends it as ConsultationTerminalInfoChanged. If the conversion throws,
            // the error is logged and nothing is sent.
            try
            {
                var deviceInfo = e.ConvertTerminalInfoToFISDeviceInfo();
                NotificationSender.SendNotification(new FISNotificationArgs{Params = deviceInfo, NotificationType = FISNotificationType.ConsultationTerminalInfoChanged});
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(OnTerminalInfoChangedEvent)} Error:{ex}");
            }
        }

        /// <summary>
        /// 实时会诊状态发生改变
        /// </summary>
        /// <param name="sender">发生对象</param>
        /// <param name="e">实时会诊状态改变类型</param>
        private void OnChangeLiveConsultationEvent(object sender, ChangeLiveConsultationrResult e)
        {
            // Converts the feature's live consultation change result into its FIS counterpart and
            // sends it as LiveConsultationStateUpdated. Only the second generation raises this
            // event here.
            try
            {
                var liveConsultationStateUpdateStatus = e.ConvertChangeLiveConsultationrResultToFISChangeLiveConsultationrResult();
                NotificationSender.SendNotification(new FISNotificationArgs { Params = liveConsultationStateUpdateStatus, NotificationType = FISNotificationType.LiveConsultationStateUpdated });
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(OnChangeLiveConsultationEvent)} Error:{ex}");
            }
        }

        /// <summary>
        /// 入驻打开WEB实时会诊事件
        /// </summary>
        /// <param name="sender">发生对象</param>
        /// <param name="e">Url</param>
        private void OnStartWebConsultationEvent(object sender, string e)
        {
            // Forwards the web consultation address to listeners as StartWebConsultationEvent.
            try
            {
                // A null or empty address is dropped without a notification or a log line.
                if (string.IsNullOrEmpty(e))
                {
                    return;
                }

                NotificationSender.SendNotification(new FISNotificationArgs { Params = e, NotificationType = FISNotificationType.StartWebConsultationEvent });
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(OnStartWebConsultationEvent)} Error:{ex}");
            }
        }
        
        /// <summary>
        /// 切换本地患者事件
        /// </summary>
        /// <param name="sender">发生对象</param>
        /// <param name="e">切换本地患者数据</param>
        private void OnSwitchToLocalPatientEvent(object sender, vCloudExamInfo e)
        {
            // Converts the exam info carried by the local patient switch into the FIS exam info
            // type and sends it as SwitchToLocalPatientEvent.
            try
            {
                var givingVCloudExamInfo = e.ConvertvCloudExamInfoToFISvCloudExamInfo();
                NotificationSender.SendNotification(new FISNotificationArgs { Params = givingVCloudExamInfo, NotificationType = FISNotificationType.SwitchToLocalPatientEvent});
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(OnSwitchToLocalPatientEvent)} Error:{ex}");
            }
        }

        /// <summary>
        /// 静音视频用户列表通知
        /// </summary>
        /// <param name="sender">发生对象</param>
        /// <param name="e">静音视频用户数据</param>
        private void OnMuteVideoUserListNotifyArrived(object sender, List<string> e)
        {
            // The list is replaced under _lock because OnConsultationRemoteVideoFrameArrived reads
            // it under the same lock for every remote frame. Reading and replacing it therefore
            // never overlap.
            lock (_lock)
            {
                // Null means no member is muted, so the stored list is emptied rather than set to
                // null. This keeps the Contains call in the frame handler free of a null check.
                if (e == null)
                {
                    _muteVideoUserList.Clear();
                }
                else
                {
                    // ToList copies the incoming list, so later changes the sender makes to its
                    // own list do not alter which members' frames are dropped.
                    _muteVideoUserList = e.ToList();
                }
            }

            // The notification goes out after the lock is released and carries the original
            // argument, null included, not the stored copy. This handler has no try/catch of its
            // own, unlike the other event handlers here.
            NotificationSender.SendNotification(new FISNotificationArgs { NotificationType = FISNotificationType.MuteVideoUserListChanged, Params = e });
        }

        /// <summary>
        /// 登录
        /// </summary>
        /// <param name="userName">用户名</param>
        /// <param name="password">密码</param>
        public void Login(string userName, string password)
        {
            // Logs in only on the old server. On the new server, listeners still get an answer: a
            // UserStatusChanged notification with NotSupport status, no user id or name, and the
            // scan flag false.
            try
            {
                // Most old-server calls below follow the same order: check the server flag, check
                // that the first-generation feature is present, then call it inside a try that
                // logs any exception.
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_consultation == null)
                    {
                        Logger.WriteLineError("Consultation FLYINSONO user login error: Consultation feature is null");
                        return;
                    }

                    _consultation.Login(userName, password, false);
                }
                else
                {
                    Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} doesn't support {nameof(Login)} for new Server");
                    NotificationSender.SendNotification(new FISNotificationArgs { Params = new FISUserLoginStatusArgs(FISConsultationUserLoginStatus.NotSupport, null, null, false), NotificationType = FISNotificationType.UserStatusChanged });
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(Login)} Error:{ex}");
            }
        }

        /// <summary>
        /// 登出
        /// </summary>
        public void Logoff()
        {
            // Logs off only on the old server. Unlike Login, the new-server branch only writes a
            // log line and sends no notification.
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_consultation == null)
                    {
                        Logger.WriteLineError("Consultation FLYINSONO user logoff error: Consultation feature is null");
                        return;
                    }

                    _consultation.LogOff();
                }
                else
                {
                    Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} doesn't support {nameof(Logoff)} for new Server");
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(Logoff)} Error:{ex}");
            }
        }

        /// <summary>
        /// 获得二维码
        /// </summary>
        /// <returns>二维码</returns>
        public string GetQRCodeInfoForScanLogin()
        {
            // Fetches the scan-login code text from the first-generation feature.
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_consultation == null)
                    {
                        Logger.WriteLineError("Consultation GetQRCodeInfoForScanLogin error: Consultation feature is null");
                        // Every failure path, the caught exception included, returns an empty
                        // string rather than null, so callers can test the result with
                        // string.IsNullOrEmpty.
                        return "";
                    }

                    return _consultation.GetQRCodeInfoForScanLogin();
                }
                else
                {
                    Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} doesn't support {nameof(GetQRCodeInfoForScanLogin)} for new Server");
                    return "";
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(GetQRCodeInfoForScanLogin)} Error:{ex}");
                return "";
            }
        }

        /// <summary>
        /// 接受会诊请求
        /// </summary>
        /// <param name="cameraHardwareId">摄像头硬件ID</param>
        /// <param name="micHardwareId">麦克风硬件ID</param>
        /// <param name="speakerHardwareId">扬声器硬件ID</param>
        public FISLiveStates AcceptConsultation(string cameraHardwareId, string micHardwareId, string speakerHardwareId)
        {
            // The call methods in this group share one result scheme. DeviceError means the
            // old-server feature is missing, NotSupport means a new server, UnkownError means an
            // exception was caught, and otherwise the feature's own state is returned.
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_consultation == null)
                    {
                        Logger.WriteLineError("Consultation accept Consultation request error: Consultation feature is null");
                        return FISLiveStates.DeviceError;
                    }

                    // The three hardware ids are passed through unchecked; choosing the devices is
                    // left to the feature.
                    return _consultation.AcceptConsultation(cameraHardwareId, micHardwareId, speakerHardwareId);
                }
                else
                {
                    Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} doesn't support {nameof(AcceptConsultation)} for new Server");
                    return FISLiveStates.NotSupport;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(AcceptConsultation)} Error:{ex}");
                return FISLiveStates.UnkownError;
            }
        }

        /// <summary>
        /// 拒绝会诊请求
        /// </summary>
        /// <returns>操作结果</returns>
        public FISLiveStates RejectConsultation()
        {
            // Rejects a pending request on the old server, with the same result scheme as
            // AcceptConsultation.
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_consultation == null)
                    {
                        Logger.WriteLineError("Consultation reject Consultation request error: Consultation feature is null");
                        return FISLiveStates.DeviceError;
                    }

                    return _consultation.RejectConsultation();
                }
                else
                {
                    Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} doesn't support {nameof(RejectConsultation)} for new Server");
                    return FISLiveStates.NotSupport;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(RejectConsultation)} Error:{ex}");
                return FISLiveStates.UnkownError;
            }
        }
        
        /// <summary>
        /// 挂断会诊通话
        /// </summary>
        public FISLiveStates HangupConsultation()
        {
            // The only call in this group that works on both servers. The old server hangs up
            // through the first feature; the new one goes through the second feature's Flutter
            // hang-up with true passed as the initiative-exit flag.
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_consultation == null)
                    {
                        Logger.WriteLineError("Consultation hangup Consultation error: Consultation feature is null");
                        return FISLiveStates.DeviceError;
                    }

                    return _consultation.HangupConsultation();
                }
                else
                {
                    // The new-server branch checks _consultationV2 rather than _consultation,
                    // because Update and UpdateV2 fill different fields.
                    if (_consultationV2 == null)
                    {
                        Logger.WriteLineError("ConsultationV2 hangup Consultation error: Consultation feature is null");
                        return FISLiveStates.DeviceError;
                    }

                    // The DTO result is reduced to a live state: success is reported only when a
                    // result exists and its IsSuccess is true.
                    var resultInfoDTO = _consultationV2.HangupLiveConsultationFromFlutter(true);
                    if (resultInfoDTO != null && resultInfoDTO.IsSuccess)
                    {
                        return FISLiveStates.Success;
                    }

                    // A null result and a failed result both map to UnkownError. Any failure
                    // message in the result is not passed on.
                    return FISLiveStates.UnkownError;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} HangupConsultation Error:{ex}");
                return FISLiveStates.UnkownError;
            }
        }

        /// <summary>
        /// 开启新的会诊请求
        /// </summary>
        /// <param name="fisRecipientIds">接收者对象列表</param>
        /// <param name="cameraHardwareId">摄像头硬件ID</param>
        /// <param name="micHardwareId">麦克风硬件ID</param>
        /// <param name="speakerHardwareId">扬声器硬件ID</param>
        /// <returns>操作结果</returns>
        public FISLiveStates RequestConsultation(List<FISRecipientInfo> fisRecipientIds, string cameraHardwareId, string micHardwareId, string speakerHardwareId)
        {
            // Starts an outgoing consultation on the old server after converting every recipient
            // to the protocol type.
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_consultation == null)
                    {
                        Logger.WriteLineError("Consultation start a Consultation request error: Consultation feature is null");
                        return FISLiveStates.DeviceError;
                    }

                    // The target list is allocated before the argument check. A null recipient
                    // list still returns InvalidParam without calling the feature.
                    var recipientInfos = new List<Alsaren.vCloud.Protocol.Messages.Live.RecipientInfo>();
                    if (fisRecipientIds == null)
                    {
                        Logger.WriteLineError("Consultation start a Consultation request error: recipient Ids is null");
                        return FISLiveStates.InvalidParam;
                    }

                    // Each recipient is converted in the order given. An empty input list gives an
                    // empty list, which is still passed to the feature.
                    foreach (var fisRecipientInfo in fisRecipientIds)
                    {
                        var recipientInfo = fisRecipientInfo.ConvertFISRecipientInfoToRecipientInfo();
                        recipientInfos.Add(recipientInfo);
                    }
                    
                    return _consultation.RequestConsultation(recipientInfos, cameraHardwareId, micHardwareId, speakerHardwareId);
                }
                else
                {
                    Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} doesn't support {nameof(RequestConsultation)} for new Server");
                    return FISLiveStates.NotSupport;
                }
                
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(RequestConsultation)} Error:{ex}");
                return FISLiveStates.UnkownError;
            }
        }

        /// <summary>
        /// 取消会诊请求
        /// </summary>
        /// <param name="forceClosed">是否强制退出</param>
        public FISLiveStates CancelConsultationRequest(bool forceClosed)
        {
            // Cancels the pending outgoing request. forceClosed is passed to the feature
            // unchanged, and the result scheme matches AcceptConsultation.
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_consultation == null)
                    {
                        Logger.WriteLineError("Consultation cancel Consultation request error: Consultation feature is null");
                        return FISLiveStates.DeviceError;
                    }

                    return _consultation.CancelConsultationRequest(forceClosed);
                }
                else
                {
                    Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} doesn't support {nameof(CancelConsultationRequest)} for new Server");
                    return FISLiveStates.NotSupport;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(CancelConsultationRequest)} Error:{ex}");
                return FISLiveStates.UnkownError;
            }
        }

        /// <summary>
        /// 保存会诊数据
        /// </summary>
        /// <param name="fisConsultationRecord">会诊数据</param>
        /// <returns>操作结果</returns>
        public bool ApplyConsultationRecord(FISConsultationRecord fisConsultationRecord)
        {
            // The record methods return false for every failure: missing feature, new server, or
            // caught exception. False alone does not tell which of these occurred; only the log
            // does.
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_consultation == null)
                    {
                        Logger.WriteLineError("Consultation apply consultation error: Consultation feature is null");
                        return false;
                    }

                    // The conversion runs inside the try, so a failure while converting the record
                    // is logged and gives false instead of an exception.
                    var consultationRecord = fisConsultationRecord.ConvertFISConsultationRecordToConsultationRecord();
                    return _consultation.ApplyConsultationRecord(consultationRecord);
                }
                else
                {
                    Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} doesn't support {nameof(ApplyConsultationRecord)} for new Server");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(ApplyConsultationRecord)} Error:{ex}");
                return false;
            }
        }

        /// <summary>
        /// 删除会诊数据
        /// </summary>
        /// <param name="consultationId">会诊ID</param>
        /// <returns>操作结果</returns>
        public bool DeleteConsultationRecord(string consultationId)
        {
            // Deletes a record by id on the old server.
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_consultation == null)
                    {
                        // String concatenation turns a null id into an empty segment, so this log
                        // line is still written when the id is missing.
                        Logger.WriteLineError("Consultation deleta a consultation " + consultationId + " error: Consultation feature is null");
                        return false;
                    }

                    return _consultation.DeleteConsultationRecord(consultationId);
                }
                else
                {
                    Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} doesn't support {nameof(DeleteConsultationRecord)} for new Server");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(DeleteConsultationRecord)} Error:{ex}");
                return false;
            }
        }

        /// <summary>
        /// 撤消会诊数据
        /// </summary>
        /// <param name="consultationId">会诊ID</param>
        /// <returns>操作结果</returns>
        public bool WithDrawConsultationRecord(string consultationId)
        {
            // Withdraws a record by id, with the same checks and false-on-failure results as
            // DeleteConsultationRecord.
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_consultation == null)
                    {
                        Logger.WriteLineError("Consultation withdraw a consultation " + consultationId + " error: Consultation feature is null");
                        return false;
                    }

                    return _consultation.WithDrawConsultationRecord(consultationId);
                }
                else
                {
                    Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} doesn't support {nameof(WithDrawConsultationRecord)} for new Server");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(WithDrawConsultationRecord)} Error:{ex}");
                return false;
            }
        }

        /// <summary>
        /// 修改会诊数据
        /// </summary>
        /// <param name="fisConsultationRecord">会诊数据</param>
        /// <returns>操作结果</returns>
        public bool UpdateConsultationRecord(FISConsultationRecord fisConsultationRecord)
        {
            // Updates a record on the old server, converting it to the protocol type first.
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_consultation == null)
                    {
                        // Reading the record's Id for this message happens only when the feature
                        // is missing. With a null record at that point, the throw is caught below
                        // and the method still returns false.
                        Logger.WriteLineError("Consultation update consultation " + fisConsultationRecord.Id + " error: Consultation feature is null");
                        return false;
                    }

                    var consultationRecord = fisConsultationRecord.ConvertFISConsultationRecordToConsultationRecord();
                    return _consultation.UpdateConsultationRecord(consultationRecord);
                }
                else
                {
                    Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} doesn't support {nameof(UpdateConsultationRecord)} for new Server");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(UpdateConsultationRecord)} Error:{ex}");
                return false;
            }
        }

        /// <summary>
        /// 安排会诊数据
        /// </summary>
        /// <param name="fisConsultationRecord">会诊数据</param>
        /// <returns>操作结果</returns>
        public bool ArrangeConsultationRecord(FISConsultationRecord fisConsultationRecord)
        {
            // Arranges a record on the old server, with the same checks, conversion and
            // false-on-failure results as UpdateConsultationRecord.
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_consultation == null)
                    {
                        Logger.WriteLineError("Consultation arrange consultation " + fisConsultationRecord.Id + " error: Consultation feature is null");
                        return false;
                    }

                    var consultationRecord = fisConsultationRecord.ConvertFISConsultationRecordToConsultationRecord();
                    return _consultation.ArrangeConsultationRecord(consultationRecord);
                }
                else
                {
                    Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} doesn't support {nameof(ArrangeConsultationRecord)} for new Server");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(ArrangeConsultationRecord)} Error:{ex}");
                return false;
            }
        }

        /// <summary>
        /// 获得医院信息
        /// </summary>
        /// <returns>医院信息</returns>
        public FISOrganizationInfo GetHospitalInfo()
        {
            // Returns null for a missing feature, a new server or an exception, so callers must
            // handle a null organization.
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_consultation == null)
                    {
                        Logger.WriteLineError("Consultation get hospital info of the flyinsono user error: Consultation feature is null");
                        return null;
                    }
                    
                    // The feature's result goes straight into the conversion, so whatever
                    // GetHospitalInfo returns is converted without a separate check here.
                    return _consultation.GetHospitalInfo().ConvertOrganizationToFISOrganizationInfo();
                }
                else
                {
                    Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} doesn't support {nameof(GetHospitalInfo)} for new Server");
                    return null;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(GetHospitalInfo)} Error:{ex}");
                return null;
            }
        }

        /// <summary>
        /// 获得专家列表
        /// </summary>
        /// <param name="hospitalId">医院Id</param>
        /// <returns>专家列表</returns>
        public IEnumerable<FISDoctorInfo> GetExperts(string hospitalId)
        {
            // Always returns a list, never null; every failure path gives an empty one.
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    // The result list is created before the feature check, so the missing-feature
                    // branch can return it already empty.
                    var experts = new List<FISDoctorInfo>();
                    if (_consultation == null)
                    {
                        Logger.WriteLineError("Consultation get experts by hospital id " + hospitalId + " error: Consultation feature is null");
                        return experts;
                    }

                    var expertInfos = _consultation.GetExperts(hospitalId);
                    // A null expert collection from the feature is treated like an empty one.
                    if (expertInfos != null)
                    {
                        foreach (var vCloudExpert in expertInfos)
                        {
                            // Only Id, Name and FullName are copied into each FISDoctorInfo; its
                            // other members keep their defaults.
                            var expert = new FISDoctorInfo { Id = vCloudExpert.Id, Name = vCloudExpert.Name, FullName = vCloudExpert.FullName };
                            experts.Add(expert);
                        }
                    }

                    return experts;
                }
                else
                {
                    Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} doesn't support {nameof(GetExperts)} for new Server");
                    return new List<FISDoctorInfo>();
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(GetExperts)} Error:{ex}");
                return new List<FISDoctorInfo>();
            }
        }
        /// <summary>
        /// 获得当前会诊直播状态
        /// </summary>
        /// <returns>操作结果</returns>
        public FISLiveStates GetCurrentConsultationLiveStates()
        {
            // Returns the old-server live state. The same query is made on the feature directly
            // inside OnConsultationRemoteVideoFrameArrived.
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_consultation == null)
                    {
                        Logger.WriteLineError("Consultation get current Consultation live states error: Consultation feature is null");
                        return FISLiveStates.DeviceError;
                    }
                    
                    return _consultation.GetCurrentConsultationLiveStates();
                }
                else
                {
                    Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} doesn't support {nameof(GetCurrentConsultationLiveStates)} for new Server");
                    return FISLiveStates.NotSupport;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(GetCurrentConsultationLiveStates)} Error:{ex}");
                return FISLiveStates.UnkownError;
            }
        }

        /// <summary>
        /// 设置当前会诊数据
        /// </summary>
        /// <param name="consultationId">会诊ID</param>
        public void SetCurrentConsultationRecord(string consultationId)
        {
            // Returns nothing, so a missing feature or a new server shows up only in the log.
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_consultation == null)
                    {
                        Logger.WriteLineError("Consultation set current consultation record error: Consultation feature is null");
                        return;
                    }

                    _consultation.SetCurrentConsultationRecord(consultationId);
                }
                else
                {
                    Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} doesn't support {nameof(SetCurrentConsultationRecord)} for new Server");
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(SetCurrentConsultationRecord)} Error:{ex}");
            }
        }

        /// <summary>
        /// 销毁对象
        /// </summary>
        public void Dispose()
        {
            // Detaches both generations through the same path as a terminal change. That clears
            // handlers, disposes the features and, in JSON-RPC mode, closes the pipes. The first
            // generation is detached first, then the second.
            try
            {
                // Each call does nothing if its generation is already detached, because null
                // equals null in the reference check inside.
                Update(null);
                UpdateV2(null);
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} Dispose Error:{ex}");
            }
        }

        /// <summary>
        /// 分享白板信息到达
        /// </summary>
        /// <param name="sender">发送对象</param>
        /// <param name="e">分享白板内容</param>
        private void OnInteractiveBoardInfoArrived(object sender, InteractiveBoardInfo e)
        {
            // Copies the subscriber id, recipient id and JSON payload into a
            // FISInteractiveBoardInfo and forwards it. The payload is not parsed. Both generations
            // raise this event here.
            try
            {
                var fisInteractiveBoardInfo = new FISInteractiveBoardInfo(e.SubscriberId, e.RecipientId, e.JsonData);
                NotificationSender.SendNotification(new FISNotificationArgs { Params = fisInteractiveBoardInfo, NotificationType = FISNotificationType.InteractiveBoardInfoArrived });
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(OnInteractiveBoardInfoArrived)} Error:{ex}");
            }
        }

        /// <summary>
        /// 清除白板数据到达
        /// </summary>
        /// <param name="sender">发送对象</param>
        /// <param name="e">中控ID</param>
        private void OnClearInteractiveBoardArrived(object sender, string e)
        {
            // Forwards the string argument unchanged, null included, as
            // ClearInteractiveBoardArrived.
            try
            {
                NotificationSender.SendNotification(new FISNotificationArgs { Params = e, NotificationType = FISNotificationType.ClearInteractiveBoardArrived });
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(OnClearInteractiveBoardArrived)} Error:{ex}");
            }
        }

        /// <summary>
        /// 紧急会诊邀请数据到达
        /// </summary>
        /// <param name="sender">发送对象</param>
        /// <param name="doctorInfo">请求会诊的医生信息</param>
        private void OnEmergencyConsultationRequestArrived(object sender, DoctorInfo doctorInfo)
        {
            // Only Update attaches this handler, so it fires from the first-generation feature.
            // The server flag is still checked, and on the new server the event is only logged.
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    var fisDoctorInfo = doctorInfo.ConvertDoctorInfoToFISDoctorInfo();
                    NotificationSender.SendNotification(new FISNotificationArgs { Params = fisDoctorInfo, NotificationType = FISNotificationType.EmergencyConsultationRequestArrived });
                }
                else
                {
                    Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} doesn't support {nameof(OnEmergencyConsultationRequestArrived)} for new Server");
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(OnEmergencyConsultationRequestArrived)} Error:{ex}");
            }
        }

        /// <summary>
        /// 用户状态改变
        /// </summary>
        /// <param name="sender">发送对象</param>
        /// <param name="e">用户状态改变参数</param>
        private void OnUserStatusChanged(object sender, FLYINSONOUserLoginStatusArgs e)
        {
            // Rebuilds the status arguments field by field. The same UserStatusChanged type is
            // also sent by Login's new-server branch and by InformUserStatusFormFlutter, so
            // listeners receive one shape from three sources.
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    var fisFlyInsOnoUserStatus = new FISUserLoginStatusArgs(e.Status, e.UserId, e.UserName, e.IsScanLogin);
                    NotificationSender.SendNotification(new FISNotificationArgs { Params = fisFlyInsOnoUserStatus, NotificationType = FISNotificationType.UserStatusChanged });
                }
                else
                {
                    Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} doesn't support {nameof(OnUserStatusChanged)} for new Server");
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(OnUserStatusChanged)} Error:{ex}");
            }
        }

        /// <summary>
        /// 会诊视频数据到达
        /// </summary>
        /// <param name="sender">发送对象</param>
        /// <param name="consultationVideoFrameData">会诊视频数据</param>
        private void OnConsultationRemoteVideoFrameArrived(object sender, ConsultationVideoFrameData consultationVideoFrameData)
        {
            // For each remote member, the first frame during a live state opens that member's pipe
            // and announces it, size changes are announced, and then the raw bytes go to the
            // member's pipe. Example: member u1 sends 640x480 while Live. A pipe with suffix _u1
            // is created, NewRemoteVideoPipeClientStarted and RemoteImageSizeChagned go out, and
            // the bytes are written. A later 1280x720 frame updates the cache and sends one more
            // size notification.
            try
            {
                // A frame without a member id is dropped, because the id is the key for both the
                // pipe map and the size map.
                var id = consultationVideoFrameData?.ConsultationMemberInfo?.Id;
                if (string.IsNullOrEmpty(id))
                {
                    return;
                }

                // The mute check is made under _lock because OnMuteVideoUserListNotifyArrived can
                // replace the list. A muted member gets no pipe, no size notification and no
                // bytes.
                lock (_lock)
                {
                    if (_muteVideoUserList.Contains(id))
                    {
                        return;
                    }
                }

                // Pipe creation depends on the live state, so frames that arrive outside a live
                // session do not open pipes.
                if (!_remoteVideoPipeClientList.ContainsKey(id))
                {
                    // The old server accepts Live, TutorLive, EmergencyLive and MultiPointLive;
                    // the new server accepts only Live and TutorLive.
                    if (FISIMPL.IsConnectWithOldServer)
                    {
                        if (_consultation != null)
                        {
                            // The state is queried and logged for every frame from a member who
                            // has no pipe yet, not only once per member.
                            var currentState = _consultation.GetCurrentConsultationLiveStates();
                            Logger.WriteLineInfo($"Current State:{currentState}.");
                            if (currentState == Alsaren.vCloud.Protocol.Infrastructures.LiveStates.Live ||
                                currentState == Alsaren.vCloud.Protocol.Infrastructures.LiveStates.TutorLive ||
                                currentState == Alsaren.vCloud.Protocol.Infrastructures.LiveStates.EmergencyLive ||
                                currentState == Alsaren.vCloud.Protocol.Infrastructures.LiveStates.MultiPointLive)
                            {
                                // Creation runs under _lock so that it does not overlap with
                                // Update, UpdateV2 or OnConsultationDisconnected draining the map.
                                lock (_lock)
                                {
                                    StartNewRemoteVideoPipeClient(id, consultationVideoFrameData.VideoFrameData.Width, consultationVideoFrameData.VideoFrameData.Height);
                                }
                            }
                            else
                            {
                                // Outside the accepted states the frame is dropped before any size
                                // is cached, so the first frame after going live still gets a size
                                // notification.
                                return;
                            }
                        }
                    }
                    else
                    {
                        // On the new server the second-generation feature supplies the state.
                        if (_consultationV2 != null)
                        {
                            var currentState = _consultationV2.GetCurrentConsultationLiveStates();
                            Logger.WriteLineInfo($"Current State:{currentState}.");
                            if (currentState == Alsaren.vCloud.Protocol.Infrastructures.LiveStates.Live ||
                                currentState == Alsaren.vCloud.Protocol.Infrastructures.LiveStates.TutorLive)
                            {
                                lock (_lock)
                                {
                                    StartNewRemoteVideoPipeClient(id, consultationVideoFrameData.VideoFrameData.Width, consultationVideoFrameData.VideoFrameData.Height);
                                }
                            }
                            else
                            {
                                return;
                            }
                        }
                    }
                }

                // ContainsKey followed by TryAdd means only the frame whose TryAdd succeeds sends
                // the first-size notification. Two frames racing for a new member produce one
                // notification, not two.
                if (!_remoteImageSizeList.ContainsKey(id))
                {
                    if (_remoteImageSizeList.TryAdd(id, new ImageSize(consultationVideoFrameData.VideoFrameData.Width, consultationVideoFrameData.VideoFrameData.Height)))
                    {
                        SendRemoteImageSizeChanged(id, consultationVideoFrameData.VideoFrameData.Width, consultationVideoFrameData.VideoFrameData.Height);
                    }
                }

                // The first frame for a member matches the size just stored and passes this check
                // without a second notification. Later frames send one only when width or height
                // differs.
                if (_remoteImageSizeList[id].Width != consultationVideoFrameData.VideoFrameData.Width ||
                    _remoteImageSizeList[id].Height != consultationVideoFrameData.VideoFrameData.Height)
                {
                    // The stored ImageSize is changed through the indexer, which compiles only
                    // because ImageSize is a reference type. The object in the map is updated in
                    // place and no entry is added or replaced.
                    _remoteImageSizeList[id].Width = consultationVideoFrameData.VideoFrameData.Width;
                    _remoteImageSizeList[id].Height = consultationVideoFrameData.VideoFrameData.Height;
                    SendRemoteImageSizeChanged(id, consultationVideoFrameData.VideoFrameData.Width, consultationVideoFrameData.VideoFrameData.Height);
                }

                // The bytes go to this member's pipe, which is looked up by id again for every
                // frame.
                _remoteVideoPipeClientList[id].SendBytes(consultationVideoFrameData.VideoFrameData.Data);
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(OnConsultationRemoteVideoFrameArrived)} Error:{ex}");
            }
        }

        /// <summary>
        /// 发送远端图像尺寸改变的通知
        /// </summary>
        /// <param name="userId">用户Id</param>
        /// <param name="width">图像宽度</param>
        /// <param name="height">图像高度</param>
        private void SendRemoteImageSizeChanged(string userId, int width, int height)
        {
            // Called for a member's first size and for each later change. Its own try/catch means
            // a failed notification does not stop the frame's bytes from being written afterwards.
            try
            {
                var fisRemoteImageSize = new FISRemoteImageSize(width, height, userId);
                NotificationSender.SendNotification(new FISNotificationArgs { NotificationType = FISNotificationType.RemoteImageSizeChagned, Params = fisRemoteImageSize });
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(SendRemoteImageSizeChanged)} Error:{ex}");
            }
        }

        /// <summary>
        /// 开启新的远端视频管道客户端
        /// </summary>
        /// <param name="userId">用户Id</param>
        /// <param name="width">图像宽度</param>
        /// <param name="height">图像高度</param>
        private void StartNewRemoteVideoPipeClient(string userId, int width, int height)
        {
            // The pipe name is a fixed prefix plus the member id, giving one pipe per member. The
            // announcement below carries the id and frame size, so the receiver can work out which
            // pipe to open.
            try
            {
                var remoteVideoPipeClient = new PipeClient("PipeForConsultationRemoteVideoFrameData_" + userId, FISIMPL.Platform == FISPlatform.Mac);
                Logger.WriteLineInfo("Create Consultation Remote Video Pipe Client " + remoteVideoPipeClient.PipeName);
                // If the id is already in the map, the new client is dropped without being started
                // and an error is logged; the existing pipe stays in use.
                if (!_remoteVideoPipeClientList.TryAdd(userId, remoteVideoPipeClient))
                {
                    Logger.WriteLineError("Remote Video Pipe Client List Try Add Failed,Id:" + userId);
                    return;
                }

                var fisRemoteImageSize = new FISRemoteImageSize(width, height, userId);
                // The announcement goes out before the log handler is attached and before Start.
                // This matches the order of these calls, so receivers hear of the pipe before the
                // client starts.
                NotificationSender.SendNotification(new FISNotificationArgs { NotificationType = FISNotificationType.NewRemoteVideoPipeClientStarted, Params = fisRemoteImageSize });
                remoteVideoPipeClient.LogMsgThrow += OnLogMsgThrow;
                remoteVideoPipeClient.Start();
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(StartNewRemoteVideoPipeClient)} Error:{ex}");
            }
        }

        /// <summary>
        /// 会诊视频数据到达
        /// </summary>
        /// <param name="sender">发送对象</param>
        /// <param name="consultationVideoFrameData">会诊视频数据</param>
        private void OnConsultationLocalVideoFrameArrived(object sender, ConsultationVideoFrameData consultationVideoFrameData)
        {
            // Local video uses the single fixed pipe. A missing frame or missing frame data is
            // dropped without a log line.
            try
            {
                if (consultationVideoFrameData == null || consultationVideoFrameData.VideoFrameData == null)
                {
                    return;
                }

                var videoFrameData = consultationVideoFrameData.VideoFrameData;
                // Example: after Update the cache is 0x0, so a 320x240 frame sends
                // LocalImageSizeChanged with 320x240 and later 320x240 frames send nothing. A
                // switch to 640x480 sends it once more.
                if (videoFrameData.Width != _localImageWidth || videoFrameData.Height != _localImageHeight)
                {
                    _localImageWidth = videoFrameData.Width;
                    _localImageHeight = videoFrameData.Height;

                    NotificationSender.SendNotification(new FISNotificationArgs { NotificationType = FISNotificationType.LocalImageSizeChanged, Params = new FISImageSize(videoFrameData.Width, videoFrameData.Height) });
                }

                // This class sets the fixed pipe field only in JSON-RPC mode. Any exception from
                // writing is logged by the catch and the frame is lost.
                _consultationLocalVideoPipeClient.SendBytes(videoFrameData.Data);
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(OnConsultationLocalVideoFrameArrived)} Error:{ex}");
            }
        }


        /// <summary>
        /// 超声影像图像到达
        /// </summary>
        /// <param name="sender">发送对象</param>
        /// <param name="e">视频帧数据</param>
        private void OnUltrasoundImageFrameArrived(object sender, CPVideoFrameData e)
        {
            // Unlike the local video handler, this one also drops frames whose Data is null,
            // before the size is checked.
            try
            {
                if (e == null || e.Data == null)
                {
                    return;
                }

                // Width and height are compared as a pair, so a change in either one sends a
                // single UltrasoundImageSizeChagned carrying both values.
                if (e.Width != _ultrasoundImageWidth || e.Height != _ultrasoundImageHeight)
                {
                    _ultrasoundImageWidth = e.Width;
                    _ultrasoundImageHeight = e.Height;
                    NotificationSender.SendNotification(new FISNotificationArgs { NotificationType = FISNotificationType.UltrasoundImageSizeChagned, Params = new FISImageSize(e.Width, e.Height) });
                }

                // The bytes are written after any size notification, so a listener learns the new
                // size before frames of that size arrive.
                _ultrasoundImagePipeClient.SendBytes(e.Data);
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(OnUltrasoundImageFrameArrived)} Error:{ex}");
            }
        }

        /// <summary>
        /// 超声相机图像到达
        /// </summary>
        /// <param name="sender">发送对象</param>
        /// <param name="e">视频帧数据</param>
        private void OnUltrasoundCameraFrameArrived(object sender, CPVideoFrameData e)
        {
            // Same pattern as the ultrasound image handler, with its own size cache and its own
            // pipe, so the two ultrasound streams announce size changes separately.
            try
            {
                if (e == null || e.Data == null)
                {
                    return;
                }

                // These cache fields belong to the camera stream only; a size change in the image
                // stream does not affect them.
                if (e.Width != _ultrasoundCameraWidth || e.Height != _ultrasoundCameraHeight)
                {
                    _ultrasoundCameraWidth = e.Width;
                    _ultrasoundCameraHeight = e.Height;

                    NotificationSender.SendNotification(new FISNotificationArgs { NotificationType = FISNotificationType.UltrasoundCameraSizeChagned, Params = new FISImageSize(e.Width, e.Height) });
                }

                _ultrasoundCameraPipeClient.SendBytes(e.Data);
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(OnUltrasoundCameraFrameArrived)} Error:{ex}");
            }
        }

        /// <summary>
        /// 会诊记录获得更新
        /// </summary>
        /// <param name="sender">发送对象</param>
        /// <param name="e">会诊记录</param>
        private void OnConsultationRecordUpdated(object sender, ConsultationRecord e)
        {
            // Converts the updated record and forwards it as ConsultationRecordUpdated. Only
            // Update attaches this handler, and on the new server the event is only logged.
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    var fisConsultationRecord = e.ConvertConsultationRecordToFISConsultationRecord();
                    NotificationSender.SendNotification(new FISNotificationArgs { Params = fisConsultationRecord, NotificationType = FISNotificationType.ConsultationRecordUpdated });
                }
                else
                {
                    Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} doesn't support {nameof(OnConsultationRecordUpdated)} for new Server");
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(OnConsultationRecordUpdated)} Error:{ex}");
            }
        }

        /// <summary>
        /// 会诊记录获得改变
        /// </summary>
        /// <param name="sender">发送对象</param>
        /// <param name="consultationRecordChangedEventArgs">当前记录触发的改变事件的参数</param>
        private void OnConsultationRecordsChanged(object sender, Alsaren.IUS.Common.Args.CollectionChangedArgs<ConsultationRecord> consultationRecordChangedEventArgs)
        {
            // Converts the added and removed records of a collection change and sends them
            // together as one ConsultationRecordChagned notification.
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    // Select is deferred: each record is converted only when the sequence is
                    // enumerated, and every enumeration converts again.
                    var addedItems = consultationRecordChangedEventArgs.AddedItems.Select(i =>
                    {
                        return i.ConvertConsultationRecordToFISConsultationRecord();
                    });
                    var removedItems = consultationRecordChangedEventArgs.RemovedItems.Select(i =>
                    {
                        return i.ConvertConsultationRecordToFISConsultationRecord();
                    });
                    var fisConsultationRecordCollectionChangedArgs = new FISConsultationRecordCollectionChangedArgs(addedItems, removedItems);
                    NotificationSender.SendNotification(new FISNotificationArgs { Params = fisConsultationRecordCollectionChangedArgs, NotificationType = FISNotificationType.ConsultationRecordChagned });
                }
                else
                {
                    Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} doesn't support {nameof(OnConsultationRecordsChanged)} for new Server");
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} OnConsultationRecordsChanged Error:{ex}");
            }
        }

        /// <summary>
        /// 日志事件
        /// </summary>
        /// <param name="sender">发送对象</param>
        /// <param name="e">事件参数</param>
        private void OnLogMsgThrow(object sender, FISLogEventArgs e)
        {
            // The shared log sink for every pipe client. It maps each client's log category to the
            // matching logger level and ignores null arguments.
            if (e == null)
            {
                return;
            }

            switch (e.LogType)
            {
                case FISDeviceLogCategory.Error:
                    Logger.WriteLineError(e.Msg);
                    break;
                case FISDeviceLogCategory.Warning:
                    Logger.WriteLineWarn(e.Msg);
                    break;
                case FISDeviceLogCategory.Verbose:
                    Logger.WriteLineVerbose(e.Msg);
                    break;
                // Any category other than Error, Warning and Verbose is logged at info level.
                default:
                    Logger.WriteLineInfo(e.Msg);
                    break;
            }
        }

        /// <summary>
        /// 实时会诊断开通知
        /// </summary>
        /// <param name="sender">发送对象</param>
        /// <param name="e">断开原因</param>
        private void OnConsultationDisconnected(object sender, ConsultationDisconnectedType e)
        {
            // Closes every remote member pipe and clears the size and mute state. The fixed
            // ultrasound and local video pipes stay open, because they are closed only when a
            // feature is swapped in Update or UpdateV2.
            try
            {
                lock (_lock)
                {
                    // The key snapshot lets each entry be read, disposed and unhooked from the log
                    // handler inside the loop before the map is cleared.
                    foreach (var id in _remoteVideoPipeClientList.Keys)
                    {
                        Logger.WriteLineInfo("Close Consultation Remote Video Pipe Client " + _remoteVideoPipeClientList[id].PipeName);
                        _remoteVideoPipeClientList[id].Dispose();
                        _remoteVideoPipeClientList[id].LogMsgThrow -= OnLogMsgThrow;
                    }

                    _remoteVideoPipeClientList.Clear();
                    _remoteImageSizeList.Clear();
                    _muteVideoUserList.Clear();
                }

                // The notification goes out after the cleanup, so any new remote frame after it
                // has to open a fresh pipe. The disconnect type is passed unchanged.
                NotificationSender.SendNotification(new FISNotificationArgs { NotificationType = FISNotificationType.ConsultationDisconnected, Params = e });
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(OnConsultationDisconnected)} Error:{ex}");
            }
        }

        /// <summary>
        /// 会诊请求收到
        /// </summary>
        /// <param name="sender">发送对象</param>
        /// <param name="consultationInfo">会诊请求信息</param>
        private void OnConsultationRequestArrived(object sender, ConsultationInfo consultationInfo)
        {
            // Both generations attach this handler, and it forwards on either server. A null
            // request is dropped without a log line.
            try
            {
                if (consultationInfo == null)
                {
                    return;
                }
                var fisConsultationInfo = consultationInfo.ConvertConsultationInfoToFISConsultationInfo();
                NotificationSender.SendNotification(new FISNotificationArgs { NotificationType = FISNotificationType.ConsultationRequestArrived, Params = fisConsultationInfo });
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(OnConsultationRequestArrived)} Error:{ex}");
            }
        }

        /// <summary>
        /// 加入会诊通知收到
        /// </summary>
        /// <param name="sender">发送对象</param>
        /// <param name="consultationInfo">会诊请求信息</param>
        private void OnJoinConsultationNotifyArrived(object sender, ConsultationInfo consultationInfo)
        {
            // Forwards join notices on the old server only. A null notice is dropped, and on the
            // new server the event is only logged.
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (consultationInfo == null)
                    {
                        return;
                    }

                    var fisConsultationInfo = consultationInfo.ConvertConsultationInfoToFISConsultationInfo();
                    NotificationSender.SendNotification(new FISNotificationArgs { NotificationType = FISNotificationType.JoinConsultationNotifyArrived, Params = fisConsultationInfo });
                }
                else
                {
                    Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} doesn't support {nameof(OnJoinConsultationNotifyArrived)} for new Server");
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(OnJoinConsultationNotifyArrived)} Error:{ex}");
            }
        }

        /// <summary>
        /// 拒绝会诊通知收到
        /// </summary>
        /// <param name="sender">发送对象</param>
        /// <param name="consultationSubscriberInfo">会诊订阅对象信息</param>
        private void OnRejectConsultationNotifyArrived(object sender, ConsultationSubscriberInfo consultationSubscriberInfo)
        {
            // Only Id and RoomId are copied into the forwarded subscriber info.
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    var fisConsultationSubscriberInfo = new FISConsultationSubscriberInfo { Id = consultationSubscriberInfo.Id, RoomId = consultationSubscriberInfo.RoomId };
                    NotificationSender.SendNotification(new FISNotificationArgs { Params = fisConsultationSubscriberInfo, NotificationType = FISNotificationType.RejectConsultationNotifyArrived });
                }
                else
                {
                    Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} doesn't support {nameof(OnRejectConsultationNotifyArrived)} for new Server");
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(OnRejectConsultationNotifyArrived)} Error:{ex}");
            }
        }

        /// <summary>
        /// 会诊成员变化通知
        /// </summary>
        /// <param name="sender">发送对象</param>
        /// <param name="consultationMemberNotificaiton">通知对象</param>
        private void OnConsultationMemberNotificationArrived(object sender, ConsultationMemberNotificaiton consultationMemberNotificaiton)
        {
            // Attached for both generations. A null notification is dropped; otherwise it is
            // converted and forwarded as ConsultationMemberNotificationArrived.
            try
            {
                if (consultationMemberNotificaiton == null)
                {
                    return;
                }

                var memberNotificaiton = consultationMemberNotificaiton.ConvertConsultationMemberNotificaitonToFISConsultationMemberNotification();
                NotificationSender.SendNotification(new FISNotificationArgs { Params = memberNotificaiton, NotificationType = FISNotificationType.ConsultationMemberNotificationArrived });
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(OnConsultationMemberNotificationArrived)} Error:{ex}");
            }
        }

        /// <summary>
        /// 发送白板数据
        /// </summary>
        /// <param name="jsonData">白板JSON格式数据</param>
        /// <returns>操作是否成功</returns>
        public bool SendInteractiveBoardData(string jsonData)
        {
            // Sends whiteboard JSON on the old server. On the new server, whiteboard data goes
            // through ReceiveWhiteBoardDataFromFlutter, and this call returns false.
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_consultation == null)
                    {
                        Logger.WriteLineError("Consultation SendInteractiveBoardData error: Consultation feature is null");
                        return false;
                    }

                    // The JSON text is passed through without parsing or validation.
                    return _consultation.SendInteractiveBoardData(jsonData);
                }
                else
                {
                    Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} doesn't support {nameof(SendInteractiveBoardData)} for new Server");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(SendInteractiveBoardData)} Error:{ex}");
                return false;
            }
        }

        /// <summary>
        /// 清除白板数据
        /// </summary>
        /// <returns>操作是否成功</returns>
        public bool ClearInteractiveBoardData()
        {
            // Clears the whiteboard on the old server, with the same false-on-failure results as
            // SendInteractiveBoardData.
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_consultation == null)
                    {
                        Logger.WriteLineError("Consultation ClearInteractiveBoardData error: Consultation feature is null");
                        return false;
                    }

                    return _consultation.ClearInteractiveBoardData();
                }
                else
                {
                    Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} doesn't support {nameof(ClearInteractiveBoardData)} for new Server");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(ClearInteractiveBoardData)} Error:{ex}");
                return false;
            }
        }

        /// <summary>
        /// 获得当前会诊记录的报告影像对象列表
        /// </summary>
        /// <returns>报告影像列表</returns>
        public IEnumerable<byte[]> GetCurrentConsultationRecordReportImage()
        {
            // Returns an empty list rather than null on every failure path, so callers can
            // enumerate the result without a check.
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_consultation == null)
                    {
                        Logger.WriteLineError("Consultation GetReportImagesByConsultationId error: Consultation feature is null");
                        return new List<byte[]>();
                    }

                    return _consultation.GetCurrentConsultationRecordReportImage();
                }
                else
                {
                    Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} doesn't support {nameof(GetCurrentConsultationRecordReportImage)} for new Server");
                    return new List<byte[]>();
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(GetCurrentConsultationRecordReportImage)} Error:{ex}");
                return new List<byte[]>();
            }
        }
        
        /// <summary>
        /// 获得会诊记录列表
        /// </summary>
        /// <param name="startIndex">开始序号</param>
        /// <param name="pageSize">页大小</param>
        /// <param name="fisConsultationRecordFilter">筛选条件</param>
        /// <returns>操作是否成功</returns>
        public bool GetConsultationRecordList(int startIndex, int pageSize, FISConsultationRecordFilter fisConsultationRecordFilter)
        {
            // Reports only whether the request was accepted; no records are returned here.
            // startIndex and pageSize are passed to the feature unchecked.
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_consultation == null)
                    {
                        Logger.WriteLineError("Consultation GetConsultationRecordList error: Consultation feature is null");
                        return false;
                    }

                    // The filter conversion runs inside the try, so a failure there is logged and
                    // gives false.
                    var consultationRecordFilter = fisConsultationRecordFilter.ConvertFISConsultationRecordFilterToConsultationRecordFilter();
                    return _consultation.GetConsultationRecordList(startIndex, pageSize, consultationRecordFilter);
                }
                else
                {
                    Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} doesn't support {nameof(GetConsultationRecordList)} for new Server");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(GetConsultationRecordList)} Error:{ex}");
                return false;
            }
        }

        /// <summary>
        /// 发送紧急会诊请求
        /// </summary>
        /// <param name="cameraId">摄像头Id</param>
        /// <param name="micId">麦克风Id</param>
        /// <param name="speakerId">扬声器Id</param>
        /// <returns>请求结果</returns>
        public FISLiveStates RequestEmergencyConsultation(string cameraId, string micId, string speakerId)
        {
            // Unlike the other calls, the feature returns its own result enum here, and the switch
            // translates it into FISLiveStates.
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_consultation == null)
                    {
                        Logger.WriteLineError("Consultation RequestEmergencyConsultation error: Consultation feature is null");
                        return FISLiveStates.DeviceError;
                    }

                    // Starting from UnkownError means any result value not listed in the switch
                    // also becomes UnkownError.
                    var fisEmergencyConsultationResult = FISLiveStates.UnkownError;
                    var emergencyConsultationResult = _consultation.RequestEmergencyConsultation(cameraId, micId, speakerId);
                    // Mapping: Failure becomes UnkownError, Success becomes Success,
                    // ErrorInProgress becomes Error and ErrorNoUserFound becomes Calling. The four
                    // device errors map to the FISLiveStates values of the same names.
                    switch (emergencyConsultationResult)
                    {
                        case EnumEmergencyConsultationResult.Failure:
                            fisEmergencyConsultationResult = FISLiveStates.UnkownError;
                            break;
                        case EnumEmergencyConsultationResult.Success:
                            fisEmergencyConsultationResult = FISLiveStates.Success;
                            break;
                        case EnumEmergencyConsultationResult.ErrorInProgress:
                            fisEmergencyConsultationResult = FISLiveStates.Error;
                            break;
                        case EnumEmergencyConsultationResult.ErrorNoUserFound:
                            fisEmergencyConsultationResult = FISLiveStates.Calling;
                            break;
                        case EnumEmergencyConsultationResult.NoLocalDeviceError:
                            fisEmergencyConsultationResult = FISLiveStates.NoLocalDeviceError;
                            break;
                        case EnumEmergencyConsultationResult.NoRemoteDeviceError:
                            fisEmergencyConsultationResult = FISLiveStates.NoRemoteDeviceError;
                            break;
                        case EnumEmergencyConsultationResult.LocalDeviceStatusError:
                            fisEmergencyConsultationResult = FISLiveStates.LocalDeviceStatusError;
                            break;
                        case EnumEmergencyConsultationResult.RemoteDeviceStatusError:
                            fisEmergencyConsultationResult = FISLiveStates.RemoteDeviceStatusError;
                            break;
                    }

                    return fisEmergencyConsultationResult;
                }
                else
                {
                    Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} doesn't support {nameof(RequestEmergencyConsultation)} for new Server");
                    return FISLiveStates.NotSupport;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(RequestEmergencyConsultation)} Error:{ex}");
                return FISLiveStates.UnkownError;
            }
        }

        /// <summary>
        /// 取消紧急会诊
        /// </summary>
        /// <returns>操作结果</returns>
        public FISLiveStates CancelEmergencyConsultation()
        {
            // Cancels an outgoing emergency request, with the result scheme shared by the other
            // call methods.
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_consultation == null)
                    {
                        Logger.WriteLineError("Consultation CancelEmergencyConsultation error: Consultation feature is null");
                        return FISLiveStates.DeviceError;
                    }

                    return _consultation.CancelEmergencyConsultation();
                }
                else
                {
                    Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} doesn't support {nameof(CancelEmergencyConsultation)} for new Server");
                    return FISLiveStates.NotSupport;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(CancelEmergencyConsultation)} Error:{ex}");
                return FISLiveStates.UnkownError;
            }
        }

        /// <summary>
        /// 接受紧急会诊
        /// </summary>
        /// <param name="cameraId">摄像头Id</param>
        /// <param name="micId">麦克风Id</param>
        /// <param name="speakerId">扬声器Id</param>
        /// <returns>操作结果</returns>
        public FISLiveStates AcceptEmergencyConsultation(string cameraId, string micId, string speakerId)
        {
            // Accepts an incoming emergency request with the given devices. Unlike
            // RequestEmergencyConsultation, the feature already returns FISLiveStates.
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_consultation == null)
                    {
                        Logger.WriteLineError("Consultation AcceptEmergencyConsultation error: Consultation feature is null");
                        return FISLiveStates.DeviceError;
                    }

                    return _consultation.AcceptEmergencyConsultation(cameraId, micId, speakerId);
                }
                else
                {
                    Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} doesn't support {nameof(AcceptEmergencyConsultation)} for new Server");
                    return FISLiveStates.NotSupport;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(AcceptEmergencyConsultation)} Error:{ex}");
                return FISLiveStates.UnkownError;
            }
        }

        /// <summary>
        /// 拒绝紧急会诊
        /// </summary>
        /// <returns>操作结果</returns>
        public FISLiveStates RejectEmergencyConsultation()
        {
            // Rejects an incoming emergency request, with the same result scheme.
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_consultation == null)
                    {
                        Logger.WriteLineError("Consultation RejectEmergencyConsultation error: Consultation feature is null");
                        return FISLiveStates.DeviceError;
                    }

                    return _consultation.RejectEmergencyConsultation();
                }
                else
                {
                    Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} doesn't support {nameof(RejectEmergencyConsultation)} for new Server");
                    return FISLiveStates.NotSupport;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(RejectEmergencyConsultation)} Error:{ex}");
                return FISLiveStates.UnkownError;
            }
        }

        /// <summary>
        /// 再次连线或者创建
        /// </summary>
        /// <param name="fisLiveConsultationRequestDTO">入参</param>
        /// <returns>出参</returns>
        public FISResultInfoDTO StartLiveConsultationFromFlutter(FISLiveConsultationRequestDTO fisLiveConsultationRequestDTO)
        {
            // All Flutter entry points take _flutterLocker, so they run one at a time. Each
            // checks, in order, the new server, the feature and the arguments, and reports failure
            // as a FISResultInfoDTO with IsSuccess false and a message instead of throwing.
            lock (_flutterLocker)
            {
                try
                {
                    // The code is read with the null-conditional operator so that this log line
                    // works even for a null argument, which is rejected a few lines later.
                    Logger.WriteLineInfo($"{nameof(StartLiveConsultationFromFlutter)} Invoke,ConsultationCode:" + fisLiveConsultationRequestDTO?.ConsultationCode);
                    if (FISIMPL.IsConnectWithOldServer)
                    {
                        Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} doesn't support {nameof(StartLiveConsultationFromFlutter)} for old Server");
                        return new FISResultInfoDTO { IsSuccess = false, FailMessage = "Not Support" };
                    }

                    if (_consultationV2 == null)
                    {
                        Logger.WriteLineError($"Consultation {nameof(StartLiveConsultationFromFlutter)} error: ConsultationV2 feature is null");
                        return new FISResultInfoDTO { IsSuccess = false, FailMessage = "ConsultationV2 feature is null Because of offline" };
                    }

                    if (fisLiveConsultationRequestDTO == null)
                    {
                        Logger.WriteLineError($"Consultation {nameof(StartLiveConsultationFromFlutter)} error: Args is null");
                        return new FISResultInfoDTO { IsSuccess = false, FailMessage = "Args is null" };
                    }

                    // The token is resolved to an account id first, and an empty id stops the call
                    // before any notification or device lookup.
                    var accountId = _consultationV2.GetUserInfo(fisLiveConsultationRequestDTO.Token);
                    if (string.IsNullOrEmpty(accountId))
                    {
                        Logger.WriteLineError($"Consultation {nameof(StartLiveConsultationFromFlutter)} error: Account Id is null");
                        return new FISResultInfoDTO { IsSuccess = false, FailMessage = "Account Id is null" };
                    }

                    // The account id is announced as LiveConsultationAccountIdArrived before the
                    // start call, so it goes out even if starting then fails.
                    NotificationSender.SendNotification(new FISNotificationArgs { NotificationType = FISNotificationType.LiveConsultationAccountIdArrived, Params = accountId });
                    // Only the code, token and the emergency, invite and join flags are copied
                    // into the protocol request.
                    var liveConsultationRequestDTO = new LiveConsultationRequestDTO { ConsultationCode = fisLiveConsultationRequestDTO.ConsultationCode, Token = fisLiveConsultationRequestDTO.Token, IsEmergency = fisLiveConsultationRequestDTO.IsEmergency, IsInvite = fisLiveConsultationRequestDTO.IsInvite, IsJoin = fisLiveConsultationRequestDTO.IsJoin };
                    // Hardware ids come from the currently selected camera, microphone and
                    // speaker. A missing device gives a null id, which is passed on as it is.
                    var cameraHardwareId = CrossPlatformHelper.Instance.HardwareDetector.GetCurrentCameraDevice()?.Id;
                    var micHardwareId = CrossPlatformHelper.Instance.HardwareDetector.GetCurrentMicDevice()?.Id;
                    var speakerHardwareId = CrossPlatformHelper.Instance.HardwareDetector.GetCurrentSpeakerDevice()?.Id;
                    
                    // The feature's result is converted into the FIS DTO and returned as it is, so
                    // its success flag and message reach the caller.
                    return _consultationV2.StartLiveConsultationFromFlutter(liveConsultationRequestDTO, cameraHardwareId, micHardwareId, speakerHardwareId).ConvertResultInfoToFISResultInfo();
                }
                catch (Exception ex)
                {
                    Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(StartLiveConsultationFromFlutter)} Error:{ex}");
                    return new FISResultInfoDTO { IsSuccess = false, FailMessage = $"{nameof(StartLiveConsultationFromFlutter)} Error:{ex}" };
                }
            }
        }

        /// <summary>
        /// 挂断实时会诊连线
        /// </summary>
        /// <param name="fisHangupLiveConsultationDTO">入参</param>
        /// <returns>出参</returns>
        public FISResultInfoDTO HangupLiveConsultationFromFlutter(FISHangupLiveConsultationDTO fisHangupLiveConsultationDTO)
        {
            // Hangs up a live consultation for the Flutter side. Unlike HangupConsultation, the
            // caller supplies the initiative-exit flag.
            lock (_flutterLocker)
            {
                try
                {
                    // The whole argument is serialized into the log. For a null argument
                    // System.Text.Json writes null, so logging comes before the null check without
                    // failing.
                    Logger.WriteLineInfo($"{nameof(HangupLiveConsultationFromFlutter)} Invoke,Args:" + JsonSerializer.Serialize(fisHangupLiveConsultationDTO));
                    if (FISIMPL.IsConnectWithOldServer)
                    {
                        Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} doesn't support {nameof(HangupLiveConsultationFromFlutter)} for old Server");
                        return new FISResultInfoDTO { IsSuccess = false, FailMessage = "Not Support" };
                    }

                    if (_consultationV2 == null)
                    {
                        Logger.WriteLineError($"Consultation {nameof(HangupLiveConsultationFromFlutter)} error: ConsultationV2 feature is null");
                        return new FISResultInfoDTO { IsSuccess = false, FailMessage = "ConsultationV2 feature is null Because of offline" };
                    }

                    if (fisHangupLiveConsultationDTO == null)
                    {
                        Logger.WriteLineError($"Consultation {nameof(HangupLiveConsultationFromFlutter)} error: Args is null");
                        return new FISResultInfoDTO { IsSuccess = false, FailMessage = "Args is null" };
                    }
                    
                    // Only IsInitiativeExit is read from the argument.
                    return _consultationV2.HangupLiveConsultationFromFlutter(fisHangupLiveConsultationDTO.IsInitiativeExit).ConvertResultInfoToFISResultInfo();
                }
                catch (Exception ex)
                {
                    Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(HangupLiveConsultationFromFlutter)} Error:{ex}");
                    return new FISResultInfoDTO { IsSuccess = false, FailMessage = $"{nameof(HangupLiveConsultationFromFlutter)} Error:{ex}" };
                }
            }
        }

        /// <summary>
        /// 会诊成员有变化
        /// </summary>
        /// <param name="fisConsultationMemberChangeDTO">入参</param>
        /// <returns>出参</returns>
        public FISResultInfoDTO LiveConsultationMemberChangedFromFlutter(FISConsultationMemberChangeDTO fisConsultationMemberChangeDTO)
        {
            // Needs both the argument and its MemberInfo; if either is missing, the call returns
            // the Args is null failure.
            lock (_flutterLocker)
            {
                try
                {
                    Logger.WriteLineInfo($"{nameof(LiveConsultationMemberChangedFromFlutter)} Invoke,Args:" + JsonSerializer.Serialize(fisConsultationMemberChangeDTO));
                    if (FISIMPL.IsConnectWithOldServer)
                    {
                        Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} doesn't support {nameof(LiveConsultationMemberChangedFromFlutter)} for old Server");
                        return new FISResultInfoDTO { IsSuccess = false, FailMessage = "Not Support" };
                    }

                    if (_consultationV2 == null)
                    {
                        Logger.WriteLineError($"Consultation {nameof(LiveConsultationMemberChangedFromFlutter)} error: ConsultationV2 feature is null");
                        return new FISResultInfoDTO { IsSuccess = false, FailMessage = "ConsultationV2 feature is null Because of offline" };
                    }

                    if (fisConsultationMemberChangeDTO == null || fisConsultationMemberChangeDTO.MemberInfo == null)
                    {
                        Logger.WriteLineError($"Consultation {nameof(LiveConsultationMemberChangedFromFlutter)} error: Args is null");
                        return new FISResultInfoDTO { IsSuccess = false, FailMessage = "Args is null" };
                    }

                    // The whole change object is converted in one call and handed to the feature.
                    var consultationMemberChangeDTO = fisConsultationMemberChangeDTO.ConvertFISConsultationMemberChangeDTOToConsultationMemberChangeDTO();
                    return _consultationV2.LiveConsultationMemberChangedFromFlutter(consultationMemberChangeDTO).ConvertResultInfoToFISResultInfo();
                }
                catch (Exception ex)
                {
                    Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(LiveConsultationMemberChangedFromFlutter)} Error:{ex}");
                    return new FISResultInfoDTO { IsSuccess = false, FailMessage = $"{nameof(LiveConsultationMemberChangedFromFlutter)} Error:{ex}" };
                }
            }
        }

        /// <summary>
        /// 变更实时会诊
        /// </summary>
        /// <param name="fisChangeLiveConsultationDTO">入参</param>
        /// <returns>出参</returns>
        public FISResultInfoDTO ChangeLiveConsultationFromFlutter(FISChangeLiveConsultationDTO fisChangeLiveConsultationDTO)
        {
            // Replaces the member set of a live consultation identified by code and token.
            lock (_flutterLocker)
            {
                try
                {
                    Logger.WriteLineInfo($"{nameof(ChangeLiveConsultationFromFlutter)} Invoke,ConsultationCode:" + fisChangeLiveConsultationDTO?.ConsultationCode);
                    if (FISIMPL.IsConnectWithOldServer)
                    {
                        Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} doesn't support {nameof(ChangeLiveConsultationFromFlutter)} for old Server");
                        return new FISResultInfoDTO { IsSuccess = false, FailMessage = "Not Support" };
                    }

                    if (_consultationV2 == null)
                    {
                        Logger.WriteLineError($"Consultation {nameof(ChangeLiveConsultationFromFlutter)} error: ConsultationV2 feature is null");
                        return new FISResultInfoDTO { IsSuccess = false, FailMessage = "ConsultationV2 feature is null Because of offline" };
                    }

                    // Token and code must be non-empty and the member list non-null. An empty
                    // member list passes this check.
                    if (fisChangeLiveConsultationDTO == null || fisChangeLiveConsultationDTO.Members == null || string.IsNullOrEmpty(fisChangeLiveConsultationDTO.Token) || string.IsNullOrEmpty(fisChangeLiveConsultationDTO.ConsultationCode))
                    {
                        Logger.WriteLineError($"Consultation {nameof(ChangeLiveConsultationFromFlutter)} error: Args is null");
                        return new FISResultInfoDTO { IsSuccess = false, FailMessage = "Args is null" };
                    }

                    var memberList = new List<ConsultationMemberInfo>();
                    // Members whose conversion gives null are skipped, so the request can carry
                    // fewer members than were given, or none at all.
                    foreach (var fisConsultationMemberInfo in fisChangeLiveConsultationDTO.Members)
                    {
                        var member = fisConsultationMemberInfo.ConvertFISConsultationMemberInfoToConsultationMemberInfo();
                        if (member != null)
                        {
                            memberList.Add(member);
                        }
                    }

                    return _consultationV2.ChangeLiveConsultationFromFlutter(new ChangeLiveConsultationRequestDTO { ConsultationCode = fisChangeLiveConsultationDTO.ConsultationCode, Token = fisChangeLiveConsultationDTO.Token, Members = memberList }).ConvertResultInfoToFISResultInfo();
                }
                catch (Exception ex)
                {
                    Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(ChangeLiveConsultationFromFlutter)} Error:{ex}");
                    return new FISResultInfoDTO { IsSuccess = false, FailMessage = $"{nameof(ChangeLiveConsultationFromFlutter)} Error:{ex}" };
                }
            }
        }

        /// <summary>
        /// 切换到本地病人操作
        /// </summary>
        /// <param name="fisSwitchToLocalPatientRequestDTO">入参</param>
        /// <returns>出参</returns>
        public FISResultInfoDTO SwitchToLocalPatientFromFlutter(FISSwitchToLocalPatientRequestDTO fisSwitchToLocalPatientRequestDTO)
        {
            // Asks the second-generation feature to switch to the local patient for the given
            // consultation.
            lock (_flutterLocker)
            {
                try
                {
                    Logger.WriteLineInfo($"{nameof(SwitchToLocalPatientFromFlutter)} Invoke,ConsultationCode:" + fisSwitchToLocalPatientRequestDTO?.ConsultationCode);
                    if (FISIMPL.IsConnectWithOldServer)
                    {
                        Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} doesn't support {nameof(SwitchToLocalPatientFromFlutter)} for old Server");
                        return new FISResultInfoDTO { IsSuccess = false, FailMessage = "Not Support" };
                    }

                    if (_consultationV2 == null)
                    {
                        Logger.WriteLineError($"Consultation {nameof(SwitchToLocalPatientFromFlutter)} error: ConsultationV2 feature is null");
                        return new FISResultInfoDTO { IsSuccess = false, FailMessage = "ConsultationV2 feature is null Because of offline" };
                    }

                    if (fisSwitchToLocalPatientRequestDTO == null)
                    {
                        Logger.WriteLineError($"Consultation {nameof(HangupLiveConsultationFromFlutter)} error: Args is null");
                        return new FISResultInfoDTO { IsSuccess = false, FailMessage = "Args is null" };
                    }

                    // Only the token and code are forwarded, and neither is checked for emptiness
                    // here.
                    var switchToLocalPatientRequestDTO = new SwitchToLocalPatientRequestDTO { Token = fisSwitchToLocalPatientRequestDTO.Token, ConsultationCode = fisSwitchToLocalPatientRequestDTO.ConsultationCode };
                    return _consultationV2.SwitchToLocalPatientFromFlutter(switchToLocalPatientRequestDTO).ConvertResultInfoToFISResultInfo();
                }
                catch (Exception ex)
                {
                    Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(SwitchToLocalPatientFromFlutter)} Error:{ex}");
                    return new FISResultInfoDTO { IsSuccess = false, FailMessage = $"{nameof(SwitchToLocalPatientFromFlutter)} Error:{ex}" };
                }
            }
        }

        /// <summary>
        /// 接收到白板数据
        /// </summary>
        /// <param name="fisWhiteBoardDataDTO">入参</param>
        /// <returns>出参</returns>
        public FISResultInfoDTO ReceiveWhiteBoardDataFromFlutter(FISWhiteBoardDataDTO fisWhiteBoardDataDTO)
        {
            // Takes whiteboard data from the Flutter side as JSON text and hands it to the feature
            // as a typed object.
            lock (_flutterLocker)
            {
                try
                {
                    Logger.WriteLineInfo($"{nameof(ReceiveWhiteBoardDataFromFlutter)} Invoke,Args:" + JsonSerializer.Serialize(fisWhiteBoardDataDTO));
                    if (FISIMPL.IsConnectWithOldServer)
                    {
                        Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} doesn't support {nameof(ReceiveWhiteBoardDataFromFlutter)} for old Server");
                        return new FISResultInfoDTO { IsSuccess = false, FailMessage = "Not Support" };
                    }

                    if (_consultationV2 == null)
                    {
                        Logger.WriteLineError($"Consultation {nameof(ReceiveWhiteBoardDataFromFlutter)} error: ConsultationV2 feature is null");
                        return new FISResultInfoDTO { IsSuccess = false, FailMessage = "ConsultationV2 feature is null Because of offline" };
                    }

                    // WhiteBoardData must be a non-empty string; null or empty gives the Args is
                    // null failure.
                    if (fisWhiteBoardDataDTO == null || string.IsNullOrEmpty(fisWhiteBoardDataDTO.WhiteBoardData))
                    {
                        Logger.WriteLineError($"Consultation {nameof(ReceiveWhiteBoardDataFromFlutter)} error: Args is null");
                        return new FISResultInfoDTO { IsSuccess = false, FailMessage = "Args is null" };
                    }

                    // The text is parsed into WhiteBoardDataDTO with the default System.Text.Json
                    // options, so property names are matched case-sensitively. Malformed JSON
                    // throws and ends in the catch's failure result.
                    var whiteBoardDataDTO = JsonSerializer.Deserialize<WhiteBoardDataDTO>(fisWhiteBoardDataDTO.WhiteBoardData);
                    return _consultationV2.ReceiveWhiteBoardDataFromFlutter(whiteBoardDataDTO).ConvertResultInfoToFISResultInfo();
                }
                catch (Exception ex)
                {
                    Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(ReceiveWhiteBoardDataFromFlutter)} Error:{ex}");
                    return new FISResultInfoDTO { IsSuccess = false, FailMessage = $"{nameof(ReceiveWhiteBoardDataFromFlutter)} Error:{ex}" };
                }
            }
        }

        /// <summary>
        /// 更新患者配对绑定信息
        /// </summary>
        /// <param name="fisPatientPairInfo">入参</param>
        /// <returns>出参</returns>
        public bool UpdatePatientPairInfo(FISPatientPairInfo fisPatientPairInfo)
        {
            // Unlike the Flutter calls, this takes no lock and reports only true or false; every
            // check failure returns false.
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} doesn't support {nameof(UpdatePatientPairInfo)} for old Server");
                    return false;
                }

                if (_consultationV2 == null)
                {
                    Logger.WriteLineError($"Consultation {nameof(UpdatePatientPairInfo)} error: ConsultationV2 feature is null");
                    return false;
                }

                if (fisPatientPairInfo == null)
                {
                    Logger.WriteLineError($"Consultation {nameof(UpdatePatientPairInfo)} error: Args is null");
                    return false;
                }

                // The conversion runs inside the try, so a failure while converting gives false
                // after being logged.
                var patientPairInfo = fisPatientPairInfo.ConvertFISPatientPairInfoToPatientPairInfo();
                return _consultationV2.UpdatePatientPairInfo(patientPairInfo);
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(UpdatePatientPairInfo)} Error:{ex}");
                return false;
            }
        }

        /// <summary>
        /// 上传Flutter模块内部实时会诊页面的RTC本身信息
        /// </summary>
        /// <param name="fisFlutterLiveConsultationInfo">入参</param>
        /// <returns>出参</returns>
        public FISResultInfoDTO SendFlutterLiveConsultationInfo(FISFlutterLiveConsultationInfo fisFlutterLiveConsultationInfo)
        {
            // The token must resolve to an account id before the info is converted and sent.
            // Unlike StartLiveConsultationFromFlutter, the id is not announced as a notification.
            lock (_flutterLocker)
            {
                try
                {
                    Logger.WriteLineInfo($"{nameof(SendFlutterLiveConsultationInfo)} Invoke");
                    if (FISIMPL.IsConnectWithOldServer)
                    {
                        Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} doesn't support {nameof(SendFlutterLiveConsultationInfo)} for old Server");
                        return new FISResultInfoDTO { IsSuccess = false, FailMessage = "Not Support" };
                    }

                    if (_consultationV2 == null)
                    {
                        Logger.WriteLineError($"Consultation {nameof(SendFlutterLiveConsultationInfo)} error: ConsultationV2 feature is null");
                        return new FISResultInfoDTO { IsSuccess = false, FailMessage = "ConsultationV2 feature is null Because of offline" };
                    }

                    if (fisFlutterLiveConsultationInfo == null)
                    {
                        Logger.WriteLineError($"Consultation {nameof(SendFlutterLiveConsultationInfo)} error: Args is null");
                        return new FISResultInfoDTO { IsSuccess = false, FailMessage = "Args is null" };
                    }

                    var accountId = _consultationV2.GetUserInfo(fisFlutterLiveConsultationInfo.Token);
                    if (string.IsNullOrEmpty(accountId))
                    {
                        Logger.WriteLineError($"Consultation {nameof(SendFlutterLiveConsultationInfo)} error: Account Id is null");
                        return new FISResultInfoDTO { IsSuccess = false, FailMessage = "Account Id is null" };
                    }

                    // The Flutter-side info is converted into the protocol type, and the feature's
                    // result is returned after conversion.
                    var flutterLiveConsultationInfo = fisFlutterLiveConsultationInfo.ConvertFISFlutterLiveConsultationInfoToFlutterLiveConsultationInfo();
                    return _consultationV2.SendFlutterLiveConsultationInfo(flutterLiveConsultationInfo).ConvertResultInfoToFISResultInfo();
                }
                catch (Exception ex)
                {
                    Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(SendFlutterLiveConsultationInfo)} Error:{ex}");
                    return new FISResultInfoDTO { IsSuccess = false, FailMessage = $"{nameof(SendFlutterLiveConsultationInfo)} Error:{ex}" };
                }
            }
        }
        
        /// <summary>
        /// 变更屏开关状态
        /// </summary>
        /// <param name="fisVideoPlayChangedDTO">入参</param>
        /// <returns>出参</returns>
        public FISResultInfoDTO SwitchVideoPlayFromFlutter(FISSwtichVideoPlayDTO fisVideoPlayChangedDTO)
        {
            // Switches one member's video on or off at the Flutter side's request.
            lock (_flutterLocker)
            {
                try
                {
                    Logger.WriteLineInfo($"{nameof(SwitchVideoPlayFromFlutter)} Invoke,Args:" + JsonSerializer.Serialize(fisVideoPlayChangedDTO));
                    if (FISIMPL.IsConnectWithOldServer)
                    {
                        Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} doesn't support ChangeVideoPlayFromFlutter for old Server");
                        return new FISResultInfoDTO { IsSuccess = false, FailMessage = "Not Support" };
                    }

                    if (_consultationV2 == null)
                    {
                        Logger.WriteLineError($"Consultation {nameof(SwitchVideoPlayFromFlutter)} error: ConsultationV2 feature is null");
                        return new FISResultInfoDTO { IsSuccess = false, FailMessage = "ConsultationV2 feature is null Because of offline" };
                    }
                    if (fisVideoPlayChangedDTO == null)
                    {
                        Logger.WriteLineError($"Consultation {nameof(SwitchVideoPlayFromFlutter)} error: Args is null");
                        return new FISResultInfoDTO { IsSuccess = false, FailMessage = "Args is null" };
                    }
                    
                    // The user id and open flag are passed through without checks on the id.
                    return _consultationV2.SwitchVideoPlayFromFlutter(fisVideoPlayChangedDTO.UserId, fisVideoPlayChangedDTO.IsVideoOpen).ConvertResultInfoToFISResultInfo();
                }
                catch (Exception ex)
                {
                    Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(SwitchVideoPlayFromFlutter)} Error:{ex}");
                    return new FISResultInfoDTO { IsSuccess = false, FailMessage = $"{nameof(SwitchVideoPlayFromFlutter)} Error:{ex}" };
                }
            }
        }

        /// <summary>
        /// 开始纯粹给RTMP推流使用
        /// </summary>
        /// <param name="fisStartOnlyForRtmpPushingDTO">RTMP推流入参对象</param>
        /// <returns>出参</returns>
        public FISResultInfoDTO StartOnlyForRtmpPushingFromFlutter(FISStartOnlyForRtmpPushingDTO fisStartOnlyForRtmpPushingDTO)
        {
            // Starts a session used only for pushing a stream. It checks the token, then the
            // consultation code, then the push address, and each empty value fails with its own
            // message.
            lock (_flutterLocker)
            {
                try
                {
                    Logger.WriteLineInfo($"{nameof(StartOnlyForRtmpPushingFromFlutter)} Invoke,ConsultationCode:" + fisStartOnlyForRtmpPushingDTO?.ConsultationCode);
                    if (FISIMPL.IsConnectWithOldServer)
                    {
                        Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} doesn't support {nameof(StartOnlyForRtmpPushingFromFlutter)} for old Server");
                        return new FISResultInfoDTO { IsSuccess = false, FailMessage = "Not Support" };
                    }

                    if (_consultationV2 == null)
                    {
                        Logger.WriteLineError($"Consultation {nameof(StartOnlyForRtmpPushingFromFlutter)} error: ConsultationV2 feature is null");
                        return new FISResultInfoDTO { IsSuccess = false, FailMessage = "ConsultationV2 feature is null Because of offline" };
                    }

                    if (fisStartOnlyForRtmpPushingDTO == null)
                    {
                        Logger.WriteLineError($"Consultation {nameof(StartOnlyForRtmpPushingFromFlutter)} error: Args is null");
                        return new FISResultInfoDTO { IsSuccess = false, FailMessage = "Args is null" };
                    }

                    // As in StartLiveConsultationFromFlutter, the token must resolve to an account
                    // id, but here the id is not announced.
                    var accountId = _consultationV2.GetUserInfo(fisStartOnlyForRtmpPushingDTO.Token);
                    if (string.IsNullOrEmpty(accountId))
                    {
                        Logger.WriteLineError($"Consultation {nameof(StartOnlyForRtmpPushingFromFlutter)} error: Account Id is null");
                        return new FISResultInfoDTO { IsSuccess = false, FailMessage = "Account Id is null" };
                    }

                    if (string.IsNullOrEmpty(fisStartOnlyForRtmpPushingDTO.ConsultationCode))
                    {
                        Logger.WriteLineError($"Consultation {nameof(StartOnlyForRtmpPushingFromFlutter)} error: ConsultationCode is null");
                        return new FISResultInfoDTO { IsSuccess = false, FailMessage = "ConsultationCode Id is null" };
                    }

                    if (string.IsNullOrEmpty(fisStartOnlyForRtmpPushingDTO.RtmpPushingUrl))
                    {
                        Logger.WriteLineError($"Consultation {nameof(StartOnlyForRtmpPushingFromFlutter)} error: RtmpPushingUrl is null");
                        return new FISResultInfoDTO { IsSuccess = false, FailMessage = "RtmpPushingUrl Id is null" };
                    }
                    
                    // The code, token and push address are the only fields copied into the push
                    // request.
                    var startOnlyForRtmpPushingDTO = new StartOnlyForRtmpPushingDTO { ConsultationCode = fisStartOnlyForRtmpPushingDTO.ConsultationCode, Token = fisStartOnlyForRtmpPushingDTO.Token, RtmpPushingUrl = fisStartOnlyForRtmpPushingDTO.RtmpPushingUrl };
                    // Only camera and microphone ids are looked up; no speaker id is passed to
                    // this start call.
                    var cameraHardwareId = CrossPlatformHelper.Instance.HardwareDetector.GetCurrentCameraDevice()?.Id;
                    var micHardwareId = CrossPlatformHelper.Instance.HardwareDetector.GetCurrentMicDevice()?.Id;
                    // This uses the feature's start method of the same name but with the push
                    // request and two device ids, a different overload from the one
                    // StartLiveConsultationFromFlutter uses.
                    return _consultationV2.StartLiveConsultationFromFlutter(startOnlyForRtmpPushingDTO, cameraHardwareId, micHardwareId).ConvertResultInfoToFISResultInfo();
                }
                catch (Exception ex)
                {
                    Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(StartLiveConsultationFromFlutter)} Error:{ex}");
                    return new FISResultInfoDTO { IsSuccess = false, FailMessage = $"{nameof(StartLiveConsultationFromFlutter)} Error:{ex}" };
                }
            }
        }

        /// <summary>
        /// 停止纯粹给RTMP推流使用
        /// </summary>
        /// <returns>出参</returns>
        public FISResultInfoDTO StopOnlyForRtmpPushingFromFlutter()
        {
            // Stopping a push-only session reuses the feature's hang-up with the initiative-exit
            // flag set to false.
            lock (_flutterLocker)
            {
                try
                {
                    Logger.WriteLineInfo($"{nameof(StopOnlyForRtmpPushingFromFlutter)} Invoke");
                    if (FISIMPL.IsConnectWithOldServer)
                    {
                        Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} doesn't support {nameof(StopOnlyForRtmpPushingFromFlutter)} for old Server");
                        return new FISResultInfoDTO { IsSuccess = false, FailMessage = "Not Support" };
                    }

                    if (_consultationV2 == null)
                    {
                        Logger.WriteLineError($"Consultation {nameof(StopOnlyForRtmpPushingFromFlutter)} error: ConsultationV2 feature is null");
                        return new FISResultInfoDTO { IsSuccess = false, FailMessage = "ConsultationV2 feature is null Because of offline" };
                    }
                    
                    return _consultationV2.HangupLiveConsultationFromFlutter(false).ConvertResultInfoToFISResultInfo();
                }
                catch (Exception ex)
                {
                    Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(HangupLiveConsultationFromFlutter)} Error:{ex}");
                    return new FISResultInfoDTO { IsSuccess = false, FailMessage = $"{nameof(HangupLiveConsultationFromFlutter)} Error:{ex}" };
                }
            }
        }

        /// <summary>
        /// 变更实时会诊会诊码 纯粹给RTMP推流使用
        /// </summary>
        /// <param name="fisChangeLiveConsultationDTO">入参</param>
        /// <returns>出参</returns>
        public FISResultInfoDTO ChangeConsultationCodeOnlyForRtmpPushingFromFlutter(FISChangeLiveConsultationDTO fisChangeLiveConsultationDTO)
        {
            // Applies the same argument checks as ChangeLiveConsultationFromFlutter, including a
            // non-null Members list.
            lock (_flutterLocker)
            {
                try
                {
                    Logger.WriteLineInfo($"{nameof(ChangeConsultationCodeOnlyForRtmpPushingFromFlutter)} Invoke,ConsultationCode:" + fisChangeLiveConsultationDTO?.ConsultationCode);
                    if (FISIMPL.IsConnectWithOldServer)
                    {
                        Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} doesn't support {nameof(ChangeConsultationCodeOnlyForRtmpPushingFromFlutter)} for old Server");
                        return new FISResultInfoDTO { IsSuccess = false, FailMessage = "Not Support" };
                    }

                    if (_consultationV2 == null)
                    {
                        Logger.WriteLineError($"Consultation {nameof(ChangeConsultationCodeOnlyForRtmpPushingFromFlutter)} error: ConsultationV2 feature is null");
                        return new FISResultInfoDTO { IsSuccess = false, FailMessage = "ConsultationV2 feature is null Because of offline" };
                    }

                    if (fisChangeLiveConsultationDTO == null || fisChangeLiveConsultationDTO.Members == null || string.IsNullOrEmpty(fisChangeLiveConsultationDTO.Token) || string.IsNullOrEmpty(fisChangeLiveConsultationDTO.ConsultationCode))
                    {
                        Logger.WriteLineError($"Consultation {nameof(ChangeConsultationCodeOnlyForRtmpPushingFromFlutter)} error: Args is null");
                        return new FISResultInfoDTO { IsSuccess = false, FailMessage = "Args is null" };
                    }

                    // The given members are not used: an empty member list is always sent, so only
                    // the code and token reach the feature.
                    var memberList = new List<ConsultationMemberInfo>();
                    return _consultationV2.ChangeLiveConsultationFromFlutter(new ChangeLiveConsultationRequestDTO { ConsultationCode = fisChangeLiveConsultationDTO.ConsultationCode, Token = fisChangeLiveConsultationDTO.Token, Members = memberList }).ConvertResultInfoToFISResultInfo();
                }
                catch (Exception ex)
                {
                    Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(ChangeLiveConsultationFromFlutter)} Error:{ex}");
                    return new FISResultInfoDTO { IsSuccess = false, FailMessage = $"{nameof(ChangeLiveConsultationFromFlutter)} Error:{ex}" };
                }
            }
        }

        /// <summary>
        /// 检查当前实时远程会诊状态
        /// </summary>
        /// <returns>出参</returns>
        public FISLiveConsultationState CheckLiveConsultationState()
        {
            // Every failure path reports IsConsultingOrSecondWindowMode as false, so false also
            // stands for old server, missing feature and exception.
            lock (_flutterLocker)
            {
                try
                {
                    if (FISIMPL.IsConnectWithOldServer)
                    {
                        Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} doesn't support {nameof(CheckLiveConsultationState)} for old Server");
                        return new FISLiveConsultationState { IsConsultingOrSecondWindowMode = false };
                    }

                    if (_consultationV2 == null)
                    {
                        Logger.WriteLineError($"Consultation {nameof(CheckLiveConsultationState)} error: ConsultationV2 feature is null");
                        return new FISLiveConsultationState { IsConsultingOrSecondWindowMode = false };
                    }
                    
                    // The feature's boolean is wrapped into the state object unchanged.
                    return new FISLiveConsultationState { IsConsultingOrSecondWindowMode = _consultationV2.CheckLiveConsultationState() };
                }
                catch (Exception ex)
                {
                    Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(CheckLiveConsultationState)} Error:{ex}");
                    return new FISLiveConsultationState { IsConsultingOrSecondWindowMode = false };
                }
            }
        }

        /// <summary>
        /// 获取实时咨询业务URL
        /// </summary>
        /// <returns>实时咨询业务URL</returns>
        public string GetConsultationUrl()
        {
            // Builds the consultation page address from the feature's base address plus the
            // machine's language and theme. Unlike the Flutter calls, it takes no lock.
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} doesn't support {nameof(GetConsultationUrl)} for old Server");
                    return null;
                }

                if (_consultationV2 == null)
                {
                    Logger.WriteLineError($"Consultation {nameof(GetConsultationUrl)} error: ConsultationV2 feature is null");
                    return null;
                }

                var consultationUrl = _consultationV2.ConsultationUrl;
                // A null or empty base address is returned unchanged, without the language and
                // theme suffix.
                if (string.IsNullOrEmpty(consultationUrl))
                {
                    return consultationUrl;
                }

                // The suffix is language then theme, with exactly one slash after the base. With
                // language en and theme dark, a base of x/ and a base of x both give x/en/dark.
                if (consultationUrl.EndsWith("/"))
                {
                    return consultationUrl + FISIMPL.UltrasoundMachineInfo.Language + "/" + FISIMPL.UltrasoundMachineInfo.Theme;
                }
                else
                {
                    return consultationUrl + "/" + FISIMPL.UltrasoundMachineInfo.Language + "/" + FISIMPL.UltrasoundMachineInfo.Theme;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(GetConsultationUrl)} Error:{ex}");
                return null;
            }
        }

        /// <summary>
        /// 操作主务软键盘
        /// </summary>
        /// <param name="fisControlPosition">控制位置信息</param>
        /// <returns>操作结果</returns>
        public FISResultInfoDTO OperateSoftKeyBoard(FISControlPositionInfo fisControlPosition)
        {
            // The null check comes before logging and the server checks, so a null argument
            // returns a failure without any log line.
            lock (_flutterLocker)
            {
                try
                {
                    if (fisControlPosition == null)
                    {
                        return new FISResultInfoDTO() { IsSuccess = false, FailMessage = "Agrs is null" };
                    }

                    Logger.WriteLineInfo($"{nameof(OperateSoftKeyBoard)} Invoke,Args:" + JsonSerializer.Serialize(fisControlPosition));
            
                    if (FISIMPL.IsConnectWithOldServer)
                    {
                        Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} doesn't support {nameof(OperateSoftKeyBoard)} for old Server");
                        return new FISResultInfoDTO { IsSuccess = false, FailMessage = $"{nameof(ConsultationServiceForWindows)} doesn't support {nameof(OperateSoftKeyBoard)} for old Server" };
                    }

                    if (_consultationV2 == null)
                    {
                        Logger.WriteLineError($"Consultation {nameof(OperateSoftKeyBoard)} error: ConsultationV2 feature is null");
                        return new FISResultInfoDTO { IsSuccess = false, FailMessage = $"Consultation {nameof(OperateSoftKeyBoard)} error: ConsultationV2 feature is null" };
                    }

                    // A show request is always forwarded; a hide request is forwarded only when
                    // the keyboard is recorded as shown. Example: shown false and a hide request
                    // sends nothing. A show request sends and sets shown true. Then a hide request
                    // sends and sets it false, and a second hide sends nothing.
                    if (fisControlPosition.IsShowSoftwareKeyBoard || _isSoftKeyBoardShown != fisControlPosition.IsShowSoftwareKeyBoard)
                    {
                        _isSoftKeyBoardShown = fisControlPosition.IsShowSoftwareKeyBoard;

                        NotificationSender.SendNotification(new FISNotificationArgs { Params = fisControlPosition, NotificationType = FISNotificationType.OperateSoftWareKeyBoard });
                    }

                    // Success is returned even when no notification was needed.
                    return new FISResultInfoDTO() { IsSuccess = true };
                }
                catch (Exception ex)
                {
                    Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(OperateSoftKeyBoard)} Error:{ex}");
                    return new FISResultInfoDTO { IsSuccess = false, FailMessage = $"{nameof(OperateSoftKeyBoard)} Error:{ex}" };
                }
            }
        }

        /// <summary>
        /// 回到主务界面操作
        /// </summary>
        /// <returns>操作结果</returns>
        public FISResultInfoDTO SwitchToFlyinsonoPage()
        {
            // Unlike the other Flutter calls, the server and feature checks here return null
            // rather than a failure DTO; only an exception gives IsSuccess false.
            lock (_flutterLocker)
            {
                try
                {
                    Logger.WriteLineInfo($"{nameof(SwitchToFlyinsonoPage)} Invoke");

                    if (FISIMPL.IsConnectWithOldServer)
                    {
                        Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} doesn't support {nameof(SwitchToFlyinsonoPage)} for old Server");
                        return null;
                    }

                    if (_consultationV2 == null)
                    {
                        Logger.WriteLineError($"Consultation {nameof(SwitchToFlyinsonoPage)} error: ConsultationV2 feature is null");
                        return null;
                    }
                    
                    // The notification carries no Params. This method only sends the notification
                    // and changes no state of its own.
                    NotificationSender.SendNotification(new FISNotificationArgs { NotificationType = FISNotificationType.SwitchToFlyinsonoPage });
                    return new FISResultInfoDTO { IsSuccess = true };
                }
                catch (Exception ex)
                {
                    Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(SwitchToFlyinsonoPage)} Error:{ex}");
                    return new FISResultInfoDTO { IsSuccess = false, FailMessage = $"{nameof(SwitchToFlyinsonoPage)} Error:{ex}" };
                }
            }
        }

        /// <summary>
        /// 通知用户登录状态变更
        /// </summary>
        /// <param name="userLoginStatusArgs">用户登录状态参数对象</param>
        /// <returns>结果</returns>
        public FISResultInfoDTO InformUserStatusFormFlutter(FISUserLoginStatusArgs userLoginStatusArgs)
        {
            // Checks only the server flag, not the feature, and forwards the arguments unchanged,
            // null included, as UserStatusChanged. On the old server it returns null.
            lock (_flutterLocker)
            {
                try
                {
                    // The arguments are serialized into the log before the server check, so even
                    // rejected calls leave a record of their input.
                    Logger.WriteLineInfo($"{nameof(InformUserStatusFormFlutter)} Invoke,Args:" + JsonSerializer.Serialize(userLoginStatusArgs));
                    if (FISIMPL.IsConnectWithOldServer)
                    {
                        Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} doesn't support {nameof(InformUserStatusFormFlutter)} for old Server");
                        return null;
                    }

                    NotificationSender.SendNotification(new FISNotificationArgs { NotificationType = FISNotificationType.UserStatusChanged, Params = userLoginStatusArgs });
                    return new FISResultInfoDTO { IsSuccess = true };
                }
                catch (Exception ex)
                {
                    Logger.WriteLineError($"{nameof(ConsultationServiceForWindows)} {nameof(InformUserStatusFormFlutter)} Error:{ex}");
                    return new FISResultInfoDTO { IsSuccess = false, FailMessage = $"{nameof(InformUserStatusFormFlutter)} Error:{ex}" };
                }
            }
        }
    }
}
