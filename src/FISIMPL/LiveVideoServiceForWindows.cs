/*
 * Wraps a terminal's live video feature behind ILiveVideoService. The feature comes in two forms,
 * and the legacy form is used whenever FISIMPL.IsConnectWithOldServer is true, the V2 form
 * otherwise. Update and UpdateV2 attach or swap the feature objects and wire their events to
 * private handlers. In JSON-RPC mode they also open a named pipe client for outgoing camera
 * preview frames and a pipe server whose incoming ultrasound frames are queued for
 * CapturedUSImageData. Outside JSON-RPC mode, preview frames are copied into one reusable
 * FISImageFrameData buffer sized by the size-changed event and raised through
 * PreviewCameraCaptured. Public and internal methods catch and log exceptions, returning false, an
 * empty list or null instead of throwing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using FISLib;
using FISLib.LiveVideo;
using FISLib.Notification;
using Alsaren.vCloud.Common.FIS;
using Alsaren.vCloud.Common.FIS.LiveVideos;
using Alsaren.vCloud.FIS.CrossPlatform.Common.LiveVideo;
using Alsaren.IUS.Common.Log;
using Alsaren.FIS.TRTCClient.Common.Enum;

namespace FISIMPL
{
    /// <summary>
    /// This is the vidéo service implement part only for the windows which do not support the json rpc
    /// </summary>
    class LiveVideoServiceForWindows : ILiveVideoService
    {
        /// <summary>
        /// Legacy feature attached by Update; null until a terminal supplies one, and used only
        /// while the old-server flag is set.
        /// </summary>
        private ILiveVideo _liveVideo;
        /// <summary>
        /// V2 feature attached by UpdateV2; besides the events shared with the legacy form, it is
        /// the only source wired to the capture-image and record-video events.
        /// </summary>
        private ILiveVideoV2 _liveVideoV2;
        /// <summary>
        /// The pipe objects exist only in JSON-RPC mode and are shared by both update paths: each
        /// path creates them when attaching its feature and disposes them when detaching it.
        /// </summary>
        private PipeClient _pipeClient;
        private PipeServer _pipeServer;
        /// <summary>
        /// Frame buffer for non-JSON-RPC mode, created on the first size-changed event and resized
        /// later; preview frames arriving before it exists are dropped.
        /// </summary>
        private FISImageFrameData _imageFrameData;
        /// <summary>
        /// Ultrasound frames received from the pipe server wait here until CapturedUSImageData
        /// takes them; a concurrent queue lets the receive callback and the caller run on different
        /// threads.
        /// </summary>
        private readonly ConcurrentQueue<byte[]> _byteImageCache = new ConcurrentQueue<byte[]>();

        #region public method/event

        /// <summary>
        /// Raised only outside JSON-RPC mode, each time with the same FISImageFrameData instance,
        /// whose contents are overwritten by the next frame.
        /// </summary>
        public event EventHandler<FISImageFrameData> PreviewCameraCaptured;
        /// <summary>
        /// These two events are fed only by the V2 feature, so they stay silent while only the
        /// legacy feature is attached.
        /// </summary>
        public event EventHandler<string> CaptureImageGenerated;
        public event EventHandler<string> RecordVideoGenerated;

        /// <summary>
        /// Makes the legacy feature match the terminal. A null terminal, or one without the
        /// feature, detaches the current feature and leaves none attached.
        /// </summary>
        internal void Update(IvCloudTerminal vcloudTerminal)
        {
            try
            {
                // The ?. operator yields null for a null terminal, which is how Dispose detaches
                // through this method.
                var newLiveVideo = vcloudTerminal?.GetFeature<ILiveVideo>(TerminalFeatureType.LiveVideo);

                // Interface operands make this a reference comparison, so calling again with the
                // same feature object does nothing and the pipes are not recreated.
                if (newLiveVideo != _liveVideo)
                {
                    if (_liveVideo != null)
                    {
                        // Handlers are removed before Dispose so the released feature can no
                        // longer call into this service.
                        _liveVideo.PreviewCameraCaptured -= OnPreviewCameraCaptured;
                        _liveVideo.CameraPreviewImageSizeChanged -= OnCameraPreviewImageSizeChanged;
                        _liveVideo.LiveNotification -= OnLiveNotification;
                        _liveVideo.Dispose();
                        _liveVideo = null;

                        // Pipes are torn down under the same JSON-RPC condition under which they
                        // are created below.
                        if (FISIMPL.IsRunningJsonRpcMode)
                        {
                            // The client is disposed before its log handler is removed, so
                            // messages logged during disposal still reach the logger. The server's
                            // data handler is removed first so no frame is queued from a pipe
                            // being torn down.
                            _pipeClient.Dispose();
                            _pipeClient.LogMsgThrow -= OnLogMsgThrow;
                            _pipeClient = null;
                            _pipeServer.DataReceived -= OnDataReceived;
                            _pipeServer.Dispose();
                            _pipeServer.LogMsgThrow -= OnLogMsgThrow;
                            _pipeServer = null;
                        }
                    }

                    // Assigned even when the new value is null, leaving the service without a
                    // legacy feature.
                    _liveVideo = newLiveVideo;

                    if (_liveVideo != null)
                    {
                        _liveVideo.PreviewCameraCaptured += OnPreviewCameraCaptured;
                        _liveVideo.CameraPreviewImageSizeChanged += OnCameraPreviewImageSizeChanged;
                        _liveVideo.LiveNotification += OnLiveNotification;

                        if (FISIMPL.IsRunningJsonRpcMode)
                        {
                            // Outgoing preview frames go over this client pipe; the second
                            // argument is true only on the Mac platform.
                            _pipeClient = new PipeClient("PipeForLiveVideoCameraPreviewImage", FISIMPL.Platform == FISPlatform.Mac);
                            _pipeClient.LogMsgThrow += OnLogMsgThrow;
                            _pipeClient.Start();
                            // StartAndReceive begins listening; each received byte array is
                            // delivered to OnDataReceived and queued.
                            _pipeServer = new PipeServer("PipeForLiveVideoUltrasoundImage");
                            _pipeServer.LogMsgThrow += OnLogMsgThrow;
                            _pipeServer.DataReceived += OnDataReceived;
                            _pipeServer.StartAndReceive();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"LiveVideoServiceForWindows Update Error:{ex}");
            }
        }

        /// <summary>
        /// Same attach, swap and detach sequence as Update, applied to the V2 feature and adding
        /// the capture-image and record-video events. Because the pipe fields are shared, attaching
        /// or detaching a V2 feature in JSON-RPC mode creates or disposes the same pipes that
        /// Update manages.
        /// </summary>
        internal void UpdateV2(IvCloudTerminalV2 vcloudTerminalV2)
        {
            try
            {
                var newLiveVideoV2 = vcloudTerminalV2?.GetFeature<ILiveVideoV2>(TerminalFeatureType.LiveVideo);

                if (newLiveVideoV2 != _liveVideoV2)
                {
                    if (_liveVideoV2 != null)
                    {
                        _liveVideoV2.PreviewCameraCaptured -= OnPreviewCameraCaptured;
                        _liveVideoV2.CameraPreviewImageSizeChanged -= OnCameraPreviewImageSizeChanged;
                        _liveVideoV2.LiveNotification -= OnLiveNotification;
                        _liveVideoV2.CaptureImageGenerated -= OnCaptureImageGenerated;
                        _liveVideoV2.RecordVideoGenerated -= OnRecordVideoGenerated;
                        _liveVideoV2.Dispose();
                        _liveVideoV2 = null;

                        if (FISIMPL.IsRunningJsonRpcMode)
                        {
                            _pipeClient.Dispose();
                            _pipeClient.LogMsgThrow -= OnLogMsgThrow;
                            _pipeClient = null;
                            _pipeServer.DataReceived -= OnDataReceived;
                            _pipeServer.Dispose();
                            _pipeServer.LogMsgThrow -= OnLogMsgThrow;
                            _pipeServer = null;
                        }
                    }

                    _liveVideoV2 = newLiveVideoV2;

                    if (_liveVideoV2 != null)
                    {
                        _liveVideoV2.PreviewCameraCaptured += OnPreviewCameraCaptured;
                        _liveVideoV2.CameraPreviewImageSizeChanged += OnCameraPreviewImageSizeChanged;
                        _liveVideoV2.LiveNotification += OnLiveNotification;
                        _liveVideoV2.CaptureImageGenerated += OnCaptureImageGenerated;
                        _liveVideoV2.RecordVideoGenerated += OnRecordVideoGenerated;

                        if (FISIMPL.IsRunningJsonRpcMode)
                        {
                            _pipeClient = new PipeClient("PipeForLiveVideoCameraPreviewImage", FISIMPL.Platform == FISPlatform.Mac);
                            _pipeClient.LogMsgThrow += OnLogMsgThrow;
                            _pipeClient.Start();
                            _pipeServer = new PipeServer("PipeForLiveVideoUltrasoundImage");
                            _pipeServer.LogMsgThrow += OnLogMsgThrow;
                            _pipeServer.DataReceived += OnDataReceived;
                            _pipeServer.StartAndReceive();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"LiveVideoServiceForWindows UpdateV2 Error:{ex}");
            }
        }

        /// <summary>
        /// Re-raises with this service as the sender, so subscribers see the service rather than
        /// the feature object.
        /// </summary>
        private void OnCaptureImageGenerated(object sender, string e)
        {
            CaptureImageGenerated?.Invoke(this, e);
        }

        private void OnRecordVideoGenerated(object sender, string e)
        {
            RecordVideoGenerated?.Invoke(this, e);
        }

        /// <summary>
        /// Runs for each message from the ultrasound pipe server; frames stay in arrival order for
        /// CapturedUSImageData.
        /// </summary>
        private void OnDataReceived(object sender, byte[] e)
        {
            _byteImageCache.Enqueue(e);
        }

        /// <summary>
        /// Sends the settings to whichever feature matches the server flag; a null setting or a
        /// missing feature is logged and ignored.
        /// </summary>
        public void ChangeCameraSetting(CameraSetting cameraSetting)
        {
            try
            {
                if (cameraSetting == null)
                {
                    Logger.WriteLineError("ChangeCameraSetting error: cameraSetting is null");
                    return;
                }

                // The server flag, not which feature happens to be attached, decides the path:
                // with the flag set, an attached V2 feature is ignored.
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_liveVideo == null)
                    {
                        Logger.WriteLineError("ChangeCameraSetting error: live video feature is null");
                        return;
                    }

                    // Example: CameraLiveEnabled true with LiveVideoEnabled false passes false as
                    // the first argument, so camera live is on only when both flags are set. A
                    // null CameraSource or MicSource passes a null id instead of throwing.
                    _liveVideo.ChangeCameraSettings(
                        cameraSetting.CameraLiveEnabled && cameraSetting.LiveVideoEnabled,
                        cameraSetting.CameraSource?.Id,
                        cameraSetting.MicSource?.Id,
                        cameraSetting.CameraPreviewEnabled,
                        cameraSetting.LiveVideoEnabled,
                        cameraSetting.IsMute);
                }
                else
                {
                    if (_liveVideoV2 == null)
                    {
                        Logger.WriteLineError("ChangeCameraSetting error: live video v2 feature is null");
                        return;
                    }

                    _liveVideoV2.ChangeCameraSettings(
                        cameraSetting.CameraLiveEnabled && cameraSetting.LiveVideoEnabled,
                        cameraSetting.CameraSource?.Id,
                        cameraSetting.MicSource?.Id,
                        cameraSetting.CameraPreviewEnabled,
                        cameraSetting.LiveVideoEnabled,
                        cameraSetting.IsMute);
                }

            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"LiveVideoServiceForWindows ChangeCameraSetting Error:{ex}");
            }
        }

        /// <summary>
        /// Converts the Sonopost settings into the library's types before choosing a feature, so
        /// the conversions run even when the chosen feature turns out to be missing.
        /// </summary>
        public void ChangeCameraSettingForSonopost(CameraSettingForSonopost cameraSetting)
        {
            try
            {
                if (cameraSetting == null)
                {
                    Logger.WriteLineError("ChangeCameraSetting error: cameraSetting is null");
                    return;
                }

                var liveChannelCategory = cameraSetting.CurrentLiveChannelCategory;

                // A null device list becomes an empty list, so the feature always receives a list
                // object.
                List<CPVideoDeviceInfo> listSonopostDevice = new List<CPVideoDeviceInfo>();
                if (cameraSetting.VideoDeviceInfoList != null)
                {
                    foreach (var device in cameraSetting.VideoDeviceInfoList)
                    {
                        CPVideoDeviceInfo cpDeviceInfo = FISConverter.ConvertFISVideoDeviceInfoToCPVideoDeviceInfo(device);
                        listSonopostDevice.Add(cpDeviceInfo);
                    }
                }
                // With no mic device the id stays null and micIsDisable stays true. Otherwise the
                // flag is the inverse of IsEnable, so IsEnable true gives micIsDisable false.
                string micSourceId = null;
                bool micIsDisable = true;
                if (cameraSetting.MicDeviceInfo != null)
                {
                    micSourceId = cameraSetting.MicDeviceInfo.Id;
                    micIsDisable = !cameraSetting.MicDeviceInfo.IsEnable;
                }


                RainbowImageDetectConfig rainbowImaageDetectConfig = FISConverter.ConvertFISRainbowImageDetectConfigToRainbowImageDetectConfig(cameraSetting.RainbowImageDetectConfig);

                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_liveVideo == null)
                    {
                        Logger.WriteLineError("ChangeCameraSetting error: live video feature is null");
                        return;
                    }

                    // The legacy call takes the rainbow config before the mic arguments, while the
                    // V2 call below takes it last; keep each order when editing either call.
                    _liveVideo.ChangeCameraSettingsForSonopost(
                    cameraSetting.CameraPreviewEnabled,
                    liveChannelCategory,
                    listSonopostDevice,
                    rainbowImaageDetectConfig,
                        micSourceId,
                    micIsDisable);
                    
                }
                else {

                    if (_liveVideoV2 == null)
                    {
                        Logger.WriteLineError("ChangeCameraSetting error: live videoV2 feature is null");
                        return;
                    }

                    _liveVideoV2.ChangeCameraSettingsForSonopost(
                        cameraSetting.CameraPreviewEnabled,
                        liveChannelCategory,
                        listSonopostDevice,
                        micSourceId,
                        micIsDisable,
                        rainbowImaageDetectConfig);
                }

                
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"LiveVideoServiceForWindows ChangeCameraSettingForSonopost Error:{ex}");
            }
        }

        /// <summary>
        /// Returns the feature's result. It returns false when the feature is missing or throws, so
        /// the caller cannot tell those cases from a test that did not start.
        /// </summary>
        public bool StartSpeedTest() {

            try
            {

                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_liveVideo == null)
                    {
                        Logger.WriteLineError("ChangeCameraSetting error: live video feature is null");
                        return false;
                    }

                    return _liveVideo.StartSpeedTest();
                }
                else {

                    if (_liveVideoV2 == null)
                    {
                        Logger.WriteLineError("ChangeCameraSetting error: live video v2 feature is null");
                        return false;
                    }

                    return _liveVideoV2.StartSpeedTest();
                }
      
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"LiveVideoServiceForWindows StartSpeedTest Error:{ex}");
                return false;
            }
        }

        /// <summary>
        /// Takes the oldest queued ultrasound frame and raises it with the given width and height.
        /// If the queue stays empty, it tries 51 times with 50 sleeps of 10 ms between them, about
        /// half a second, then logs and returns without raising anything.
        /// </summary>
        public void CapturedUSImageData(int length, int width, int height)
        {
            try
            {
                byte[] bImage = null;

                var tryNum = 0;
                // TryDequeue runs before the counter test, so a frame that arrives during the last
                // sleep is still taken. A failed TryDequeue leaves bImage null, which the check
                // below relies on.
                while (!_byteImageCache.TryDequeue(out bImage) && tryNum < 50)
                {
                    System.Threading.Thread.Sleep(10);
                    tryNum++;
                }

                if (bImage == null)
                {
                    Logger.WriteLineError("LiveVideoServiceForWindows-CapturedUSImageData Get Image Cache Fail");
                    return;
                }

                // Each call consumes exactly one frame, so frames not yet requested stay queued
                // for later calls.
                ImageDataCapturer.RaiseImdageDataCaptured(new CaptureDataInfo
                {
                    Width = width,
                    Height = height,
                    Data = bImage
                });
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"LiveVideoServiceForWindows CapturedUSImageData Error:{ex}");
            }
        }

        /// <summary>
        /// Failures return a new empty list rather than null, so callers can iterate the result
        /// directly.
        /// </summary>
        public List<string> GetBrandList()
        {
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_liveVideo == null)
                    {
                        Logger.WriteLineError("GetBrandList error: live video feature is null");
                        return new List<string>();
                    }

                    return _liveVideo.GetBrandList();
                }
                else {

                    if (_liveVideoV2 == null)
                    {
                        Logger.WriteLineError("GetBrandList error: live videoV2 feature is null");
                        return new List<string>();
                    }

                    return _liveVideoV2.GetBrandList();
                }

        
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"LiveVideoServiceForWindows GetBrandList Error:{ex}");
                return new List<string>();
            }
        }

        /// <summary>
        /// Same fallback as GetBrandList; brand is handed to the feature unchanged, including null.
        /// </summary>
        public List<string> GetModelList(string brand)
        {
            try
            {

                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_liveVideo == null)
                    {
                        Logger.WriteLineError("GetModelList error: live video feature is null");
                        return new List<string>();
                    }

                    return _liveVideo.GetModelList(brand);
                }
                else {

                    if (_liveVideoV2 == null)
                    {
                        Logger.WriteLineError("GetModelList error: live videoV2 feature is null");
                        return new List<string>();
                    }
                    return _liveVideoV2.GetModelList(brand);
                }
          
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"LiveVideoServiceForWindows GetModelList Error:{ex}");
                return new List<string>();
            }
        }

        /// <summary>
        /// Unlike the list methods, returns null on a missing feature or an error. The feature's
        /// result is converted to the FIS type before it is returned.
        /// </summary>
        public FISDeviceRecommandResolution GetRecommandResolution(string brand, string model)
        {
            try
            {

                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_liveVideo == null)
                    {
                        Logger.WriteLineError("GetRecommandResolution error: live video feature is null");
                        return null;
                    }

                    return FISConverter.ConvertDeviceRecommandResolutionToFISDeviceRecommandResolution(_liveVideo.GetRecommandResolution(brand, model));
                }
                else {


                    if (_liveVideoV2 == null)
                    {
                        Logger.WriteLineError("GetRecommandResolution error: live videoV2 feature is null");
                        return null;
                    }

                    return FISConverter.ConvertDeviceRecommandResolutionToFISDeviceRecommandResolution(_liveVideoV2.GetRecommandResolution(brand, model));
                }
    
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"LiveVideoServiceForWindows GetRecommandResolution Error:{ex}");
                return null;
            }
        }

        /// <summary>
        /// Passing null to both update methods unsubscribes and disposes whichever features are
        /// attached, along with the pipes; if neither is attached, both calls do nothing.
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
                Logger.WriteLineError($"LiveVideoServiceForWindows Dispose Error:{ex}");
            }
        }
        #endregion

        #region private method

        /// <summary>
        /// Runs for each preview frame from either feature. In JSON-RPC mode the bytes are
        /// forwarded over the client pipe, and skipped if no pipe exists; otherwise they are copied
        /// into the shared frame buffer.
        /// </summary>
        private void OnPreviewCameraCaptured(object sender, byte[] e)
        {
            try
            {
                if (FISIMPL.IsRunningJsonRpcMode)
                {
                    _pipeClient?.SendBytes(e);
                }
                else
                {
                    // A frame whose length differs from the buffer's Size is dropped. This covers
                    // frames arriving before the first size-changed event and any frame still at
                    // an old size after a resize.
                    if (_imageFrameData == null || _imageFrameData.Size != e.Length)
                    {
                        return;
                    }
                    // Marshal.Copy writes through the buffer's Data pointer, so the length check
                    // above is what keeps the copy inside the buffer.
                    Marshal.Copy(e, 0, _imageFrameData.Data, e.Length);
                    PreviewCameraCaptured?.Invoke(this, _imageFrameData);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"LiveVideoServiceForWindows OnPreviewCameraCaptured Error:{ex}");
            }
        }

        /// <summary>
        /// In JSON-RPC mode the new size is only forwarded as a notification. Otherwise the local
        /// buffer is created or resized so that later frames pass the length check in
        /// OnPreviewCameraCaptured.
        /// </summary>
        private void OnCameraPreviewImageSizeChanged(object sender, ImageSize e)
        {
            try
            {
                if (FISIMPL.IsRunningJsonRpcMode)
                {
                    var fisImageSize = new FISImageSize(e.Width, e.Height);
                    NotificationSender.SendNotification(new FISNotificationArgs
                    {
                        NotificationType = FISNotificationType.CameraPreviewImageSizeChanged,
                        Params = fisImageSize
                    });
                }
                else
                {
                    if (_imageFrameData == null)
                    {
                        _imageFrameData = new FISImageFrameData(e.Width, e.Height, false);
                    }
                    else if (_imageFrameData.Width != e.Width || _imageFrameData.Height != e.Height)
                    {
                        // Resize runs only when width or height actually changed, so repeated
                        // events with the same size keep the buffer as it is.
                        _imageFrameData.Resize(e.Width, e.Height);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"LiveVideoServiceForWindows OnCameraPreviewImageSizeChanged Error:{ex}");
            }


        }

        /// <summary>
        /// The notification is sent only in JSON-RPC mode; in the other mode the arguments are
        /// built but nothing is sent.
        /// </summary>
        private void OnLiveNotification(object sender, LiveNotificationArgs e)
        {
            try
            {
                var fisLiveNotificationArgs = new FISLiveNotificationArgs(e.IsLive, e.LiveWidth, e.LiveHeight);

                if (FISIMPL.IsRunningJsonRpcMode)
                {
                    NotificationSender.SendNotification(new FISNotificationArgs
                    {
                        Params = fisLiveNotificationArgs,
                        NotificationType = FISNotificationType.LiveStatusChanged
                    });
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"LiveVideoServiceForWindows OnLiveNotification Error:{ex}");
            }
        }

        /// <summary>
        /// Routes pipe log messages to the logger, ignoring a null argument. Error, Warning and
        /// Debug map to error, warn and verbose, and any other category is written as info.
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
                default:
                    Logger.WriteLineInfo(e.Msg);
                    break;
            }
        }

        /// <summary>
        /// This and the remaining methods exist only on the V2 feature. They log and return when
        /// connected to an old server or when no V2 feature is attached.
        /// </summary>
        public void ChangeRealTimeCaptureSetting(bool isStart)
        {
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    Logger.WriteLineError("ChangeRealTimeCaptureSetting error: old Server doesn't support");
                    return;
                }
                if (_liveVideoV2 == null)
                {
                    Logger.WriteLineError("ChangeRealTimeCaptureSetting error: live videoV2 feature is null");
                    return;
                }

                _liveVideoV2.ChangeRealTimeCaptureSetting(isStart);

            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"LiveVideoServiceForWindows ChangeRealTimeCaptureSetting Error:{ex}");
            }
        }
        /// <summary>
        /// Like the other V2-only calls, nothing is returned and failures are only logged, so
        /// callers learn of missing support only from the log.
        /// </summary>
        public void CaptureCurrentImage()
        {
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    Logger.WriteLineError("CaptureCurrentImage error: old Server doesn't support");
                    return;
                }
                if (_liveVideoV2 == null)
                {
                    Logger.WriteLineError("CaptureCurrentImage error: live videoV2 feature is null");
                    return;
                }

                _liveVideoV2.CaptureCurrentImage();

            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"LiveVideoServiceForWindows CaptureCurrentImage Error:{ex}");
            }
        }
        /// <summary>
        /// Guarded like the other V2-only calls; this service keeps no recording state of its own.
        /// </summary>
        public void StartRecordVideo()
        {
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    Logger.WriteLineError("StartRecordVideo error: old Server doesn't support");
                    return;
                }
                if (_liveVideoV2 == null)
                {
                    Logger.WriteLineError("StartRecordVideo error: live videoV2 feature is null");
                    return;
                }

                _liveVideoV2.StartRecordVideo();

            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"LiveVideoServiceForWindows StartRecordVideo Error:{ex}");
            }
        }
        /// <summary>
        /// isTimeOut is passed to the feature unchanged. Start and stop calls are not paired or
        /// checked here.
        /// </summary>
        public void StopRecordVideo(bool isTimeOut)
        {
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    Logger.WriteLineError("StopRecordVideo error: old Server doesn't support");
                    return;
                }
                if (_liveVideoV2 == null)
                {
                    Logger.WriteLineError("StopRecordVideo error: live videoV2 feature is null");
                    return;
                }

                _liveVideoV2.StopRecordVideo(isTimeOut);

            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"LiveVideoServiceForWindows StopRecordVideo Error:{ex}");
            }
        }
        /// <summary>
        /// Guarded the same way as the other V2-only calls: old server or missing V2 feature means
        /// a logged return.
        /// </summary>
        public void ReUploadRestVid()
        {
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    Logger.WriteLineError("ReUploadRestVid error: old Server doesn't support");
                    return;
                }
                if (_liveVideoV2 == null)
                {
                    Logger.WriteLineError("ReUploadRestVid error: live videoV2 feature is null");
                    return;
                }

                _liveVideoV2.ReUploadRestVid();

            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"LiveVideoServiceForWindows StopRecordVideo Error:{ex}");
            }
        }
        #endregion
    }
}
