/*
 * Adapts two generations of a remote consultation feature, taken from a terminal object, to
 * IConsultationService calls and outgoing notifications, picking one per call by
 * FISIMPL.IsConnectWithOldServer. Update and UpdateV2 must run when the terminal changes: they
 * move event subscriptions to the new feature and, in JSON-RPC mode, create or dispose the
 * FileTransferWriter instances that frames are streamed into. Feature events are converted with
 * FISConverter and sent through NotificationSender, and frame events announce size changes before
 * writing bytes. _lock guards the remote writers and the mute list, and _flutterLocker makes the
 * calls of the HospitalOS region run one at a time.
 */
using FISLib;
using FISLib.Consultation;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Alsaren.IUS.Common.Args;
using Alsaren.IUS.Common.Log;
using Alsaren.vCloud.Common.FIS;
using Alsaren.vCloud.Common.FIS.FLYINSONOLogin;
using Alsaren.vCloud.Common.FIS.Remedicals;
using Alsaren.vCloud.FIS.CrossPlatform.Common;
using Alsaren.vCloud.FIS.CrossPlatform.Common.LiveVideo;
using Alsaren.vCloud.Protocol.Infrastructures;
using NotificationSender = FISIMPL.NotificationSender;
using vCloudConsultation = Alsaren.vCloud.Common.FIS.Consultation;
using vCloudRemedicals = Alsaren.vCloud.Common.FIS.Remedicals;

namespace FISIMPL
{
    /// <summary>
    /// Each public member catches exceptions from its own body and reports failure through its
    /// return value: false, null, an empty string or list, a FISLiveStates failure code, or a
    /// FISResultInfoDTO with IsSuccess false. Most event handlers likewise log and swallow their
    /// errors.
    /// </summary>
    internal class ConsultationServiceForAndroid : IConsultationService
    {
        /// <summary>
        /// First-generation feature, used by the old-server branches. It is assigned only by Update
        /// and is null between terminals, so each old-server method checks it first and reports its
        /// own failure value when it is missing.
        /// </summary>
        private vCloudConsultation.IConsultation _consultation;
        /// <summary>
        /// V2 feature, used by the new-server branches and the HospitalOS calls. It is assigned
        /// only by UpdateV2. The remote-frame handler and HangupConsultation read whichever of the
        /// two fields matches the server generation.
        /// </summary>
        private vCloudConsultation.IConsultationV2 _consultationV2;
        /// <summary>
        /// Writers for the ultrasound image, ultrasound camera and local video streams. They are
        /// created only when FISIMPL.IsRunningJsonRpcMode is set, by whichever of Update or
        /// UpdateV2 installs a feature, and are set back to null when that feature is removed. Both
        /// methods assign these same three fields.
        /// </summary>
        private FileTransferWriter _ultrasoundImageFileWriter;
        private FileTransferWriter _ultrasoundCameraFileWriter;
        private FileTransferWriter _consultationLocalVideoFileWriter;
        /// <summary>
        /// Last frame sizes announced for each stream. Update and UpdateV2 reset them to 0 so that
        /// the first non-empty frame from a new feature always differs. For example, a first
        /// 640x480 ultrasound frame compares 640 against 0 and is announced before its bytes are
        /// written.
        /// </summary>
        private int _ultrasoundImageWidth;
        private int _ultrasoundImageHeight;
        private int _ultrasoundCameraWidth;
        private int _ultrasoundCameraHeight;
        private int _localImageWidth;
        private int _localImageHeight;
        /// <summary>
        /// One writer per remote member, keyed by the member account id carried in the frame.
        /// Entries are added only through StartNewRemoteVideoPipeClient and are removed all
        /// together on disconnect or feature teardown. Both the adding and the dispose-and-clear
        /// passes hold _lock, so no writer is added part way through a clear.
        /// </summary>
        private readonly ConcurrentDictionary<string, FileTransferWriter> _remoteVideoFileWriterList = new ConcurrentDictionary<string, FileTransferWriter>();
        /// <summary>
        /// Guards changes to _remoteVideoFileWriterList and every read or replacement of
        /// _muteVideoUserList, which is a plain List.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Held for the whole of every call in the HospitalOS region except UpdatePatientPairInfo
        /// and GetConsultationUrl, so those calls run strictly one after another. It is separate
        /// from _lock, so frame handling does not wait on these calls.
        /// </summary>
        private readonly object _flutterLocker = new object();
        /// <summary>
        /// Account ids whose remote video frames are currently dropped.
        /// OnMuteVideoUserListNotifyArrived replaces the whole list with a copy, and disconnect or
        /// teardown clears it. It is read only inside _lock.
        /// </summary>
        private List<string> _muteVideoUserList = new List<string>();

        /// <summary>
        /// Consultation Service update (实时会诊Service更新)
        /// </summary>
        internal void Update(Alsaren.vCloud.Common.FIS.IvCloudTerminal vcloudTerminal)
        {
            // A failure anywhere in the swap is only logged, and the steps already done are not
            // rolled back.
            try
            {
                // A null terminal yields a null feature, which turns this call into a pure
                // teardown. Dispose relies on that by calling Update(null).
                var consultation = vcloudTerminal?.GetFeature<Alsaren.vCloud.Common.FIS.Consultation.IConsultation>(TerminalFeatureType.Consultation);
                // Reference comparison: passing a terminal that returns the current feature
                // changes nothing, so repeated calls neither add duplicate handlers nor recreate
                // writers.
                if (consultation != _consultation)
                {
                    if (_consultation != null)
                    {
                        // Every handler added below is detached first, so the old feature's later
                        // events no longer reach this service and its delegate lists stop holding
                        // this instance. This list must mirror the += list exactly, because a
                        // handler left out here stays attached to the disposed object.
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

                        // The feature is disposed only after its handlers are detached, so
                        // anything it raises while closing is not forwarded.
                        _consultation.Dispose();
                        _consultation = null;
                        // The writers exist only in JSON-RPC mode, so they are torn down under the
                        // same flag that created them.
                        if (FISIMPL.IsRunningJsonRpcMode)
                        {
                            // Each writer is disposed before its LogMsgThrow handler is removed,
                            // so messages it raises while closing still reach OnLogMsgThrow.
                            _ultrasoundCameraFileWriter.Dispose();
                            _ultrasoundCameraFileWriter.LogMsgThrow -= OnLogMsgThrow;
                            _ultrasoundCameraFileWriter = null;
                            _ultrasoundImageFileWriter.Dispose();
                            _ultrasoundImageFileWriter.LogMsgThrow -= OnLogMsgThrow;
                            _ultrasoundImageFileWriter = null;
                            _consultationLocalVideoFileWriter.Dispose();
                            _consultationLocalVideoFileWriter.LogMsgThrow -= OnLogMsgThrow;
                            _consultationLocalVideoFileWriter = null;
                            // The remote writers and the mute list are cleared under _lock. The
                            // remote-frame handler creates writers under the same lock, so it
                            // cannot add one mid-clear.
                            lock (_lock)
                            {
                                // ConcurrentDictionary.Keys returns a snapshot, so iterating it
                                // does not throw when other threads touch the dictionary. Each
                                // writer is looked up by key, disposed and detached, and then the
                                // whole dictionary is emptied.
                                foreach (var id in _remoteVideoFileWriterList.Keys)
                                {
                                    Logger.WriteLineInfo("Close Consultation Remote Video File Reader " + _remoteVideoFileWriterList[id].Name);
                                    _remoteVideoFileWriterList[id].Dispose();
                                    _remoteVideoFileWriterList[id].LogMsgThrow -= OnLogMsgThrow;
                                }
                                _remoteVideoFileWriterList.Clear();
                                _muteVideoUserList.Clear();
                            }
                        }
                    }
                    // The new feature, which may be null, becomes current before its handlers are
                    // attached.
                    _consultation = consultation;
                    if (_consultation != null)
                    {
                        // These subscriptions mirror the detach list above. The first-generation
                        // feature is the only one wired to the user-status, record, join, reject
                        // and emergency events.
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
                        if (FISIMPL.IsRunningJsonRpcMode)
                        {
                            // Three writers with fixed, distinct names share the
                            // ConsultationDataTransferFolder group and the machine's FISFolder,
                            // which is passed as null when UltrasoundMachineInfo is missing. Each
                            // writer forwards its log messages to OnLogMsgThrow.
                            _ultrasoundCameraFileWriter = new FileTransferWriter("UltrasoundCameraImageTransferFolderForConsultation", "ConsultationDataTransferFolder", FISIMPL.UltrasoundMachineInfo?.FISFolder);
                            _ultrasoundCameraFileWriter.LogMsgThrow += OnLogMsgThrow;
                            _ultrasoundImageFileWriter = new FileTransferWriter("UltrasoundImageImageTransferFolderForConsultation", "ConsultationDataTransferFolder", FISIMPL.UltrasoundMachineInfo?.FISFolder);
                            _ultrasoundImageFileWriter.LogMsgThrow += OnLogMsgThrow;
                            _consultationLocalVideoFileWriter = new FileTransferWriter("LocalVideoImageTransferFolderForConsultation", "ConsultationDataTransferFolder", FISIMPL.UltrasoundMachineInfo?.FISFolder);
                            _consultationLocalVideoFileWriter.LogMsgThrow += OnLogMsgThrow;
                        }
                        // Zeroing the cached sizes forces a size notification on the first frame
                        // of each stream from the new feature, even when that frame matches the
                        // size last seen from the previous one.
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
                Logger.WriteLineError($"ConsultationServiceForAndroid Update Error:{ex}");
            }
        }

        /// <summary>
        /// Performs the same swap as Update for the V2 feature, on the same writer fields, remote
        /// writer dictionary and mute list. The V2 event set lacks the user-status,
        /// consultation-record, join, reject and emergency events. It adds the local-patient,
        /// web-consultation, live-consultation-change and terminal-info events.
        /// </summary>
        internal void UpdateV2(Alsaren.vCloud.Common.FIS.IvCloudTerminalV2 vcloudTerminal)
        {
            try
            {
                // A null terminal gives a null feature and therefore a teardown. Dispose uses this
                // through UpdateV2(null).
                var consultationV2 = vcloudTerminal?.GetFeature<vCloudConsultation.IConsultationV2>(TerminalFeatureType.Consultation);
                // Identity comparison: passing a terminal that returns the same V2 object again
                // leaves subscriptions and writers as they are.
                if (consultationV2 != _consultationV2)
                {
                    if (_consultationV2 != null)
                    {
                        // Exactly the handlers attached further down are detached before
                        // disposing, so the old V2 object no longer calls into this service.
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

                        _consultationV2.Dispose();
                        _consultationV2 = null;
                        // The writers are closed under the same JSON-RPC flag that created them.
                        // Each is disposed while its log handler is still attached.
                        if (FISIMPL.IsRunningJsonRpcMode)
                        {
                            _ultrasoundCameraFileWriter.Dispose();
                            _ultrasoundCameraFileWriter.LogMsgThrow -= OnLogMsgThrow;
                            _ultrasoundCameraFileWriter = null;
                            _ultrasoundImageFileWriter.Dispose();
                            _ultrasoundImageFileWriter.LogMsgThrow -= OnLogMsgThrow;
                            _ultrasoundImageFileWriter = null;
                            _consultationLocalVideoFileWriter.Dispose();
                            _consultationLocalVideoFileWriter.LogMsgThrow -= OnLogMsgThrow;
                            _consultationLocalVideoFileWriter = null;
                            // The remote writers and the mute list are emptied under _lock, the
                            // same lock the remote-frame handler holds while adding writers.
                            lock (_lock)
                            {
                                foreach (var id in _remoteVideoFileWriterList.Keys)
                                {
                                    Logger.WriteLineInfo("Close Consultation Remote Video File Reader " + _remoteVideoFileWriterList[id].Name);
                                    _remoteVideoFileWriterList[id].Dispose();
                                    _remoteVideoFileWriterList[id].LogMsgThrow -= OnLogMsgThrow;
                                }
                                _remoteVideoFileWriterList.Clear();
                                _muteVideoUserList.Clear();
                            }
                        }
                    }
                    _consultationV2 = consultationV2;
                    if (_consultationV2 != null)
                    {
                        // These subscriptions mirror the detach list above one for one. Keep both
                        // lists in step whenever an event is added or removed.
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
                        _consultationV2.SwitchToLocalPatientEvent += OnSwitchToLocalPatientEvent;
                        _consultationV2.StartWebConsultationEvent += OnStartWebConsultationEvent;
                        _consultationV2.ChangeLiveConsultationEvent += OnChangeLiveConsultationEvent;
                        _consultationV2.TerminalInfoChangedEvent += OnTerminalInfoChangedEvent;
                        // Creates the same three writers that Update creates, with the same names
                        // and folder arguments.
                        if (FISIMPL.IsRunningJsonRpcMode)
                        {
                            _ultrasoundCameraFileWriter = new FileTransferWriter("UltrasoundCameraImageTransferFolderForConsultation", "ConsultationDataTransferFolder", FISIMPL.UltrasoundMachineInfo?.FISFolder);
                            _ultrasoundCameraFileWriter.LogMsgThrow += OnLogMsgThrow;
                            _ultrasoundImageFileWriter = new FileTransferWriter("UltrasoundImageImageTransferFolderForConsultation", "ConsultationDataTransferFolder", FISIMPL.UltrasoundMachineInfo?.FISFolder);
                            _ultrasoundImageFileWriter.LogMsgThrow += OnLogMsgThrow;
                            _consultationLocalVideoFileWriter = new FileTransferWriter("LocalVideoImageTransferFolderForConsultation", "ConsultationDataTransferFolder", FISIMPL.UltrasoundMachineInfo?.FISFolder);
                            _consultationLocalVideoFileWriter.LogMsgThrow += OnLogMsgThrow;
                        }
                        // The cached sizes are zeroed so the first frame of each stream is
                        // announced. The soft keyboard state is also reset, so OperateSoftKeyBoard
                        // starts from hidden with the new feature. Only this method resets that
                        // state.
                        _localImageWidth = 0;
                        _localImageHeight = 0;
                        _ultrasoundCameraWidth = 0;
                        _ultrasoundCameraHeight = 0;
                        _ultrasoundImageWidth = 0;
                        _ultrasoundImageHeight = 0;
                        _isSoftKeyBoardShown = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"ConsultationServiceForAndroid UpdateV2 Error:{ex}");
            }
        }

        /// <summary>
        /// Forwards the V2 feature's web-consultation string unchanged. A null or empty payload is
        /// dropped without sending a notification.
        /// </summary>
        private void OnStartWebConsultationEvent(object sender, string e)
        {
            try
            {
                if (string.IsNullOrEmpty(e))
                {
                    return;
                }
                NotificationSender.SendNotification(new FISLib.Notification.FISNotificationArgs
                {
                    Params = e,
                    NotificationType = FISLib.Notification.FISNotificationType.StartWebConsultationEvent
                });
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"ConsultationServiceForAndroid OnInteractiveBoardInfoArrived Error:{ex}");
            }
        }

        /// <summary>
        /// Converts the V2 exam info with FISConverter and forwards it. If the conversion fails,
        /// the error is logged and nothing is sent.
        /// </summary>
        private void OnSwitchToLocalPatientEvent(object sender, vCloudRemedicals.vCloudExamInfo e)
        {
            try
            {
                var fisvCloudExamInfo = FISConverter.ConvertvCloudExamInfoToFISvCloudExamInfo(e);
                NotificationSender.SendNotification(new FISLib.Notification.FISNotificationArgs
                {
                    Params = fisvCloudExamInfo,
                    NotificationType = FISLib.Notification.FISNotificationType.SwitchToLocalPatientEvent
                });
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"ConsultationServiceForAndroid OnInteractiveBoardInfoArrived Error:{ex}");
            }
        }

        /// <summary>
        /// Maintains the mute list that the remote-frame handler checks, and forwards the raw list.
        /// For example, a list of two ids replaces the old list with a copy of both, so frames from
        /// either id are dropped from then on. A null list clears the mute list and is still sent
        /// on as null.
        /// </summary>
        private void OnMuteVideoUserListNotifyArrived(object sender, List<string> e)
        {
            // The list field is swapped under _lock because the remote-frame handler reads it on
            // another event path.
            lock (_lock)
            {
                // Muting only stops writes. An existing writer for a muted id stays in the
                // dictionary until disconnect or teardown.
                if (e == null)
                {
                    _muteVideoUserList.Clear();
                }
                else
                {
                    // ToList makes a copy, so later changes to the sender's list do not alter
                    // which users are muted.
                    _muteVideoUserList = e.ToList();
                }
            }
            // The notification is sent after the lock is released, so a slow receiver does not
            // hold up frame handling.
            NotificationSender.SendNotification(new FISLib.Notification.FISNotificationArgs
            {
                NotificationType = FISLib.Notification.FISNotificationType.MuteVideoUserListNotifyArrived,
                Params = e
            });
        }

        /// <summary>
        /// Old-server only: the credentials go to the first-generation feature together with a
        /// fixed false third argument. On the new server the call only logs.
        /// </summary>
        public void Login(string userName, string password)
        {
            try
            {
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
                    Logger.WriteLineError("ConsultationServiceForAndroid doesn't support Login for new Server");
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"ConsultationServiceForAndroid Login Error:{ex}");
            }
        }

        /// <summary>
        /// Mirrors Login: both the old server and a present feature are required. Otherwise the
        /// call only logs and does nothing.
        /// </summary>
        public void Logoff()
        {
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
                    Logger.WriteLineError("ConsultationServiceForAndroid doesn't support Logoff for new Server");
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"ConsultationServiceForAndroid Logoff Error:{ex}");
            }
        }

        /// <summary>
        /// This method returns an empty string, not null, for a missing feature, the new server or
        /// a caught exception. Otherwise it returns the feature's string as is.
        /// </summary>
        public string GetQRCodeInfoForScanLogin()
        {
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_consultation == null)
                    {
                        Logger.WriteLineError("Consultation GetQRCodeInfoForScanLogin error: Consultation feature is null");
                        return "";
                    }
                    return _consultation.GetQRCodeInfoForScanLogin();
                }
                else
                {
                    Logger.WriteLineError("ConsultationServiceForAndroid doesn't support GetQRCodeInfoForScanLogin for new Server");
                    return "";
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"ConsultationServiceForAndroid GetQRCodeInfoForScanLogin Error:{ex}");
                return "";
            }
        }
        /// <summary>
        /// Uses three failure codes that recur across this class. LiveAccountIdNull means the
        /// feature object is absent, FeatureNotExist means the server generation has no such call,
        /// and Error means an exception was caught. The device ids are passed to the feature
        /// unchanged.
        /// </summary>
        public FISLiveStates AcceptConsultation(string cameraHardwareId, string micHardwareId, string speakerHardwareId)
        {
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_consultation == null)
                    {
                        Logger.WriteLineError("Consultation accept Consultation request error: Consultation feature is null");
                        return FISLiveStates.LiveAccountIdNull;
                    }
                    Logger.WriteLineInfo("ConsultationServiceForAndroid Accept Consultation");
                    return _consultation.AcceptConsultation(cameraHardwareId, micHardwareId, speakerHardwareId);
                }
                else
                {
                    Logger.WriteLineError("ConsultationServiceForAndroid doesn't support AcceptConsultation for new Server");
                    return FISLiveStates.FeatureNotExist;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"ConsultationServiceForAndroid AcceptConsultation Error:{ex}");
                return FISLiveStates.Error;
            }
        }

        /// <summary>
        /// Same guard and failure codes as AcceptConsultation. The feature's state is returned
        /// unchanged.
        /// </summary>
        public FISLiveStates RejectConsultation()
        {
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_consultation == null)
                    {
                        Logger.WriteLineError("Consultation reject Consultation request error: Consultation feature is null");
                        return FISLiveStates.LiveAccountIdNull;
                    }
                    return _consultation.RejectConsultation();
                }
                else
                {
                    Logger.WriteLineError("ConsultationServiceForAndroid doesn't support RejectConsultation for new Server");
                    return FISLiveStates.FeatureNotExist;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"ConsultationServiceForAndroid RejectConsultation Error:{ex}");
                return FISLiveStates.Error;
            }
        }

        /// <summary>
        /// Among the calls outside the HospitalOS region, this is the only one with a new-server
        /// branch. On the old server it hangs up through the first-generation feature, and on the
        /// new server through the V2 feature.
        /// </summary>
        public FISLiveStates HangupConsultation()
        {
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_consultation == null)
                    {
                        Logger.WriteLineError("Consultation hangup Consultation error: Consultation feature is null");
                        return FISLiveStates.LiveAccountIdNull;
                    }
                    return _consultation.HangupConsultation();
                }
                else
                {
                    // The V2 branch checks its own feature, so a present first-generation feature
                    // does not count here.
                    if (_consultationV2 == null)
                    {
                        Logger.WriteLineError("ConsultationV2 hangup Consultation error: Consultation feature is null");
                        return FISLiveStates.LiveAccountIdNull;
                    }
                    // Passes true, the flag that HangupLiveConsultationFromFlutter takes from
                    // IsInitiativeExit. StopOnlyForRtmpPushingFromFlutter passes false instead.
                    var resultInfo = _consultationV2.HangupLiveConsultationFromFlutter(true);
                    // The V2 result is reduced to a state: Success only for a non-null result with
                    // IsSuccess set, and Error otherwise. Its failure message is therefore not
                    // passed on.
                    if (resultInfo != null && resultInfo.IsSuccess)
                    {
                        return FISLiveStates.Success;
                    }
                    return FISLiveStates.Error;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"ConsultationServiceForAndroid HangupConsultation Error:{ex}");
                return FISLiveStates.Error;
            }
        }

        #region 实时会诊（新）V20230208
        /// <summary>
        /// Old-server only. The feature is checked before the recipients, so a missing feature
        /// reports LiveAccountIdNull even when the list is also null. A null list reports
        /// ExistsMessageBlock, and an empty list is passed on as an empty request.
        /// </summary>
        public FISLiveStates RequestConsultation(List<FISRecipientInfo> fisRecipientIds, string cameraHardwareId, string micHardwareId, string speakerHardwareId)
        {
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_consultation == null)
                    {
                        Logger.WriteLineError("Consultation start a Consultation request error: Consultation feature is null");
                        return FISLiveStates.LiveAccountIdNull;
                    }
                    var recipientInfos = new List<Alsaren.vCloud.Protocol.Messages.Live.RecipientInfo>();
                    if (fisRecipientIds == null)
                    {
                        Logger.WriteLineError("Consultation start a Consultation request error: recipient Ids is null");
                        return FISLiveStates.ExistsMessageBlock;
                    }
                    // Recipients are converted one to one, in order. A converter exception aborts
                    // the whole request through the catch, which returns Error.
                    foreach (var fisRecipientInfo in fisRecipientIds)
                    {
                        var recipientInfo = FISConverter.ConvertFISRecipientInfoToRecipientInfo(fisRecipientInfo);
                        recipientInfos.Add(recipientInfo);
                    }
                    return _consultation.RequestConsultation(recipientInfos, cameraHardwareId, micHardwareId, speakerHardwareId);
                }
                else
                {
                    Logger.WriteLineError("ConsultationServiceForAndroid doesn't support RequestConsultation for new Server");
                    return FISLiveStates.FeatureNotExist;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"ConsultationServiceForAndroid RequestConsultation Error:{ex}");
                return FISLiveStates.Error;
            }
        }

        /// <summary>
        /// Passes forceClosed through untouched. The guard and failure codes match the other
        /// old-server state calls.
        /// </summary>
        public FISLiveStates CancelConsultationRequest(bool forceClosed)
        {
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_consultation == null)
                    {
                        Logger.WriteLineError("Consultation cancel Consultation request error: Consultation feature is null");
                        return FISLiveStates.LiveAccountIdNull;
                    }
                    return _consultation.CancelConsultationRequest(forceClosed);
                }
                else
                {
                    Logger.WriteLineError("ConsultationServiceForAndroid doesn't support CancelConsultationRequest for new Server");
                    return FISLiveStates.FeatureNotExist;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"ConsultationServiceForAndroid CancelConsultationRequest Error:{ex}");
                return FISLiveStates.Error;
            }
        }

        /// <summary>
        /// Converts the record before handing it to the feature. False covers the missing feature,
        /// the new server and any exception alike, so a false result does not say which of them
        /// occurred.
        /// </summary>
        public bool ApplyConsultationRecord(FISLib.Consultation.FISConsultationRecord fisConsultationRecord)
        {
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_consultation == null)
                    {
                        Logger.WriteLineError("Consultation apply consultation error: Consultation feature is null");
                        return false;
                    }
                    var consultationRecord = FISConverter.ConvertFISConsultationRecordToConsultationRecord(fisConsultationRecord);
                    return _consultation.ApplyConsultationRecord(consultationRecord);
                }
                else
                {
                    Logger.WriteLineError("ConsultationServiceForAndroid doesn't support ApplyConsultationRecord for new Server");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"ConsultationServiceForAndroid ApplyConsultationRecord Error:{ex}");
                return false;
            }
        }

        /// <summary>
        /// Deletes a record by id. The id is also concatenated into the missing-feature log line,
        /// where a null id appears as empty text.
        /// </summary>
        public bool DeleteConsultationRecord(string consultationId)
        {
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_consultation == null)
                    {
                        Logger.WriteLineError("Consultation deleta a consultation " + consultationId + " error: Consultation feature is null");
                        return false;
                    }
                    return _consultation.DeleteConsultationRecord(consultationId);
                }
                else
                {
                    Logger.WriteLineError("ConsultationServiceForAndroid doesn't support DeleteConsultationRecord for new Server");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"ConsultationServiceForAndroid DeleteConsultationRecord Error:{ex}");
                return false;
            }
        }

        /// <summary>
        /// Mirrors DeleteConsultationRecord: the same guards, false on every failure path, and the
        /// id passed through unchanged.
        /// </summary>
        public bool WithDrawConsultationRecord(string consultationId)
        {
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
                    Logger.WriteLineError("ConsultationServiceForAndroid doesn't support WithDrawConsultationRecord for new Server");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"ConsultationServiceForAndroid WithDrawConsultationRecord Error:{ex}");
                return false;
            }
        }

        /// <summary>
        /// Converts the FIS record and asks the feature to update it. The record's Id is read for
        /// the missing-feature log line.
        /// </summary>
        public bool UpdateConsultationRecord(FISLib.Consultation.FISConsultationRecord fisConsultationRecord)
        {
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_consultation == null)
                    {
                        Logger.WriteLineError("Consultation update consultation " + fisConsultationRecord.Id + " error: Consultation feature is null");
                        return false;
                    }
                    var consultationRecord = FISConverter.ConvertFISConsultationRecordToConsultationRecord(fisConsultationRecord);
                    return _consultation.UpdateConsultationRecord(consultationRecord);
                }
                else
                {
                    Logger.WriteLineError("ConsultationServiceForAndroid doesn't support UpdateConsultationRecord for new Server");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"ConsultationServiceForAndroid UpdateConsultationRecord Error:{ex}");
                return false;
            }
        }

        /// <summary>
        /// Follows the same shape as UpdateConsultationRecord: it converts the record and returns
        /// the feature's bool.
        /// </summary>
        public bool ArrangeConsultationRecord(FISLib.Consultation.FISConsultationRecord fisConsultationRecord)
        {
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_consultation == null)
                    {
                        Logger.WriteLineError("Consultation arrange consultation " + fisConsultationRecord.Id + " error: Consultation feature is null");
                        return false;
                    }
                    var consultationRecord = FISConverter.ConvertFISConsultationRecordToConsultationRecord(fisConsultationRecord);
                    return _consultation.ArrangeConsultationRecord(consultationRecord);
                }
                else
                {
                    Logger.WriteLineError("ConsultationServiceForAndroid doesn't support ArrangeConsultationRecord for new Server");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"ConsultationServiceForAndroid ArrangeConsultationRecord Error:{ex}");
                return false;
            }
        }

        /// <summary>
        /// Returns null on every failure path. Otherwise the feature's organization is passed
        /// through FISConverter and the converted value is returned.
        /// </summary>
        public FISOrganizationInfo GetHospitalInfo()
        {
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_consultation == null)
                    {
                        Logger.WriteLineError("Consultation get hospital info of the flyinsono user error: Consultation feature is null");
                        return null;
                    }
                    return FISConverter.ConvertOrganizationToFISOrganizationInfo(_consultation.GetHospitalInfo());
                }
                else
                {
                    Logger.WriteLineError("ConsultationServiceForAndroid doesn't support GetHospitalInfo for new Server");
                    return null;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"ConsultationServiceForAndroid GetHospitalInfo Error:{ex}");
                return null;
            }
        }

        /// <summary>
        /// Never returns null: a fresh empty list covers the missing feature, the new server, an
        /// exception and a null result from the feature.
        /// </summary>
        public IEnumerable<FISDoctorInfo> GetExperts(string hospitalId)
        {
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    var fisDoctorInfos = new List<FISDoctorInfo>();
                    if (_consultation == null)
                    {
                        Logger.WriteLineError("Consultation get experts by hospital id " + hospitalId + " error: Consultation feature is null");
                        return fisDoctorInfos;
                    }
                    var doctorInfos = _consultation.GetExperts(hospitalId);
                    if (doctorInfos != null)
                    {
                        foreach (var doctorInfo in doctorInfos)
                        {
                            // Only Id, Name and FullName are copied into each FISDoctorInfo. Any
                            // other members keep their defaults.
                            var fisDoctorInfo = new FISDoctorInfo()
                            {
                                Id = doctorInfo.Id,
                                Name = doctorInfo.Name,
                                FullName = doctorInfo.FullName,
                            };
                            fisDoctorInfos.Add(fisDoctorInfo);
                        }
                    }
                    return fisDoctorInfos;
                }
                else
                {
                    Logger.WriteLineError("ConsultationServiceForAndroid doesn't support GetExperts for new Server");
                    return new List<FISDoctorInfo>();
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"ConsultationServiceForAndroid GetExperts Error:{ex}");
                return new List<FISDoctorInfo>();
            }
        }

        /// <summary>
        /// Old-server only. The feature's live state is returned as is. The V2 feature is not
        /// consulted here, even though the remote-frame handler does read its state.
        /// </summary>
        public FISLiveStates GetCurrentConsultationLiveStates()
        {
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_consultation == null)
                    {
                        Logger.WriteLineError("Consultation get current Consultation live states error: Consultation feature is null");
                        return FISLiveStates.LiveAccountIdNull;
                    }
                    return _consultation.GetCurrentConsultationLiveStates();
                }
                else
                {
                    Logger.WriteLineError("ConsultationServiceForAndroid doesn't support GetCurrentConsultationLiveStates for new Server");
                    return FISLiveStates.FeatureNotExist;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"ConsultationServiceForAndroid GetExperts Error:{ex}");
                return FISLiveStates.Error;
            }
        }

        /// <summary>
        /// Selects the current record on the first-generation feature. On failure nothing changes
        /// and only a log line is written.
        /// </summary>
        public void SetCurrentConsultationRecord(string consultationId)
        {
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
                    Logger.WriteLineError("ConsultationServiceForAndroid doesn't support SetCurrentConsultationRecord for new Server");
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"ConsultationServiceForAndroid SetCurrentConsultationRecord Error:{ex}");
            }
        }

        /// <summary>
        /// Tears down both features by passing null terminals, old feature first. Each call
        /// disposes its feature, removes its handlers and, in JSON-RPC mode, closes the writers.
        /// </summary>
        public void Dispose()
        {
            try
            {
                Update(null);
                UpdateV2(null);
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"ConsultationServiceForAndroid Dispose Error:{ex}");
            }
        }

        /// <summary>
        /// Repackages SubscriberId, RecipientId and JsonData into a FISInteractiveBoardInfo. A null
        /// argument fails on the first property read and is only logged.
        /// </summary>
        private void OnInteractiveBoardInfoArrived(object sender, vCloudConsultation.InteractiveBoardInfo e)
        {
            try
            {
                var interactiveInfo = new FISInteractiveBoardInfo(e.SubscriberId, e.RecipientId, e.JsonData);
                NotificationSender.SendNotification(new FISLib.Notification.FISNotificationArgs
                {
                    Params = interactiveInfo,
                    NotificationType = FISLib.Notification.FISNotificationType.InteractiveBoardInfoArrived
                });
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"ConsultationServiceForAndroid OnInteractiveBoardInfoArrived Error:{ex}");
            }
        }

        /// <summary>
        /// Forwards the clear payload string unchanged, including null or empty values.
        /// OnStartWebConsultationEvent, by contrast, drops empty payloads.
        /// </summary>
        private void OnClearInteractiveBoardArrived(object sender, string e)
        {
            try
            {
                NotificationSender.SendNotification(new FISLib.Notification.FISNotificationArgs
                {
                    Params = e,
                    NotificationType = FISLib.Notification.FISNotificationType.ClearInteractiveBoardArrived
                });
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"ConsultationServiceForAndroid OnClearInteractiveBoardArrived Error:{ex}");
            }
        }

        /// <summary>
        /// Only the first-generation feature raises this event. The server check still runs, so an
        /// event that arrives while the new server is in use is logged and not forwarded.
        /// </summary>
        private void OnEmergencyConsultationRequestArrived(object sender, vCloudConsultation.DoctorInfo doctorInfo)
        {
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    var fisDoctorInfo = FISConverter.ConvertDoctorInfoToFISDoctorInfo(doctorInfo);
                    NotificationSender.SendNotification(new FISLib.Notification.FISNotificationArgs
                    {
                        Params = fisDoctorInfo,
                        NotificationType = FISLib.Notification.FISNotificationType.EmergencyConsultationRequestArrived
                    });
                }
                else
                {
                    Logger.WriteLineError("ConsultationServiceForAndroid doesn't support OnEmergencyConsultationRequestArrived for new Server");
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"ConsultationServiceForAndroid OnEmergencyConsultationRequestArrived Error:{ex}");
            }
        }

        /// <summary>
        /// Routes writer log events to the matching Logger level. Info, and any category not
        /// listed, falls through to info. A null argument is ignored.
        /// </summary>
        private void OnLogMsgThrow(object sender, FISLogEventArgs e)
        {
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

                case FISDeviceLogCategory.Debug:
                    Logger.WriteLineVerbose(e.Msg);
                    break;

                case FISDeviceLogCategory.Info:
                default:
                    Logger.WriteLineInfo(e.Msg);
                    break;
            }
        }

        /// <summary>
        /// Builds FISUserLoginStatusArgs from the status, id, name and scan-login flag and forwards
        /// it, but only while connected to the old server. InformUserStatusFormFlutter sends the
        /// same notification type on the new server.
        /// </summary>
        private void OnUserStatusChanged(object sender, FLYINSONOUserLoginStatusArgs e)
        {
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    var fisUserLoginStatusArgs = new FISUserLoginStatusArgs(e.Status, e.UserId, e.UserName, e.IsScanLogin);
                    NotificationSender.SendNotification(new FISLib.Notification.FISNotificationArgs
                    {
                        Params = fisUserLoginStatusArgs,
                        NotificationType = FISLib.Notification.FISNotificationType.UserStatusChanged
                    });
                }
                else
                {
                    Logger.WriteLineError("ConsultationServiceForAndroid doesn't support OnUserStatusChanged for new Server");
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"ConsultationServiceForAndroid OnUserStatusChanged Error:{ex}");
            }
        }

        /// <summary>
        /// Streams one remote member's frame into that member's writer, creating the writer on that
        /// member's first usable frame. A frame is dropped when its account id is null or empty,
        /// when the id is muted, or when no writer exists yet and the live state is in a blocking
        /// set. Example: the first 640x480 frame from id A while the state allows it creates a
        /// writer, announces 640x480 for A and then writes. Later frames from A go straight to the
        /// write.
        /// </summary>
        private void OnConsultationRemoteVideoFrameArrived(object sender, vCloudConsultation.ConsultationVideoFrameData consultationVideoFrameData)
        {
            try
            {
                // Either the frame data or its member info may be null. Both cases leave accountID
                // null, and the frame is dropped.
                var accountID = consultationVideoFrameData?.ConsultationMemberInfo?.Id;
                if (string.IsNullOrEmpty(accountID))
                {
                    return;
                }
                lock (_lock)
                {
                    // Checked under _lock because OnMuteVideoUserListNotifyArrived can replace the
                    // mute list field at any time.
                    if (_muteVideoUserList.Contains(accountID))
                    {
                        return;
                    }
                }
                // This existence test runs outside _lock, so two frames for a new id can both pass
                // it. TryAdd in StartNewRemoteVideoPipeClient then admits only one writer.
                if (!_remoteVideoFileWriterList.ContainsKey(accountID))
                {
                    //老服务器获取当前会诊状态
                    if (FISIMPL.IsConnectWithOldServer)
                    {
                        if (_consultation != null)
                        {
                            // The state is queried again for each frame from an id that has no
                            // writer. Frames are dropped until one arrives while the state is
                            // outside the blocking set below, and that frame creates the writer.
                            var currentState = _consultation.GetCurrentConsultationLiveStates();
                            Logger.WriteLineInfo($"Current State:{currentState}.");
                            // On the old server, four states block writer creation:
                            // SubscriberHangup, Logged, PublisherEntering and
                            // PublisherAlreadyJoined.
                            if (currentState == LiveStates.SubscriberHangup ||
                                currentState == LiveStates.Logged ||
                                currentState == LiveStates.PublisherEntering ||
                                currentState == LiveStates.PublisherAlreadyJoined)
                            {
                                return;
                            }
                            lock (_lock)
                            {
                                // The first frame's width and height become the announced size. A
                                // later size change from this member is not announced again,
                                // because the announcement happens only when the writer is
                                // created.
                                StartNewRemoteVideoPipeClient(accountID, consultationVideoFrameData.VideoFrameData.Width, consultationVideoFrameData.VideoFrameData.Height);
                            }
                        }
                    }
                    else
                    {
                        //新服务器获取当前会诊状态
                        if (_consultationV2 != null)
                        {
                            var currentState = _consultationV2.GetCurrentConsultationLiveStates();
                            Logger.WriteLineInfo($"Current State:{currentState}.");
                            // The V2 branch blocks only SubscriberHangup and Logged, so frames
                            // that arrive during the publisher states do create writers here.
                            if (currentState == LiveStates.SubscriberHangup || currentState == LiveStates.Logged)
                            {
                                return;
                            }
                            lock (_lock)
                            {
                                StartNewRemoteVideoPipeClient(accountID, consultationVideoFrameData.VideoFrameData.Width, consultationVideoFrameData.VideoFrameData.Height);
                            }
                        }
                    }
                }
                // Every frame that gets this far, including the one that just created the writer,
                // is written with WriteToFileContinuous.
                _remoteVideoFileWriterList[accountID].WriteToFileContinuous(consultationVideoFrameData.VideoFrameData.Data);
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"ConsultationServiceForAndroid OnConsultationRemoteVideoFrameArrived Error:{ex}");
            }
        }

        /// <summary>
        /// Creates a writer named after the user id, registers it and announces the remote image
        /// size with width, height and id. Its only caller is the remote-frame handler, which holds
        /// _lock. If TryAdd finds the id already present, the method logs and returns before
        /// notifying, so each id gets at most one size notification between clears.
        /// </summary>
        private void StartNewRemoteVideoPipeClient(string userId, int width, int height)
        {
            try
            {
                // Example: user id A gives the name
                // RemoteVideoImageTransferFolderForConsultation_A, in the same group and FISFolder
                // as the three fixed writers.
                var fileTransferWriter = new FileTransferWriter("RemoteVideoImageTransferFolderForConsultation_" + userId, "ConsultationDataTransferFolder", FISIMPL.UltrasoundMachineInfo?.FISFolder);
                Logger.WriteLineInfo("Create Consultation Remote Video File Reader " + fileTransferWriter.Name);
                if (_remoteVideoFileWriterList.TryAdd(userId, fileTransferWriter) == false)
                {
                    Logger.WriteLineError("Remote Video Pipe Client List Try Add Failed,Id:" + userId);
                    return;
                }
                NotificationSender.SendNotification(new FISLib.Notification.FISNotificationArgs
                {
                    NotificationType = FISLib.Notification.FISNotificationType.RemoteImageSizeChanged,
                    Params = new FISLib.LiveVideo.FISRemoteImageSize(width, height, userId)
                });
                // Log routing is attached last, after the writer is in the dictionary and its size
                // has been announced. The disconnect and teardown paths detach it again.
                fileTransferWriter.LogMsgThrow += OnLogMsgThrow;
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"ConsultationServiceForAndroid StartNewRemoteVideoPipeClient Error:{ex}");
            }
        }

        /// <summary>
        /// Writes local camera frames into the local video writer. It first sends
        /// LocalImageSizeChanged when the size differs from the last one announced. Example: after
        /// a feature swap the cache holds 0x0. A 1280x720 frame is announced and cached, further
        /// 1280x720 frames are only written, and a 720x1280 frame is announced again.
        /// </summary>
        private void OnConsultationLocalVideoFrameArrived(object sender, vCloudConsultation.ConsultationVideoFrameData consultationVideoFrameData)
        {
            try
            {
                // Frames without their data container are dropped before the cached size is
                // touched, so they cannot trigger a notification.
                if (consultationVideoFrameData == null || consultationVideoFrameData.VideoFrameData == null)
                {
                    return;
                }
                var videoFrameData = consultationVideoFrameData.VideoFrameData;
                // A difference in either dimension is enough, so a change from 640x480 to 640x360
                // is announced.
                if (videoFrameData.Width != _localImageWidth || videoFrameData.Height != _localImageHeight)
                {
                    _localImageWidth = videoFrameData.Width;
                    _localImageHeight = videoFrameData.Height;
                    NotificationSender.SendNotification(new FISLib.Notification.FISNotificationArgs
                    {
                        NotificationType = FISLib.Notification.FISNotificationType.LocalImageSizeChanged,
                        Params = new FISLib.LiveVideo.FISImageSize(videoFrameData.Width, videoFrameData.Height)
                    });
                }
                _consultationLocalVideoFileWriter.WriteToFileContinuous(videoFrameData.Data);
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"ConsultationServiceForAndroid OnConsultationLocalVideoFrameArrived Error:{ex}");
            }
        }

        /// <summary>
        /// Follows the same size-check-then-write sequence as the local stream, here for ultrasound
        /// image frames, using the _ultrasoundImage cache and writer. A null frame or null Data is
        /// dropped.
        /// </summary>
        private void OnUltrasoundImageFrameArrived(object sender, CPVideoFrameData e)
        {
            try
            {
                if (e == null || e.Data == null)
                {
                    return;
                }
                // The cached pair is overwritten as soon as a difference is seen, so each size is
                // announced once until it changes. Returning to an earlier size still counts as a
                // change: 800x600, then 1024x768, then 800x600 again produces three announcements.
                if (e.Width != _ultrasoundImageWidth || e.Height != _ultrasoundImageHeight)
                {
                    _ultrasoundImageWidth = e.Width;
                    _ultrasoundImageHeight = e.Height;
                    NotificationSender.SendNotification(new FISLib.Notification.FISNotificationArgs
                    {
                        NotificationType = FISLib.Notification.FISNotificationType.UltrasoundImageSizeChanged,
                        Params = new FISLib.LiveVideo.FISImageSize(e.Width, e.Height)
                    });
                }
                _ultrasoundImageFileWriter.WriteToFileContinuous(e.Data);
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"ConsultationServiceForAndroid OnUltrasoundImageFrameArrived Error:{ex}");
            }
        }

        /// <summary>
        /// Camera counterpart of OnUltrasoundImageFrameArrived, with its own size cache, its own
        /// writer and the UltrasoundCameraSizeChanged notification type. The two ultrasound streams
        /// never share cached sizes.
        /// </summary>
        private void OnUltrasoundCameraFrameArrived(object sender, CPVideoFrameData e)
        {
            try
            {
                if (e == null || e.Data == null)
                {
                    return;
                }
                if (e.Width != _ultrasoundCameraWidth || e.Height != _ultrasoundCameraHeight)
                {
                    _ultrasoundCameraWidth = e.Width;
                    _ultrasoundCameraHeight = e.Height;
                    NotificationSender.SendNotification(new FISLib.Notification.FISNotificationArgs
                    {
                        NotificationType = FISLib.Notification.FISNotificationType.UltrasoundCameraSizeChanged,
                        Params = new FISLib.LiveVideo.FISImageSize(e.Width, e.Height)
                    });
                }
                _ultrasoundCameraFileWriter.WriteToFileContinuous(e.Data);
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"ConsultationServiceForAndroid OnUltrasoundCameraFrameArrived Error:{ex}");
            }
        }

        /// <summary>
        /// Old-server only. The updated record is converted and forwarded as
        /// ConsultationRecordUpdated.
        /// </summary>
        private void OnConsultationRecordUpdated(object sender, vCloudConsultation.ConsultationRecord e)
        {
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    var fisConsultationRecord = FISConverter.ConvertConsultationRecordToFISConsultationRecord(e);
                    NotificationSender.SendNotification(new FISLib.Notification.FISNotificationArgs
                    {
                        Params = fisConsultationRecord,
                        NotificationType = FISLib.Notification.FISNotificationType.ConsultationRecordUpdated
                    });
                }
                else
                {
                    Logger.WriteLineError("ConsultationServiceForAndroid doesn't support OnConsultationRecordUpdated for new Server");
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"ConsultationServiceForAndroid OnConsultationRecordUpdated Error:{ex}");
            }
        }

        /// <summary>
        /// Converts both sides of a collection change and forwards them together in one
        /// notification, on the old server only.
        /// </summary>
        private void OnConsultationRecordsChanged(object sender, CollectionChangedArgs<vCloudConsultation.ConsultationRecord> e)
        {
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    // Select is deferred: these conversions run whenever
                    // FISConsultationRecordCollectionChangedArgs or a receiver enumerates the
                    // sequences, and again on each new enumeration.
                    var addedItems = e.AddedItems.Select(i =>
                    {
                        return FISConverter.ConvertConsultationRecordToFISConsultationRecord(i);
                    });
                    var removedItems = e.RemovedItems.Select(i =>
                    {
                        return FISConverter.ConvertConsultationRecordToFISConsultationRecord(i);
                    });
                    var fisConsultationRecordCollectionChangedArgs = new FISConsultationRecordCollectionChangedArgs(addedItems, removedItems);
                    NotificationSender.SendNotification(new FISLib.Notification.FISNotificationArgs
                    {
                        Params = fisConsultationRecordCollectionChangedArgs,
                        NotificationType = FISLib.Notification.FISNotificationType.ConsultationRecordsChanged
                    });
                }
                else
                {
                    Logger.WriteLineError("ConsultationServiceForAndroid doesn't support OnConsultationRecordsChanged for new Server");
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"ConsultationServiceForAndroid OnConsultationRecordsChanged Error:{ex}");
            }
        }

        /// <summary>
        /// Both features raise this event. Under _lock it disposes and forgets every remote writer
        /// and clears the mute list, then it sends ConsultationDisconnected with the disconnect
        /// type. The next frame from any member therefore goes through writer creation and a fresh
        /// size announcement again. The three fixed writers stay open.
        /// </summary>
        private void OnConsultationDisconnected(object sender, vCloudConsultation.ConsultationDisconnectedType e)
        {
            try
            {
                lock (_lock)
                {
                    // Uses the same dispose-then-detach order as the teardown paths, so messages
                    // raised while a writer closes still reach OnLogMsgThrow.
                    foreach (var id in _remoteVideoFileWriterList.Keys)
                    {
                        Logger.WriteLineInfo("Close Consultation Remote Video File Reader " + _remoteVideoFileWriterList[id].Name);
                        _remoteVideoFileWriterList[id].Dispose();
                        _remoteVideoFileWriterList[id].LogMsgThrow -= OnLogMsgThrow;
                    }
                    _remoteVideoFileWriterList.Clear();
                    _muteVideoUserList.Clear();
                }
                NotificationSender.SendNotification(new FISLib.Notification.FISNotificationArgs
                {
                    NotificationType = FISLib.Notification.FISNotificationType.ConsultationDisconnected,
                    Params = e
                });
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"ConsultationServiceForAndroid OnConsultationDisconnected Error:{ex}");
            }
        }

        /// <summary>
        /// Both features raise this event. The request info is converted and forwarded whatever the
        /// server generation.
        /// </summary>
        private void OnConsultationRequestArrived(object sender, vCloudConsultation.ConsultationInfo e)
        {
            try
            {
                var fisConsultationInfo = FISConverter.ConvertConsultationInfoToFISConsultationInfo(e);
                NotificationSender.SendNotification(new FISLib.Notification.FISNotificationArgs
                {
                    NotificationType = FISLib.Notification.FISNotificationType.ConsultationRequestArrived,
                    Params = fisConsultationInfo
                });
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"ConsultationServiceForAndroid OnConsultationRequestArrived Error:{ex}");
            }
        }

        /// <summary>
        /// Old-server only. The info is converted with the same converter as a new request but sent
        /// as JoinConsultationNotifyArrived.
        /// </summary>
        private void OnJoinConsultationNotifyArrived(object sender, vCloudConsultation.ConsultationInfo e)
        {
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    var fisConsultationInfo = FISConverter.ConvertConsultationInfoToFISConsultationInfo(e);
                    NotificationSender.SendNotification(new FISLib.Notification.FISNotificationArgs
                    {
                        NotificationType = FISLib.Notification.FISNotificationType.JoinConsultationNotifyArrived,
                        Params = fisConsultationInfo
                    });
                }
                else
                {
                    Logger.WriteLineError("ConsultationServiceForAndroid doesn't support OnJoinConsultationNotifyArrived for new Server");
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"ConsultationServiceForAndroid OnJoinConsultationNotifyArrived Error:{ex}");
            }
        }

        private void OnRejectConsultationNotifyArrived(object sender, vCloudConsultation.ConsultationSubscriberInfo e)
        {
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    // Only Id and RoomId are copied. Other FISConsultationSubscriberInfo members
                    // keep their defaults.
                    var fisConsultationSubscriberInfo = new FISConsultationSubscriberInfo()
                    {
                        Id = e.Id,
                        RoomId = e.RoomId,
                    };
                    NotificationSender.SendNotification(new FISLib.Notification.FISNotificationArgs
                    {
                        Params = fisConsultationSubscriberInfo,
                        NotificationType = FISLib.Notification.FISNotificationType.RejectConsultationNotifyArrived

                    });
                }
                else
                {
                    Logger.WriteLineError("ConsultationServiceForAndroid doesn't support OnRejectConsultationNotifyArrived for new Server");
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"ConsultationServiceForAndroid OnRejectConsultationNotifyArrived Error:{ex}");
            }
        }

        /// <summary>
        /// Both features raise this event. The member notification is converted with FISConverter
        /// and forwarded without a server check.
        /// </summary>
        private void OnConsultationMemberNotificationArrived(object sender, vCloudConsultation.ConsultationMemberNotificaiton e)
        {
            try
            {
                var fisConsultationMemberNotifaction = FISConverter.ConvertConsultationMemberNotificaitonToFISConsultationMemberNotification(e);
                NotificationSender.SendNotification(new FISLib.Notification.FISNotificationArgs
                {
                    Params = fisConsultationMemberNotifaction,
                    NotificationType = FISLib.Notification.FISNotificationType.ConsultationMemberNotificationArrived
                });
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"ConsultationServiceForAndroid OnConsultationMemberNotificationArrived Error:{ex}");
            }
        }

        /// <summary>
        /// Sends a board JSON string through the first-generation feature. New-server callers get
        /// false; board data for the V2 feature is taken by ReceiveWhiteBoardDataFromFlutter.
        /// </summary>
        public bool SendInteractiveBoardData(string jsonData)
        {
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_consultation == null)
                    {
                        Logger.WriteLineError("Consultation SendInteractiveBoardData error: Consultation feature is null");
                        return false;
                    }
                    return _consultation.SendInteractiveBoardData(jsonData);
                }
                else
                {
                    Logger.WriteLineError("ConsultationServiceForAndroid doesn't support SendInteractiveBoardData for new Server");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"ConsultationServiceForAndroid SendInteractiveBoardData Error:{ex}");
                return false;
            }
        }

        /// <summary>
        /// Clears the board through the first-generation feature. False covers every failure.
        /// </summary>
        public bool ClearInteractiveBoardData()
        {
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
                    Logger.WriteLineError("ConsultationServiceForAndroid doesn't support ClearInteractiveBoardData for new Server");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"ConsultationServiceForAndroid ClearInteractiveBoardData Error:{ex}");
                return false;
            }
        }

        /// <summary>
        /// Returns a new empty list on every failure path. A successful call returns the feature's
        /// own sequence.
        /// </summary>
        public IEnumerable<byte[]> GetCurrentConsultationRecordReportImage()
        {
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
                    Logger.WriteLineError("ConsultationServiceForAndroid doesn't support GetCurrentConsultationRecordReportImage for new Server");
                    return new List<byte[]>();
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"ConsultationServiceForAndroid GetCurrentConsultationRecordReportImage Error:{ex}");
                return new List<byte[]>();
            }
        }

        /// <summary>
        /// Converts the filter and passes startIndex and pageSize unchanged. The bool returned is
        /// the feature's own result.
        /// </summary>
        public bool GetConsultationRecordList(int startIndex, int pageSize, FISConsultationRecordFilter fisConsultationRecordFilter)
        {
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_consultation == null)
                    {
                        Logger.WriteLineError("Consultation GetConsultationRecordList error: Consultation feature is null");
                        return false;
                    }
                    var consultationRecordFilter = FISConverter.ConvertFISConsultationRecordFilterToConsultationRecordFilter(fisConsultationRecordFilter);
                    return _consultation.GetConsultationRecordList(startIndex, pageSize, consultationRecordFilter);
                }
                else
                {
                    Logger.WriteLineError("ConsultationServiceForAndroid doesn't support GetConsultationRecordList for new Server");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"ConsultationServiceForAndroid GetCurrentConsultationRecordReportImage Error:{ex}");
                return false;
            }
        }
        #endregion

        #region 急会诊
        /// <summary>
        /// Maps the feature's emergency result onto FISLiveStates. Example: NoAvailable becomes
        /// InvokeFailed, and StreamPathRepeat becomes StreamPathIllegal. Nothing, and any value not
        /// listed, leaves the preset Error.
        /// </summary>
        public FISLiveStates RequestEmergencyConsultation(string cameraId, string micId, string speakerId)
        {
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_consultation == null)
                    {
                        Logger.WriteLineError("Consultation RequestEmergencyConsultation error: Consultation feature is null");
                        return FISLiveStates.LiveAccountIdNull;
                    }
                    // Preset so that enum values without a case fall out as Error.
                    FISLiveStates result = FISLiveStates.Error;
                    var rslt = _consultation.RequestEmergencyConsultation(cameraId, micId, speakerId);
                    switch (rslt)
                    {
                        case vCloudConsultation.EnumEmergencyConsultationResult.Nothing:
                            result = FISLiveStates.Error;
                            break;
                        case vCloudConsultation.EnumEmergencyConsultationResult.Success:
                            result = FISLiveStates.Success;
                            break;
                        case vCloudConsultation.EnumEmergencyConsultationResult.NoAvailable:
                            result = FISLiveStates.InvokeFailed;
                            break;
                        case vCloudConsultation.EnumEmergencyConsultationResult.InternalError:
                            result = FISLiveStates.InternalError;
                            break;
                        case vCloudConsultation.EnumEmergencyConsultationResult.Repeat:
                            result = FISLiveStates.RepeatDoctor;
                            break;
                        case vCloudConsultation.EnumEmergencyConsultationResult.ParameterNull:
                            result = FISLiveStates.DataIllegal;
                            break;
                        case vCloudConsultation.EnumEmergencyConsultationResult.StreamingPathNull:
                            result = FISLiveStates.StreamPathNull;
                            break;
                        case vCloudConsultation.EnumEmergencyConsultationResult.StreamPathRepeat:
                            result = FISLiveStates.StreamPathIllegal;
                            break;
                    }
                    return result;

                }
                else
                {
                    Logger.WriteLineError("ConsultationServiceForAndroid doesn't support RequestEmergencyConsultation for new Server");
                    return FISLiveStates.FeatureNotExist;
                }

            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"ConsultationServiceForAndroid RequestEmergencyConsultation Error:{ex}");
                return FISLiveStates.Error;
            }
        }

        /// <summary>
        /// The cancel, accept and reject calls here return the feature's state directly. Only the
        /// request call needs translating from a separate result enum.
        /// </summary>
        public FISLiveStates CancelEmergencyConsultation()
        {
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_consultation == null)
                    {
                        Logger.WriteLineError("Consultation CancelEmergencyConsultation error: Consultation feature is null");
                        return FISLiveStates.LiveAccountIdNull;
                    }
                    return _consultation.CancelEmergencyConsultation();
                }
                else
                {
                    Logger.WriteLineError("ConsultationServiceForAndroid doesn't support CancelEmergencyConsultation for new Server");
                    return FISLiveStates.FeatureNotExist;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"ConsultationServiceForAndroid CancelEmergencyConsultation Error:{ex}");
                return FISLiveStates.Error;
            }
        }

        /// <summary>
        /// Device ids go to the feature unchanged. Unlike StartLiveConsultationFromFlutter, nothing
        /// is read from the hardware detector here.
        /// </summary>
        public FISLiveStates AcceptEmergencyConsultation(string cameraId, string micId, string speakerId)
        {
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_consultation == null)
                    {
                        Logger.WriteLineError("Consultation AcceptEmergencyConsultation error: Consultation feature is null");
                        return FISLiveStates.LiveAccountIdNull;
                    }
                    return _consultation.AcceptEmergencyConsultation(cameraId, micId, speakerId);
                }
                else
                {
                    Logger.WriteLineError("ConsultationServiceForAndroid doesn't support AcceptEmergencyConsultation for new Server");
                    return FISLiveStates.FeatureNotExist;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"ConsultationServiceForAndroid AcceptEmergencyConsultation Error:{ex}");
                return FISLiveStates.Error;
            }
        }

        /// <summary>
        /// Same guards and codes as RejectConsultation, applied to the emergency flow.
        /// </summary>
        public FISLiveStates RejectEmergencyConsultation()
        {
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_consultation == null)
                    {
                        Logger.WriteLineError("Consultation RejectEmergencyConsultation error: Consultation feature is null");
                        return FISLiveStates.LiveAccountIdNull;
                    }
                    return _consultation.RejectEmergencyConsultation();
                }
                else
                {
                    Logger.WriteLineError("ConsultationServiceForAndroid doesn't support RejectEmergencyConsultation for new Server");
                    return FISLiveStates.FeatureNotExist;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"ConsultationServiceForAndroid RejectEmergencyConsultation Error:{ex}");
                return FISLiveStates.Error;
            }
        }
        #endregion

        #region HospitalOS

        /// <summary>
        /// Starts a V2 live consultation. The checks run in order: server generation, V2 feature,
        /// argument, and then the token, which GetUserInfo must resolve to a non-empty user id.
        /// That id is sent as FlutterConsultationCurrentUserInfo before the start request, so
        /// receivers get it even if the start then fails. The camera comes from the hardware
        /// detector, and the microphone and speaker are passed as empty strings.
        /// </summary>
        public FISResultInfoDTO StartLiveConsultationFromFlutter(FISLiveConsultationRequestDTO fisLiveConsultationRequestDTO)
        {
            lock (_flutterLocker)
            {
                try
                {
                    // The argument is read with null-conditional operators because it is checked
                    // for null only further down.
                    Logger.WriteLineInfo("StartLiveConsultationFromFlutter Invoke,Args:ConsultationCode=" + fisLiveConsultationRequestDTO?.ConsultationCode + ",IsEmergency=" + fisLiveConsultationRequestDTO?.IsEmergency + ",IsInvite=" + fisLiveConsultationRequestDTO?.IsInvite + ",IsJoin=" + fisLiveConsultationRequestDTO?.IsJoin);
                    if (FISIMPL.IsConnectWithOldServer)
                    {
                        Logger.WriteLineError("ConsultationServiceForAndroid doesn't support StartLiveConsultationFromFlutter for old Server");
                        return new FISResultInfoDTO()
                        {
                            IsSuccess = false,
                            FailMessage = "Not Support"
                        };
                    }
                    if (_consultationV2 == null)
                    {
                        Logger.WriteLineError("Consultation StartLiveConsultationFromFlutter error: ConsultationV2 feature is null");
                        return new FISResultInfoDTO()
                        {
                            IsSuccess = false,
                            FailMessage = "ConsultationV2 feature is null Because of offline"
                        };
                    }
                    if (fisLiveConsultationRequestDTO == null)
                    {
                        Logger.WriteLineError("Consultation StartLiveConsultationFromFlutter error: Args is null");
                        return new FISResultInfoDTO()
                        {
                            IsSuccess = false,
                            FailMessage = "Args is null"
                        };
                    }
                    var curruntUserId = _consultationV2.GetUserInfo(fisLiveConsultationRequestDTO.Token);
                    if (string.IsNullOrEmpty(curruntUserId))
                    {
                        Logger.WriteLineError("Consultation StartLiveConsultationFromFlutter error: Account Id is null");
                        return new FISResultInfoDTO()
                        {
                            IsSuccess = false,
                            FailMessage = "Account Id is null"
                        };
                    }
                    NotificationSender.SendNotification(new FISLib.Notification.FISNotificationArgs
                    {
                        NotificationType = FISLib.Notification.FISNotificationType.FlutterConsultationCurrentUserInfo,
                        Params = curruntUserId
                    });
                    // Copies the five request fields one to one into the feature's DTO.
                    var liveConsultationRequestDTO = new vCloudConsultation.LiveConsultationRequestDTO
                    {
                        ConsultationCode = fisLiveConsultationRequestDTO.ConsultationCode,
                        Token = fisLiveConsultationRequestDTO.Token,
                        IsEmergency = fisLiveConsultationRequestDTO.IsEmergency,
                        IsInvite = fisLiveConsultationRequestDTO.IsInvite,
                        IsJoin = fisLiveConsultationRequestDTO.IsJoin
                    };
                    // When there is no current camera, the id is null and is passed on as is.
                    var cameraDevice = CrossPlatformHelper.Instance.HardwareDetector.GetCurrentCameraDevice();
                    var cameraId = cameraDevice?.Id;
                    var resultInfoDTO = _consultationV2.StartLiveConsultationFromFlutter(liveConsultationRequestDTO, cameraId, "", "");
                    // The feature's outcome is returned through the converter. Only the guard
                    // failures and caught exceptions build a result in this method, each with its
                    // own FailMessage.
                    return FISConverter.ConvertResultInfoToFISResultInfo(resultInfoDTO);
                }
                catch (Exception ex)
                {
                    Logger.WriteLineError($"ConsultationServiceForAndroid StartLiveConsultationFromFlutter Error:{ex}");
                    return new FISResultInfoDTO()
                    {
                        IsSuccess = false,
                        FailMessage = $"StartLiveConsultationFromFlutter Error:{ex}"
                    };
                }
            }
        }

        /// <summary>
        /// Hangs up the V2 live consultation. IsInitiativeExit is passed straight through, whereas
        /// HangupConsultation always passes true and StopOnlyForRtmpPushingFromFlutter always
        /// passes false.
        /// </summary>
        public FISResultInfoDTO HangupLiveConsultationFromFlutter(FISHangupLiveConsultationDTO fisHangupLiveConsultationDTO)
        {
            lock (_flutterLocker)
            {
                try
                {
                    // Serializing before the null check works because System.Text.Json writes a
                    // null argument as the text null.
                    Logger.WriteLineInfo("HangupLiveConsultationFromFlutter Invoke,Args:" + JsonSerializer.Serialize(fisHangupLiveConsultationDTO));
                    if (FISIMPL.IsConnectWithOldServer)
                    {
                        Logger.WriteLineError("ConsultationServiceForAndroid doesn't support HangupLiveConsultationFromFlutter for old Server");
                        return new FISResultInfoDTO()
                        {
                            IsSuccess = false,
                            FailMessage = "Not Support"
                        };
                    }
                    if (_consultationV2 == null)
                    {
                        Logger.WriteLineError("Consultation HangupLiveConsultationFromFlutter error: ConsultationV2 feature is null");
                        return new FISResultInfoDTO()
                        {
                            IsSuccess = false,
                            FailMessage = "ConsultationV2 feature is null Because of offline"
                        };
                    }
                    if (fisHangupLiveConsultationDTO == null)
                    {
                        Logger.WriteLineError("Consultation HangupLiveConsultationFromFlutter error: Args is null");
                        return new FISResultInfoDTO()
                        {
                            IsSuccess = false,
                            FailMessage = "Args is null"
                        };
                    }
                    var resultInfoDTO = _consultationV2.HangupLiveConsultationFromFlutter(fisHangupLiveConsultationDTO.IsInitiativeExit);
                    return FISConverter.ConvertResultInfoToFISResultInfo(resultInfoDTO);
                }
                catch (Exception ex)
                {
                    Logger.WriteLineError($"ConsultationServiceForAndroid HangupLiveConsultationFromFlutter Error:{ex}");
                    return new FISResultInfoDTO()
                    {
                        IsSuccess = false,
                        FailMessage = $"HangupLiveConsultationFromFlutter Error:{ex}"
                    };
                }
            }
        }

        /// <summary>
        /// Asks the V2 feature to switch to the local patient of the given consultation. Only Token
        /// and ConsultationCode are carried over, and neither is checked for emptiness.
        /// </summary>
        public FISResultInfoDTO SwitchToLocalPatientFromFlutter(FISSwitchToLocalPatientRequestDTO fisSwitchToLocalPatientRequestDTO)
        {
            lock (_flutterLocker)
            {
                try
                {
                    Logger.WriteLineInfo("SwitchToLocalPatientFromFlutter Invoke,Args:ConsultationCode=" + fisSwitchToLocalPatientRequestDTO?.ConsultationCode);
                    if (FISIMPL.IsConnectWithOldServer)
                    {
                        Logger.WriteLineError("ConsultationServiceForAndroid doesn't support SwitchToLocalPatientFromFlutter for old Server");
                        return new FISResultInfoDTO()
                        {
                            IsSuccess = false,
                            FailMessage = "Not Support"
                        };
                    }
                    if (_consultationV2 == null)
                    {
                        Logger.WriteLineError("Consultation SwitchToLocalPatientFromFlutter error: ConsultationV2 feature is null");
                        return new FISResultInfoDTO()
                        {
                            IsSuccess = false,
                            FailMessage = "ConsultationV2 feature is null Because of offline"
                        };
                    }
                    if (fisSwitchToLocalPatientRequestDTO == null)
                    {
                        Logger.WriteLineError("Consultation HangupLiveConsultationFromFlutter error: Args is null");
                        return new FISResultInfoDTO()
                        {
                            IsSuccess = false,
                            FailMessage = "Args is null"
                        };
                    }
                    var switchToLocalPatientRequestDTO = new vCloudConsultation.SwitchToLocalPatientRequestDTO()
                    {
                        Token = fisSwitchToLocalPatientRequestDTO.Token,
                        ConsultationCode = fisSwitchToLocalPatientRequestDTO.ConsultationCode,
                    };
                    var resultInfoDTO = _consultationV2.SwitchToLocalPatientFromFlutter(switchToLocalPatientRequestDTO);
                    return FISConverter.ConvertResultInfoToFISResultInfo(resultInfoDTO);
                }
                catch (Exception ex)
                {
                    Logger.WriteLineError($"ConsultationServiceForAndroid SwitchToLocalPatientFromFlutter Error:{ex}");
                    return new FISResultInfoDTO()
                    {
                        IsSuccess = false,
                        FailMessage = $"SwitchToLocalPatientFromFlutter Error:{ex}"
                    };
                }
            }
        }

        /// <summary>
        /// Converts the member change DTO with FISConverter and passes it to the V2 feature. The
        /// full argument is logged as JSON first.
        /// </summary>
        public FISResultInfoDTO LiveConsultationMemberChangedFromFlutter(FISConsultationMemberChangeDTO fisConsultationMemberChangeDTO)
        {
            lock (_flutterLocker)
            {
                try
                {
                    Logger.WriteLineInfo("LiveConsultationMemberChangedFromFlutter Invoke,Args:" + JsonSerializer.Serialize(fisConsultationMemberChangeDTO));
                    if (FISIMPL.IsConnectWithOldServer)
                    {
                        Logger.WriteLineError("ConsultationServiceForAndroid doesn't support LiveConsultationMemberChangedFromFlutter for old Server");
                        return new FISResultInfoDTO()
                        {
                            IsSuccess = false,
                            FailMessage = "Not Support"
                        };
                    }
                    if (_consultationV2 == null)
                    {
                        Logger.WriteLineError("Consultation LiveConsultationMemberChangedFromFlutter error: ConsultationV2 feature is null");
                        return new FISResultInfoDTO()
                        {
                            IsSuccess = false,
                            FailMessage = "ConsultationV2 feature is null Because of offline"
                        };
                    }
                    if (fisConsultationMemberChangeDTO == null)
                    {
                        Logger.WriteLineError("Consultation LiveConsultationMemberChangedFromFlutter error: Args is null");
                        return new FISResultInfoDTO()
                        {
                            IsSuccess = false,
                            FailMessage = "Args is null"
                        };
                    }
                    var consultationMemberChangeDTO = FISConverter.ConvertFISConsultationMemberChangeDTOToConsultationMemberChangeDTO(fisConsultationMemberChangeDTO);
                    var resultInfoDTO = _consultationV2.LiveConsultationMemberChangedFromFlutter(consultationMemberChangeDTO);
                    return FISConverter.ConvertResultInfoToFISResultInfo(resultInfoDTO);
                }
                catch (Exception ex)
                {
                    Logger.WriteLineError($"ConsultationServiceForAndroid LiveConsultationMemberChangedFromFlutter Error:{ex}");
                    return new FISResultInfoDTO()
                    {
                        IsSuccess = false,
                        FailMessage = $"LiveConsultationMemberChangedFromFlutter Error:{ex}"
                    };
                }
            }
        }

        /// <summary>
        /// Replaces the member set of a live consultation. Beyond the usual guards, it requires
        /// non-null Members and a non-empty Token and ConsultationCode, and all of these failures
        /// are reported as Args is null.
        /// </summary>
        public FISResultInfoDTO ChangeLiveConsultationFromFlutter(FISChangeLiveConsultationDTO fisChangeLiveConsultationDTO)
        {
            lock (_flutterLocker)
            {
                try
                {
                    Logger.WriteLineInfo("ChangeLiveConsultationFromFlutter Invoke,Args:ConsultationCode=" + fisChangeLiveConsultationDTO?.ConsultationCode + ",Members=" + JsonSerializer.Serialize(fisChangeLiveConsultationDTO?.Members));
                    if (FISIMPL.IsConnectWithOldServer)
                    {
                        Logger.WriteLineError("ConsultationServiceForAndroid doesn't support ChangeLiveConsultationFromFlutter for old Server");
                        return new FISResultInfoDTO()
                        {
                            IsSuccess = false,
                            FailMessage = "Not Support"
                        };
                    }
                    if (_consultationV2 == null)
                    {
                        Logger.WriteLineError("Consultation ChangeLiveConsultationFromFlutter error: ConsultationV2 feature is null");
                        return new FISResultInfoDTO()
                        {
                            IsSuccess = false,
                            FailMessage = "ConsultationV2 feature is null Because of offline"
                        };
                    }
                    if (fisChangeLiveConsultationDTO == null || fisChangeLiveConsultationDTO.Members == null || string.IsNullOrEmpty(fisChangeLiveConsultationDTO.Token) || string.IsNullOrEmpty(fisChangeLiveConsultationDTO.ConsultationCode))
                    {
                        Logger.WriteLineError("Consultation ChangeLiveConsultationFromFlutter error: Args is null");
                        return new FISResultInfoDTO()
                        {
                            IsSuccess = false,
                            FailMessage = "Args is null"
                        };
                    }
                    var members = new List<vCloudConsultation.ConsultationMemberInfo>();
                    // Members that convert to null are skipped. For example, three inputs of which
                    // one converts to null produce a request with two members, and an empty input
                    // list yields an empty member list.
                    foreach (var fisConsultationMemberInfo in fisChangeLiveConsultationDTO.Members)
                    {
                        var member = FISConverter.ConvertFISConsultationMemberInfoToConsultationMemberInfo(fisConsultationMemberInfo);
                        if (member != null)
                        {
                            members.Add(member);
                        }
                    }
                    var changeLiveConsultationRequestDTO = new vCloudConsultation.ChangeLiveConsultationRequestDTO()
                    {
                        ConsultationCode = fisChangeLiveConsultationDTO.ConsultationCode,
                        Token = fisChangeLiveConsultationDTO.Token,
                        Members = members
                    };
                    var resultInfoDTO = _consultationV2.ChangeLiveConsultationFromFlutter(changeLiveConsultationRequestDTO);
                    return FISConverter.ConvertResultInfoToFISResultInfo(resultInfoDTO);
                }
                catch (Exception ex)
                {
                    Logger.WriteLineError($"ConsultationServiceForAndroid ChangeLiveConsultationFromFlutter Error:{ex}");
                    return new FISResultInfoDTO()
                    {
                        IsSuccess = false,
                        FailMessage = $"ChangeLiveConsultationFromFlutter Error:{ex}"
                    };
                }
            }
        }

        /// <summary>
        /// Passes whiteboard data from the caller to the V2 feature, serialized under
        /// _flutterLocker like the other calls of this region.
        /// </summary>
        public FISResultInfoDTO ReceiveWhiteBoardDataFromFlutter(FISWhiteBoardDataDTO fisWhiteBoardDataDTO)
        {
            lock (_flutterLocker)
            {
                try
                {
                    Logger.WriteLineInfo("ReceiveWhiteBoardDataFromFlutter Invoke,Args:" + JsonSerializer.Serialize(fisWhiteBoardDataDTO));
                    if (FISIMPL.IsConnectWithOldServer)
                    {
                        Logger.WriteLineError("ConsultationServiceForAndroid doesn't support ReceiveWhiteBoardDataFromFlutter for old Server");
                        return new FISResultInfoDTO()
                        {
                            IsSuccess = false,
                            FailMessage = "Not Support"
                        };
                    }
                    if (_consultationV2 == null)
                    {
                        Logger.WriteLineError("Consultation ReceiveWhiteBoardDataFromFlutter error: ConsultationV2 feature is null");
                        return new FISResultInfoDTO()
                        {
                            IsSuccess = false,
                            FailMessage = "ConsultationV2 feature is null Because of offline"
                        };
                    }
                    // A null argument and a null or empty payload string are both reported as Args
                    // is null.
                    if (fisWhiteBoardDataDTO == null || string.IsNullOrEmpty(fisWhiteBoardDataDTO.WhiteBoardData))
                    {
                        Logger.WriteLineError("Consultation ReceiveWhiteBoardDataFromFlutter error: Args is null");
                        return new FISResultInfoDTO()
                        {
                            IsSuccess = false,
                            FailMessage = "Args is null"
                        };
                    }
                    // The payload is parsed with System.Text.Json into the feature's
                    // WhiteBoardDataDTO. Malformed JSON throws JsonException, which the catch
                    // turns into a failed result carrying the exception text.
                    var whiteBoardData = JsonSerializer.Deserialize<vCloudConsultation.WhiteBoardDataDTO>(fisWhiteBoardDataDTO.WhiteBoardData);
                    var resultInfoDTO = _consultationV2.ReceiveWhiteBoardDataFromFlutter(whiteBoardData);
                    return FISConverter.ConvertResultInfoToFISResultInfo(resultInfoDTO);
                }
                catch (Exception ex)
                {
                    Logger.WriteLineError($"ConsultationServiceForAndroid ReceiveWhiteBoardDataFromFlutter Error:{ex}");
                    return new FISResultInfoDTO()
                    {
                        IsSuccess = false,
                        FailMessage = $"ReceiveWhiteBoardDataFromFlutter Error:{ex}"
                    };
                }
            }
        }

        /// <summary>
        /// Unlike its neighbours, this call does not take _flutterLocker and returns a bool. It
        /// returns false for the old server, a missing V2 feature, a null argument or an exception,
        /// and otherwise the feature's own result.
        /// </summary>
        public bool UpdatePatientPairInfo(FISPatientPairInfo fisPatientPairInfo)
        {
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    Logger.WriteLineError("ConsultationServiceForAndroid doesn't support UpdatePatientPairInfo for old Server");
                    return false;
                }
                if (_consultationV2 == null)
                {
                    Logger.WriteLineError("Consultation UpdatePatientPairInfo error: ConsultationV2 feature is null");
                    return false;
                }
                if (fisPatientPairInfo == null)
                {
                    Logger.WriteLineError("Consultation UpdatePatientPairInfo error: Args is null");
                    return false;
                }

                var patientPairInfo = FISConverter.ConvertFISPatientPairInfoToPatientPairInfo(fisPatientPairInfo);
                return _consultationV2.UpdatePatientPairInfo(patientPairInfo);
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"ConsultationServiceForAndroid UpdatePatientPairInfo Error:{ex}");
                return false;
            }
        }

        /// <summary>
        /// Converts the live consultation info and passes it to the V2 feature, but only after the
        /// token resolves to a non-empty user id, the same requirement
        /// StartLiveConsultationFromFlutter has. Only the invocation is logged, not the argument.
        /// </summary>
        public FISResultInfoDTO SendFlutterLiveConsultationInfo(FISFlutterLiveConsultationInfo fisFlutterLiveConsultationInfo)
        {
            lock (_flutterLocker)
            {
                try
                {
                    Logger.WriteLineInfo("SendFlutterLiveConsultationInfo Invoke");
                    if (FISIMPL.IsConnectWithOldServer)
                    {
                        Logger.WriteLineError("ConsultationServiceForAndroid doesn't support SendFlutterLiveConsultationInfo for old Server");
                        return new FISResultInfoDTO()
                        {
                            IsSuccess = false,
                            FailMessage = "Not Support"
                        };
                    }
                    if (_consultationV2 == null)
                    {
                        Logger.WriteLineError("Consultation SendFlutterLiveConsultationInfo error: ConsultationV2 feature is null");
                        return new FISResultInfoDTO()
                        {
                            IsSuccess = false,
                            FailMessage = "ConsultationV2 feature is null Because of offline"
                        };
                    }
                    if (fisFlutterLiveConsultationInfo == null)
                    {
                        Logger.WriteLineError("Consultation SendFlutterLiveConsultationInfo error: Args is null");
                        return new FISResultInfoDTO()
                        {
                            IsSuccess = false,
                            FailMessage = "Args is null"
                        };
                    }
                    var curruntUserId = _consultationV2.GetUserInfo(fisFlutterLiveConsultationInfo.Token);
                    if (string.IsNullOrEmpty(curruntUserId))
                    {
                        Logger.WriteLineError("Consultation SendFlutterLiveConsultationInfo error: Account Id is null");
                        return new FISResultInfoDTO()
                        {
                            IsSuccess = false,
                            FailMessage = "Account Id is null"
                        };
                    }
                    var flutterLiveConsultationInfo = FISConverter.ConvertFISFlutterLiveConsultationInfoToFlutterLiveConsultationInfo(fisFlutterLiveConsultationInfo);
                    var resultInfoDTO = _consultationV2.SendFlutterLiveConsultationInfo(flutterLiveConsultationInfo);
                    return FISConverter.ConvertResultInfoToFISResultInfo(resultInfoDTO);

                }
                catch (Exception ex)
                {
                    Logger.WriteLineError($"ConsultationServiceForAndroid SendFlutterLiveConsultationInfo Error:{ex}");
                    return new FISResultInfoDTO()
                    {
                        IsSuccess = false,
                        FailMessage = $"SendFlutterLiveConsultationInfo Error:{ex}"
                    };
                }
            }
        }

        /// <summary>
        /// Opens or closes one user's video through the V2 feature, using UserId and IsVideoOpen
        /// from the argument.
        /// </summary>
        public FISResultInfoDTO SwitchVideoPlayFromFlutter(FISSwtichVideoPlayDTO fisVideoPlayChangedDTO)
        {
            lock (_flutterLocker)
            {
                try
                {
                    Logger.WriteLineInfo("SwitchVideoPlayFromFlutter Invoke,Args:" + JsonSerializer.Serialize(fisVideoPlayChangedDTO));
                    if (FISIMPL.IsConnectWithOldServer)
                    {
                        Logger.WriteLineError("ConsultationServiceForAndroid doesn't support SwitchVideoPlayFromFlutter for old Server");
                        return new FISResultInfoDTO()
                        {
                            IsSuccess = false,
                            FailMessage = "Not Support"
                        };
                    }
                    if (_consultationV2 == null)
                    {
                        Logger.WriteLineError("Consultation SwitchVideoPlayFromFlutter error: ConsultationV2 feature is null");
                        return new FISResultInfoDTO()
                        {
                            IsSuccess = false,
                            FailMessage = "ConsultationV2 feature is null Because of offline"
                        };
                    }
                    if (fisVideoPlayChangedDTO == null)
                    {
                        Logger.WriteLineError("Consultation SwitchVideoPlayFromFlutter error: Args is null");
                        return new FISResultInfoDTO()
                        {
                            IsSuccess = false,
                            FailMessage = "Args is null"
                        };
                    }
                    var resultInfoDTO = _consultationV2.SwitchVideoPlayFromFlutter(fisVideoPlayChangedDTO.UserId, fisVideoPlayChangedDTO.IsVideoOpen);
                    return FISConverter.ConvertResultInfoToFISResultInfo(resultInfoDTO);
                }
                catch (Exception ex)
                {
                    Logger.WriteLineError($"ConsultationServiceForAndroid SwitchVideoPlayFromFlutter Error:{ex}");
                    return new FISResultInfoDTO()
                    {
                        IsSuccess = false,
                        FailMessage = $"SwitchVideoPlayFromFlutter Error:{ex}"
                    };
                }
            }
        }

        /// <summary>
        /// Starts RTMP-only pushing through a StartLiveConsultationFromFlutter overload that takes
        /// the pushing DTO together with camera and microphone ids. After the usual guards it
        /// checks, in order, that the token resolves, that ConsultationCode is not empty and that
        /// RtmpPushingUrl is not empty. Each check has its own FailMessage.
        /// </summary>
        public FISResultInfoDTO StartOnlyForRtmpPushingFromFlutter(FISStartOnlyForRtmpPushingDTO fisStartOnlyForRtmpPushingDTO)
        {
            lock (_flutterLocker)
            {
                try
                {
                    Logger.WriteLineInfo("StartOnlyForRtmpPushingFromFlutter Invoke,Args:ConsultationCode=" + fisStartOnlyForRtmpPushingDTO?.ConsultationCode + ",RtmpPushingUrl=" + fisStartOnlyForRtmpPushingDTO?.RtmpPushingUrl);
                    if (FISIMPL.IsConnectWithOldServer)
                    {
                        Logger.WriteLineError("ConsultationServiceForAndroid doesn't support StartOnlyForRtmpPushingFromFlutter for old Server");
                        return new FISResultInfoDTO()
                        {
                            IsSuccess = false,
                            FailMessage = "Not Support"
                        };
                    }
                    if (_consultationV2 == null)
                    {
                        Logger.WriteLineError("Consultation StartOnlyForRtmpPushingFromFlutter error: ConsultationV2 feature is null");
                        return new FISResultInfoDTO()
                        {
                            IsSuccess = false,
                            FailMessage = "ConsultationV2 feature is null Because of offline"
                        };
                    }
                    if (fisStartOnlyForRtmpPushingDTO == null)
                    {
                        Logger.WriteLineError("Consultation StartOnlyForRtmpPushingFromFlutter error: Args is null");
                        return new FISResultInfoDTO()
                        {
                            IsSuccess = false,
                            FailMessage = "Args is null"
                        };
                    }
                    var curruntUserId = _consultationV2.GetUserInfo(fisStartOnlyForRtmpPushingDTO.Token);
                    if (string.IsNullOrEmpty(curruntUserId))
                    {
                        Logger.WriteLineError("Consultation StartOnlyForRtmpPushingFromFlutter error: Account Id is null");
                        return new FISResultInfoDTO()
                        {
                            IsSuccess = false,
                            FailMessage = "Account Id is null"
                        };
                    }
                    if (string.IsNullOrEmpty(fisStartOnlyForRtmpPushingDTO.ConsultationCode))
                    {
                        Logger.WriteLineError("Consultation StartOnlyForRtmpPushingFromFlutter error: ConsultationCode is null");
                        return new FISResultInfoDTO()
                        {
                            IsSuccess = false,
                            FailMessage = "ConsultationCode Id is null"
                        };
                    }
                    if (string.IsNullOrEmpty(fisStartOnlyForRtmpPushingDTO.RtmpPushingUrl))
                    {
                        Logger.WriteLineError("Consultation StartOnlyForRtmpPushingFromFlutter error: RtmpPushingUrl is null");
                        return new FISResultInfoDTO()
                        {
                            IsSuccess = false,
                            FailMessage = "RtmpPushingUrl Id is null"
                        };
                    }
                    var startOnlyForRtmpPushingDTO = new vCloudConsultation.StartOnlyForRtmpPushingDTO()
                    {
                        ConsultationCode = fisStartOnlyForRtmpPushingDTO.ConsultationCode,
                        Token = fisStartOnlyForRtmpPushingDTO.Token,
                        RtmpPushingUrl = fisStartOnlyForRtmpPushingDTO.RtmpPushingUrl
                    };
                    // Both devices come from the hardware detector. A missing device gives a null
                    // id, which is passed on.
                    var cameraDevice = CrossPlatformHelper.Instance.HardwareDetector.GetCurrentCameraDevice();
                    var cameraId = cameraDevice?.Id;
                    var micDevice = CrossPlatformHelper.Instance.HardwareDetector.GetCurrentMicDevice();
                    var micId = micDevice?.Id;
                    var resultInfoDTO = _consultationV2.StartLiveConsultationFromFlutter(startOnlyForRtmpPushingDTO, cameraId, micId);
                    return FISConverter.ConvertResultInfoToFISResultInfo(resultInfoDTO);
                }
                catch (Exception ex)
                {
                    Logger.WriteLineError($"ConsultationServiceForAndroid StartLiveConsultationFromFlutter Error:{ex}");
                    return new FISResultInfoDTO()
                    {
                        IsSuccess = false,
                        FailMessage = $"StartLiveConsultationFromFlutter Error:{ex}"
                    };
                }
            }
        }

        /// <summary>
        /// Stops RTMP-only pushing by hanging up the V2 live consultation with false, whereas
        /// HangupConsultation passes true.
        /// </summary>
        public FISResultInfoDTO StopOnlyForRtmpPushingFromFlutter()
        {
            lock (_flutterLocker)
            {
                try
                {
                    Logger.WriteLineInfo("StopOnlyForRtmpPushingFromFlutter Invoke");
                    if (FISIMPL.IsConnectWithOldServer)
                    {
                        Logger.WriteLineError("ConsultationServiceForAndroid doesn't support StopOnlyForRtmpPushingFromFlutter for old Server");
                        return new FISResultInfoDTO()
                        {
                            IsSuccess = false,
                            FailMessage = "Not Support"
                        };
                    }
                    if (_consultationV2 == null)
                    {
                        Logger.WriteLineError("Consultation StopOnlyForRtmpPushingFromFlutter error: ConsultationV2 feature is null");
                        return new FISResultInfoDTO()
                        {
                            IsSuccess = false,
                            FailMessage = "ConsultationV2 feature is null Because of offline"
                        };
                    }
                    var resultInfoDTO = _consultationV2.HangupLiveConsultationFromFlutter(false);
                    return FISConverter.ConvertResultInfoToFISResultInfo(resultInfoDTO);
                }
                catch (Exception ex)
                {
                    Logger.WriteLineError($"ConsultationServiceForAndroid HangupLiveConsultationFromFlutter Error:{ex}");
                    return new FISResultInfoDTO()
                    {
                        IsSuccess = false,
                        FailMessage = $"HangupLiveConsultationFromFlutter Error:{ex}"
                    };
                }
            }
        }

        /// <summary>
        /// Changes the consultation code for RTMP-only pushing. The input is validated like
        /// ChangeLiveConsultationFromFlutter, Members included, but the request always carries an
        /// empty member list. For example, two input members still produce a request with zero
        /// members.
        /// </summary>
        public FISResultInfoDTO ChangeConsultationCodeOnlyForRtmpPushingFromFlutter(FISChangeLiveConsultationDTO fisChangeLiveConsultationDTO)
        {
            lock (_flutterLocker)
            {
                try
                {
                    Logger.WriteLineInfo("ChangeConsultationCodeOnlyForRtmpPushingFromFlutter Invoke,Args:ConsultationCode=" + fisChangeLiveConsultationDTO?.ConsultationCode);
                    if (FISIMPL.IsConnectWithOldServer)
                    {
                        Logger.WriteLineError("ConsultationServiceForAndroid doesn't support ChangeConsultationCodeOnlyForRtmpPushingFromFlutter for old Server");
                        return new FISResultInfoDTO()
                        {
                            IsSuccess = false,
                            FailMessage = "Not Support"
                        };
                    }
                    if (_consultationV2 == null)
                    {
                        Logger.WriteLineError("Consultation ChangeConsultationCodeOnlyForRtmpPushingFromFlutter error: ConsultationV2 feature is null");
                        return new FISResultInfoDTO()
                        {
                            IsSuccess = false,
                            FailMessage = "ConsultationV2 feature is null Because of offline"
                        };
                    }
                    if (fisChangeLiveConsultationDTO == null || fisChangeLiveConsultationDTO.Members == null || string.IsNullOrEmpty(fisChangeLiveConsultationDTO.Token) || string.IsNullOrEmpty(fisChangeLiveConsultationDTO.ConsultationCode))
                    {
                        Logger.WriteLineError("Consultation ChangeConsultationCodeOnlyForRtmpPushingFromFlutter error: Args is null");
                        return new FISResultInfoDTO()
                        {
                            IsSuccess = false,
                            FailMessage = "Args is null"
                        };
                    }
                    var members = new List<vCloudConsultation.ConsultationMemberInfo>();
                    var changeLiveConsultationRequestDTO = new vCloudConsultation.ChangeLiveConsultationRequestDTO()
                    {
                        ConsultationCode = fisChangeLiveConsultationDTO.ConsultationCode,
                        Token = fisChangeLiveConsultationDTO.Token,
                        Members = members
                    };
                    var resultInfoDTO = _consultationV2.ChangeLiveConsultationFromFlutter(changeLiveConsultationRequestDTO);
                    return FISConverter.ConvertResultInfoToFISResultInfo(resultInfoDTO);
                }
                catch (Exception ex)
                {
                    Logger.WriteLineError($"ConsultationServiceForAndroid ChangeLiveConsultationFromFlutter Error:{ex}");
                    return new FISResultInfoDTO()
                    {
                        IsSuccess = false,
                        FailMessage = $"ChangeLiveConsultationFromFlutter Error:{ex}"
                    };
                }
            }
        }

        /// <summary>
        /// Reports whether the V2 feature is consulting or in second-window mode. Every failure
        /// path, including the old server and a caught exception, answers false instead of
        /// signalling an error.
        /// </summary>
        public FISLiveConsultationState CheckLiveConsultationState()
        {
            lock (_flutterLocker)
            {
                try
                {
                    if (FISIMPL.IsConnectWithOldServer)
                    {
                        Logger.WriteLineError("ConsultationServiceForAndroid doesn't support CheckLiveConsultationState for old Server");
                        return new FISLiveConsultationState()
                        {
                            IsConsultingOrSecondWindowMode = false
                        };
                    }
                    if (_consultationV2 == null)
                    {
                        Logger.WriteLineError("Consultation CheckLiveConsultationState error: ConsultationV2 feature is null");
                        return new FISLiveConsultationState()
                        {
                            IsConsultingOrSecondWindowMode = false
                        };
                    }
                    return new FISLiveConsultationState()
                    {
                        IsConsultingOrSecondWindowMode = _consultationV2.CheckLiveConsultationState()
                    };
                }
                catch (Exception ex)
                {
                    Logger.WriteLineError($"ConsultationServiceForAndroid CheckLiveConsultationState Error:{ex}");
                    return new FISLiveConsultationState()
                    {
                        IsConsultingOrSecondWindowMode = false
                    };
                }
            }
        }

        /// <summary>
        /// Builds the consultation page address from the V2 feature's base value plus the machine's
        /// Language and Theme, adding a slash only when the base lacks a trailing one. Example: a
        /// base of b/ or b, with Language L and Theme T, gives b/L/T in both cases. A null or empty
        /// base is returned unchanged, and every failure path returns null.
        /// </summary>
        public string GetConsultationUrl()
        {
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    Logger.WriteLineError("ConsultationServiceForAndroid doesn't support GetConsultationUrl for old Server");
                    return null;
                }
                if (_consultationV2 == null)
                {
                    Logger.WriteLineError("Consultation GetConsultationUrl error: ConsultationV2 feature is null");
                    return null;
                }
                var url = _consultationV2.ConsultationUrl;
                if (string.IsNullOrEmpty(url))
                {
                    return url;
                }
                if (url.EndsWith("/"))
                {
                    return url + FISIMPL.UltrasoundMachineInfo.Language + "/" + FISIMPL.UltrasoundMachineInfo.Theme;
                }
                else
                {
                    return url + "/" + FISIMPL.UltrasoundMachineInfo.Language + "/" + FISIMPL.UltrasoundMachineInfo.Theme;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"ConsultationServiceForAndroid ChangeLiveConsultationFromFlutter Error:{ex}");
                return null;
            }
        }

        /// <summary>
        /// Last keyboard visibility sent through OperateSoftKeyBoard. Only UpdateV2 resets it to
        /// false, when it installs a V2 feature.
        /// </summary>
        private bool _isSoftKeyBoardShown = false;
        /// <summary>
        /// Forwards keyboard show and hide requests as OperateSoftKeyBoard notifications, while
        /// suppressing hides that repeat the last state sent.
        /// </summary>
        public FISResultInfoDTO OperateSoftKeyBoard(FISControlPositionInfo fisControlPosition)
        {
            lock (_flutterLocker)
            {
                try
                {
                    // The null check comes before logging and before the server check, so a null
                    // argument returns a failure without writing any log line.
                    if (fisControlPosition == null)
                    {
                        return new FISResultInfoDTO()
                        {
                            IsSuccess = false,
                            FailMessage = "Agrs is null"
                        };
                    }
                    Logger.WriteLineInfo("OperateSoftKeyBoard Invoke,Args:" + JsonSerializer.Serialize(fisControlPosition));
                    if (FISIMPL.IsConnectWithOldServer)
                    {
                        Logger.WriteLineError("ConsultationServiceForAndroid doesn't support OperateSoftKeyBoard for old Server");
                        return new FISResultInfoDTO()
                        {
                            IsSuccess = false,
                            FailMessage = "ConsultationServiceForAndroid doesn't support OperateSoftKeyBoard for old Server"
                        };
                    }
                    if (_consultationV2 == null)
                    {
                        Logger.WriteLineError("Consultation OperateSoftKeyBoard error: ConsultationV2 feature is null");
                        return new FISResultInfoDTO()
                        {
                            IsSuccess = false,
                            FailMessage = "Consultation OperateSoftKeyBoard error: ConsultationV2 feature is null"
                        };
                    }
                    // A show request is always forwarded, while a hide is forwarded only when the
                    // last state sent was shown. Example: from hidden, a hide sends nothing; a
                    // show sends and records shown; a second show sends again; a hide then sends
                    // and records hidden.
                    if (fisControlPosition.IsShowSoftwareKeyBoard || _isSoftKeyBoardShown != fisControlPosition.IsShowSoftwareKeyBoard)
                    {
                        _isSoftKeyBoardShown = fisControlPosition.IsShowSoftwareKeyBoard;
                        NotificationSender.SendNotification(new FISLib.Notification.FISNotificationArgs
                        {
                            Params = fisControlPosition,
                            NotificationType = FISLib.Notification.FISNotificationType.OperateSoftKeyBoard
                        });
                    }
                    // Success is returned whether or not a notification was sent.
                    return new FISResultInfoDTO()
                    {
                        IsSuccess = true
                    };
                }
                catch (Exception ex)
                {
                    Logger.WriteLineError($"ConsultationServiceForAndroid OperateSoftKeyBoard Error:{ex}");
                    return new FISResultInfoDTO()
                    {
                        IsSuccess = false,
                        FailMessage = $"OperateSoftKeyBoard Error:{ex}"
                    };
                }
            }
        }

        /// <summary>
        /// Converts the V2 live-consultation change result and forwards it as
        /// ChangeLiveConsultationEvent.
        /// </summary>
        private void OnChangeLiveConsultationEvent(object sender, vCloudConsultation.ChangeLiveConsultationrResult e)
        {
            try
            {
                var fisChangeLiveConsultationResult = FISConverter.ConvertChangeLiveConsultationrResultToFISChangeLiveConsultationrResult(e);
                NotificationSender.SendNotification(new FISLib.Notification.FISNotificationArgs
                {
                    Params = fisChangeLiveConsultationResult,
                    NotificationType = FISLib.Notification.FISNotificationType.ChangeLiveConsultationEvent
                });
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"ConsultationServiceForAndroid OnChangeLiveConsultationEvent Error:{ex}");
            }
        }

        /// <summary>
        /// Converts the V2 terminal info to the FIS device form and forwards it as
        /// TerminalInfoChangedEvent.
        /// </summary>
        private void OnTerminalInfoChangedEvent(object sender, vCloudConsultation.TerminalInfo e)
        {
            try
            {
                var fisTerminalInfo = FISConverter.ConvertTerminalInfoToFISDeviceInfo(e);
                NotificationSender.SendNotification(new FISLib.Notification.FISNotificationArgs
                {
                    Params = fisTerminalInfo,
                    NotificationType = FISLib.Notification.FISNotificationType.TerminalInfoChangedEvent
                });
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"ConsultationServiceForAndroid OnTerminalInfoChangedEvent Error:{ex}");
            }
        }

        /// <summary>
        /// Asks receivers to show the page through a SwitchToFlyinsonoPage notification that
        /// carries no parameters. The old-server and missing-feature cases return null rather than
        /// a failed result, so callers must check for null as well as IsSuccess. A caught exception
        /// still produces a failed result.
        /// </summary>
        public FISResultInfoDTO SwitchToFlyinsonoPage()
        {
            lock (_flutterLocker)
            {
                try
                {
                    Logger.WriteLineInfo("SwitchToFlyinsonoPage Invoke");
                    if (FISIMPL.IsConnectWithOldServer)
                    {
                        Logger.WriteLineError("ConsultationServiceForAndroid doesn't support SwitchToFlyinsonoPage for old Server");
                        return null;
                    }
                    if (_consultationV2 == null)
                    {
                        Logger.WriteLineError("Consultation SwitchToFlyinsonoPage error: ConsultationV2 feature is null");
                        return null;
                    }
                    NotificationSender.SendNotification(new FISLib.Notification.FISNotificationArgs
                    {
                        NotificationType = FISLib.Notification.FISNotificationType.SwitchToFlyinsonoPage,
                    });
                    return new FISResultInfoDTO()
                    {
                        IsSuccess = true
                    };
                }
                catch (Exception ex)
                {
                    Logger.WriteLineError($"ConsultationServiceForAndroid SwitchToFlyinsonoPage Error:{ex}");
                    return new FISResultInfoDTO()
                    {
                        IsSuccess = false,
                        FailMessage = $"SwitchToFlyinsonoPage Error:{ex}"
                    };
                }
            }
        }

        /// <summary>
        /// On the new server this is the source of UserStatusChanged notifications, because
        /// OnUserStatusChanged forwards only on the old server. The given args are forwarded
        /// without conversion, and a null argument is forwarded as null. No V2 feature is needed,
        /// and the old server gets null rather than a failed result.
        /// </summary>
        public FISResultInfoDTO InformUserStatusFormFlutter(FISUserLoginStatusArgs userLoginStatusArgs)
        {
            lock (_flutterLocker)
            {
                try
                {
                    Logger.WriteLineInfo("InformUserStatusFormFlutter Invoke,Args:" + JsonSerializer.Serialize(userLoginStatusArgs));
                    if (FISIMPL.IsConnectWithOldServer)
                    {
                        Logger.WriteLineError("ConsultationServiceForAndroid doesn't support InformUserStatusFormFlutter for old Server");
                        return null;
                    }
                    NotificationSender.SendNotification(new FISLib.Notification.FISNotificationArgs
                    {
                        NotificationType = FISLib.Notification.FISNotificationType.UserStatusChanged,
                        Params = userLoginStatusArgs
                    });
                    return new FISResultInfoDTO()
                    {
                        IsSuccess = true
                    };
                }
                catch (Exception ex)
                {
                    Logger.WriteLineError($"ConsultationServiceForAndroid InformUserStatusFormFlutter Error:{ex}");
                    return new FISResultInfoDTO()
                    {
                        IsSuccess = false,
                        FailMessage = $"InformUserStatusFormFlutter Error:{ex}"
                    };
                }
            }
        }
        #endregion
    }
}
