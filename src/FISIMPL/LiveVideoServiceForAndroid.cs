/*
 * Routes live-video requests from the caller to one of two terminal feature objects, the older
 * ILiveVideo or ILiveVideoV2, chosen on every call by FISIMPL.IsConnectWithOldServer. Update and
 * UpdateV2 swap in the feature taken from a terminal, move the event subscriptions from the old
 * feature to the new one and, in JSON-RPC mode, build a file reader and writer that exchange image
 * bytes through a transfer folder. Camera preview frames go either to that writer or into a reused
 * FISImageFrameData buffer raised through PreviewCameraCaptured, and size changes either become
 * notifications or resize that buffer. Ultrasound image bytes from the reader are queued until
 * CapturedUSImageData takes one and raises it through ImageDataCapturer. Dispose passes null to
 * both updates, which releases both features.
 */
using FISLib;
using FISLib.LiveVideo;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using Alsaren.vCloud.Common.FIS;
using Alsaren.vCloud.Common.FIS.LiveVideos;
using Alsaren.vCloud.FIS.CrossPlatform.Common.LiveVideo;
using Alsaren.IUS.Common.Log;
using FISLib.Notification;

namespace FISIMPL
{
    /// <summary>
    /// Exceptions are caught and logged in each public method, so callers get an empty or default
    /// result instead of a throw.
    /// </summary>
    internal class LiveVideoServiceForAndroid : ILiveVideoService
    {
        public void ChangeCameraSetting(CameraSetting cameraSetting)
        {
            try
            {
                // A null setting is logged and ignored, so neither feature is touched.
                if (cameraSetting == null)
                {
                    Logger.WriteLineError("ChangeCameraSetting error: cameraSetting is null");
                    return;
                }

                // Only one of the two features is used per call; the other may be null without
                // affecting the result.
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_liveVideo == null)
                    {
                        Logger.WriteLineError("ChangeCameraSetting error: live video feature is null");
                        return;
                    }

                    // The first argument is true only when both CameraLiveEnabled and
                    // LiveVideoEnabled are true, for example camera live on with live video off
                    // passes false; a missing camera or mic source passes a null id.
                    _liveVideo.ChangeCameraSettings(cameraSetting.CameraLiveEnabled && cameraSetting.LiveVideoEnabled, cameraSetting.CameraSource?.Id, cameraSetting.MicSource?.Id, cameraSetting.CameraPreviewEnabled, cameraSetting.LiveVideoEnabled, cameraSetting.IsMute);
                }
                else
                {
                    if (_liveVideoV2 == null)
                    {
                        Logger.WriteLineError("ChangeCameraSetting error: live videoV2 feature is null");
                        return;
                    }

                    // Same argument mapping as the older feature, so both paths receive identical
                    // settings.
                    _liveVideoV2.ChangeCameraSettings(cameraSetting.CameraLiveEnabled && cameraSetting.LiveVideoEnabled, cameraSetting.CameraSource?.Id, cameraSetting.MicSource?.Id, cameraSetting.CameraPreviewEnabled, cameraSetting.LiveVideoEnabled, cameraSetting.IsMute);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"LiveVideoServiceForAndroid ChangeCameraSetting Error:{ex}");
            }
        }

        /// <summary>
        /// When the selected feature is missing or throws, a new empty list is returned instead of
        /// null.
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

                if (_liveVideoV2 == null)
                {
                    Logger.WriteLineError("GetBrandList error: live videoV2 feature is null");
                    return new List<string>();
                }

                return _liveVideoV2.GetBrandList();
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"LiveVideoServiceForWindows GetBrandList Error:{ex}");
                return new List<string>();
            }
        }

        /// <summary>
        /// The brand is passed through unchanged; failures give an empty list as in GetBrandList.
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

                if (_liveVideoV2 == null)
                {
                    Logger.WriteLineError("GetModelList error: live videoV2 feature is null");
                    return new List<string>();
                }

                return _liveVideoV2.GetModelList(brand);
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"LiveVideoServiceForWindows GetModelList Error:{ex}");
                return new List<string>();
            }
        }

        /// <summary>
        /// The feature's result is converted by FISConverter before returning; a missing feature or
        /// an exception yields null, so callers must check for it.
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

                if (_liveVideoV2 == null)
                {
                    Logger.WriteLineError("GetRecommandResolution error: live videoV2 feature is null");
                    return null;
                }

                return FISConverter.ConvertDeviceRecommandResolutionToFISDeviceRecommandResolution(_liveVideoV2.GetRecommandResolution(brand, model));
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"LiveVideoServiceForWindows GetRecommandResolution Error:{ex}");
                return null;
            }
        }

        /// <summary>
        /// Returns false both when the feature is missing and when the call throws, so false alone
        /// does not tell the cases apart.
        /// </summary>
        public bool StartSpeedTest()
        {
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

                if (_liveVideoV2 == null)
                {
                    Logger.WriteLineError("ChangeCameraSetting error: live video V2 feature is null");
                    return false;
                }

                return _liveVideoV2.StartSpeedTest();
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"LiveVideoServiceForAndroid StartSpeedTest Error:{ex}");
                return false;
            }
        }

        /// <summary>
        /// Takes the oldest queued ultrasound frame and raises it with the caller's width and
        /// height; each call consumes at most one queued entry.
        /// </summary>
        public void CapturedUSImageData(int length, int width, int height)
        {
            try
            {
                byte[] data = null;

                // Dequeue is tried before each sleep: i runs 0 to 50, giving at most 51 attempts
                // and 50 sleeps of 10 ms, roughly half a second before giving up.
                for (int i = 0; (!_byteImageCache.TryDequeue(out data)) && (i < 50); i++)
                {
                    Thread.Sleep(10);
                }

                // TryDequeue leaves data null when every attempt fails, which is how a timeout is
                // detected here.
                if (data == null)
                {
                    Logger.WriteLineError($"LiveVideoServiceForWindows-CapturedUSImageData Get Image Cache Fail");
                    return;
                }

                // Width and height come from the caller and are not checked against the byte
                // count.
                var info = new CaptureDataInfo { Width = width, Height = height, Data = data };

                ImageDataCapturer.RaiseImdageDataCaptured(info);
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"LiveVideoServiceForAndroid CapturedUSImageData Error:{ex}");
            }
        }

        /// <summary>
        /// This and the next five operations only log an error on this platform; no setting changes
        /// and nothing is thrown.
        /// </summary>
        public void ChangeCameraSettingForSonopost(CameraSettingForSonopost cameraSetting)
        {
            Logger.WriteLineError("ChangeCameraSettingForSonopost error: Android doesn't support");
        }

        public void ChangeRealTimeCaptureSetting(bool isStart)
        {
            Logger.WriteLineError("ChangeRealTimeCaptureSetting error: Android doesn't support");
        }

        public void CaptureCurrentImage()
        {
            Logger.WriteLineError("CaptureCurrentImage error: Android doesn't support");
        }

        public void StartRecordVideo()
        {
            Logger.WriteLineError("StartRecordVideo error: Android doesn't support");
        }

        public void StopRecordVideo(bool isTimeOut)
        {
            Logger.WriteLineError("StopRecordVideo error: Android doesn't support");
        }

        public void ReUploadRestVid()
        {
            Logger.WriteLineError("ReUploadRestVid error: Android doesn't support");
        }

        /// <summary>
        /// Passing null makes both updates see a feature that differs from the current one, so each
        /// current feature is unsubscribed and disposed.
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
                Logger.WriteLineError($"LiveVideoServiceForAndroid Dispose Error:{ex}");
            }
        }

        /// <summary>
        /// The same FISImageFrameData instance is raised for every frame, so a handler that keeps
        /// it sees its bytes overwritten by the next frame.
        /// </summary>
        public event EventHandler<FISImageFrameData> PreviewCameraCaptured;
        public event EventHandler<string> CaptureImageGenerated;
        public event EventHandler<string> RecordVideoGenerated;

        /// <summary>
        /// Replaces the older feature with the one the terminal offers; a null terminal clears it.
        /// </summary>
        internal void Update(IvCloudTerminal vcloudTerminal)
        {
            try
            {
                ILiveVideo newLiveVideoFeature = vcloudTerminal?.GetFeature<ILiveVideo>(TerminalFeatureType.LiveVideo);
                // Reference comparison: if the terminal returns the feature already held, nothing
                // is done, so repeated calls do not add duplicate subscriptions.
                if (newLiveVideoFeature != _liveVideo)
                {
                    if (_liveVideo != null)
                    {
                        // Handlers are removed before Dispose so the old feature no longer calls
                        // into this service.
                        _liveVideo.PreviewCameraCaptured -= OnPreviewCameraCaptured;
                        _liveVideo.CameraPreviewImageSizeChanged -= OnCameraPreviewImageSizeChanged;
                        _liveVideo.LiveNotification -= OnLiveNotification;
                        _liveVideo.Dispose();
                        _liveVideo = null;

                        // The reader and writer are expected to exist here because they are
                        // created whenever a feature is assigned while JSON-RPC mode is on.
                        if (FISIMPL.IsRunningJsonRpcMode)
                        {
                            // Stopping DataReceived first keeps the disposing reader from adding
                            // more bytes to the queue.
                            _fileReaderForLiveVideoUltrasoundImage.DataReceived -= OnDataReceived;
                            _fileReaderForLiveVideoUltrasoundImage.Dispose();
                            _fileReaderForLiveVideoUltrasoundImage.LogMsgThrow -= OnLogMsgThrow;
                            _fileReaderForLiveVideoUltrasoundImage = null;

                            _fileWriterForLiveVideoCameraPreviewImage.Dispose();
                            _fileWriterForLiveVideoCameraPreviewImage.LogMsgThrow -= OnLogMsgThrow;
                            _fileWriterForLiveVideoCameraPreviewImage = null;
                        }
                    }

                    _liveVideo = newLiveVideoFeature;
                    if (_liveVideo != null)
                    {
                        _liveVideo.PreviewCameraCaptured += OnPreviewCameraCaptured;
                        _liveVideo.CameraPreviewImageSizeChanged += OnCameraPreviewImageSizeChanged;
                        _liveVideo.LiveNotification += OnLiveNotification;

                        // In JSON-RPC mode, preview frames leave through the writer and ultrasound
                        // frames arrive through the reader into _byteImageCache.
                        if (FISIMPL.IsRunningJsonRpcMode)
                        {
                            // FISFolder is null when UltrasoundMachineInfo is null, and that null
                            // is passed to the reader as is.
                            _fileReaderForLiveVideoUltrasoundImage =new FileTransferReader("UltrasoundImageImageTransferFolderForLiveVideo","LiveVideoDataTransferFolder", FISIMPL.UltrasoundMachineInfo?.FISFolder);
                            _fileReaderForLiveVideoUltrasoundImage.LogMsgThrow += OnLogMsgThrow;
                            _fileReaderForLiveVideoUltrasoundImage.DataReceived += OnDataReceived;
                            // Continuous reading starts right away, so OnDataReceived may be
                            // called as soon as this line runs.
                            _fileReaderForLiveVideoUltrasoundImage.StartContinuousRead();

                            _fileWriterForLiveVideoCameraPreviewImage = new FileTransferWriter("CameraPreviewImageImageTransferFolderForLiveVideo","LiveVideoDataTransferFolder", FISIMPL.UltrasoundMachineInfo?.FISFolder);
                            _fileWriterForLiveVideoCameraPreviewImage.LogMsgThrow += OnLogMsgThrow;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"LiveVideoServiceForAndroid Update Error:{ex}");
            }
        }

        /// <summary>
        /// Mirrors Update for the V2 feature and writes the same reader and writer fields, so in
        /// JSON-RPC mode whichever update last assigns a feature owns them.
        /// </summary>
        internal void UpdateV2(IvCloudTerminalV2 vcloudTerminalV2)
        {
            try
            {
                ILiveVideoV2 newLiveVideoV2Feature = vcloudTerminalV2?.GetFeature<ILiveVideoV2>(TerminalFeatureType.LiveVideo);
                // Same reference check as Update: an unchanged feature leaves subscriptions and
                // file transfer as they are.
                if (newLiveVideoV2Feature != _liveVideoV2)
                {
                    if (_liveVideoV2 != null)
                    {
                        _liveVideoV2.PreviewCameraCaptured -= OnPreviewCameraCaptured;
                        _liveVideoV2.CameraPreviewImageSizeChanged -= OnCameraPreviewImageSizeChanged;
                        _liveVideoV2.LiveNotification -= OnLiveNotification;
                        _liveVideoV2.Dispose();
                        _liveVideoV2 = null;

                        if (FISIMPL.IsRunningJsonRpcMode)
                        {
                            _fileReaderForLiveVideoUltrasoundImage.DataReceived -= OnDataReceived;
                            _fileReaderForLiveVideoUltrasoundImage.Dispose();
                            _fileReaderForLiveVideoUltrasoundImage.LogMsgThrow -= OnLogMsgThrow;
                            _fileReaderForLiveVideoUltrasoundImage = null;

                            _fileWriterForLiveVideoCameraPreviewImage.Dispose();
                            _fileWriterForLiveVideoCameraPreviewImage.LogMsgThrow -= OnLogMsgThrow;
                            _fileWriterForLiveVideoCameraPreviewImage = null;
                        }
                    }

                    _liveVideoV2 = newLiveVideoV2Feature;
                    if (_liveVideoV2 != null)
                    {
                        _liveVideoV2.PreviewCameraCaptured += OnPreviewCameraCaptured;
                        _liveVideoV2.CameraPreviewImageSizeChanged += OnCameraPreviewImageSizeChanged;
                        _liveVideoV2.LiveNotification += OnLiveNotification;

                        if (FISIMPL.IsRunningJsonRpcMode)
                        {
                            // Same folder names as in Update, so both feature versions exchange
                            // data through one transfer location.
                            _fileReaderForLiveVideoUltrasoundImage = new FileTransferReader("UltrasoundImageImageTransferFolderForLiveVideo","LiveVideoDataTransferFolder", FISIMPL.UltrasoundMachineInfo?.FISFolder);
                            _fileReaderForLiveVideoUltrasoundImage.LogMsgThrow += OnLogMsgThrow;
                            _fileReaderForLiveVideoUltrasoundImage.DataReceived += OnDataReceived;
                            _fileReaderForLiveVideoUltrasoundImage.StartContinuousRead();

                            _fileWriterForLiveVideoCameraPreviewImage = new FileTransferWriter("CameraPreviewImageImageTransferFolderForLiveVideo",  "LiveVideoDataTransferFolder" , FISIMPL.UltrasoundMachineInfo?.FISFolder);
                            _fileWriterForLiveVideoCameraPreviewImage.LogMsgThrow += OnLogMsgThrow;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"LiveVideoServiceForAndroid Update Error:{ex}");
            }
        }

        /// <summary>
        /// In JSON-RPC mode the new size is sent as a notification; otherwise the local frame
        /// buffer is created on first use or resized.
        /// </summary>
        private void OnCameraPreviewImageSizeChanged(object sender, ImageSize e)
        {
            try
            {
                if (FISIMPL.IsRunningJsonRpcMode)
                {
                    var fisImageSize = new FISImageSize(e.Width, e.Height);
                    NotificationSender.SendNotification(new FISNotificationArgs { NotificationType = FISNotificationType.CameraPreviewImageSizeChange, Params = fisImageSize });
                }
                else
                {
                    if (_imageFrameData == null)
                    {
                        _imageFrameData = new FISImageFrameData(e.Width, e.Height, false);
                    }
                    else if (_imageFrameData.Width != e.Width || _imageFrameData.Height != e.Height)
                    {
                        _imageFrameData.Resize(e.Width, e.Height);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"LiveVideoServiceForAndroid OnCameraPreviewImageSizeChanged Error:{ex}");
            }
        }

        /// <summary>
        /// Null frames are ignored before either path runs.
        /// </summary>
        private void OnPreviewCameraCaptured(object sender, byte[] e)
        {
            try
            {
                if (e == null)
                {
                    return;
                }

                if (FISIMPL.IsRunningJsonRpcMode)
                {
                    // In JSON-RPC mode the raw bytes go to the writer unchanged, with no size
                    // check.
                    _fileWriterForLiveVideoCameraPreviewImage.WriteToFileContinuous(e);
                }
                else
                {
                    // Frames are dropped until a size event has created the buffer and whenever
                    // their length differs from the buffer's Size, such as a frame still at the
                    // old size after a resize.
                    if (_imageFrameData == null || _imageFrameData.Size != e.Length)
                    {
                        return;
                    }

                    // Bytes are copied into the buffer's unmanaged Data pointer, so the buffer is
                    // reused instead of being allocated per frame.
                    Marshal.Copy(e, 0, _imageFrameData.Data, e.Length);
                    PreviewCameraCaptured?.Invoke(this, _imageFrameData);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"LiveVideoServiceForAndroid OnPreviewCameraCaptured Error:{ex}");
            }
        }

        /// <summary>
        /// The args are always built, but a notification is sent only in JSON-RPC mode; otherwise
        /// the live state change is not passed on.
        /// </summary>
        private void OnLiveNotification(object sender, LiveNotificationArgs e)
        {
            try
            {
                var fisLiveNotificationArgs = new FISLiveNotificationArgs(e.IsLive, e.LiveWidth, e.LiveHeight);
                if (FISIMPL.IsRunningJsonRpcMode)
                {
                    NotificationSender.SendNotification(new FISNotificationArgs { Params = fisLiveNotificationArgs, NotificationType = FISNotificationType.LiveVideoStateChange });
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"LiveVideoServiceForAndroid OnLiveNotification Error:{ex}");
            }
        }

        /// <summary>
        /// Forwards reader and writer log messages at their own level; null args are ignored.
        /// </summary>
        private void OnLogMsgThrow(object sender, FISLogEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            switch (e.LogType)
            {
                case FISDeviceLogCategory.Error: Logger.WriteLineError(e.Msg); return;
                case FISDeviceLogCategory.Warning: Logger.WriteLineWarn(e.Msg); return;
                case FISDeviceLogCategory.Verbose: Logger.WriteLineVerbose(e.Msg); return;
                // Any category other than Error, Warning or Verbose is logged as info.
                default: Logger.WriteLineInfo(e.Msg); return;
            }
        }

        /// <summary>
        /// Runs for each chunk the reader delivers; entries stay queued until CapturedUSImageData
        /// dequeues them.
        /// </summary>
        private void OnDataReceived(object sender, byte[] e)
        {
            _byteImageCache.Enqueue(e);
        }

        /// <summary>
        /// Set or cleared only through Update; used when IsConnectWithOldServer is true.
        /// </summary>
        private ILiveVideo _liveVideo;
        /// <summary>
        /// Set or cleared only through UpdateV2; used when IsConnectWithOldServer is false.
        /// </summary>
        private ILiveVideoV2 _liveVideoV2;
        /// <summary>
        /// Exists only in JSON-RPC mode while a feature is assigned; fills _byteImageCache.
        /// </summary>
        private FileTransferReader _fileReaderForLiveVideoUltrasoundImage;
        /// <summary>
        /// Exists only in JSON-RPC mode while a feature is assigned; receives camera preview bytes.
        /// </summary>
        private FileTransferWriter _fileWriterForLiveVideoCameraPreviewImage;
        /// <summary>
        /// Used only outside JSON-RPC mode; null until the first preview size event.
        /// </summary>
        private FISImageFrameData _imageFrameData;
        /// <summary>
        /// A concurrent queue so the reader can enqueue while CapturedUSImageData dequeues.
        /// </summary>
        private readonly ConcurrentQueue<byte[]> _byteImageCache = new ConcurrentQueue<byte[]>();
    }
}
