// Stand-in for the vCloud terminal SDK's live video feature (Alsaren.vCloud.Common.FIS.LiveVideos: ILiveVideo for the old server,
// ILiveVideoV2 for the new one). Camera preview gives computed frames at the camera's size (size event first); live on starts a
// stand-in stream kept on the in-process vCloudStandInServer, which takes the ultrasound images handed to ImageDataCapturer and
// reports its status and size through LiveNotification. Brands, models and resolutions come from a plain table; capture and record
// write files of the stream's frames (BMP, raw frames) and recorded files go up to the stand-in server (those left behind, e.g. by a
// connection lost while recording, on ReUploadRestVid).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Alsaren.IUS.Common.Log;
using Alsaren.FIS.TRTCClient.Common.Enum;
using Alsaren.vCloud.FIS.CrossPlatform.Common.LiveVideo;

namespace Alsaren.vCloud.Common.FIS.LiveVideos
{
    /// <summary>
    /// 彩虹图（采集卡无信号）检测配置
    /// </summary>
    public class RainbowImageDetectConfig
    {
        public bool IsDetectRainbowImage { get; set; }

        public int BeforeDisableIntervalTime { get; set; }

        public int BeforeEnableIntervalTime { get; set; }

        public int AfterEnableIntervalTime { get; set; }

        public int ScanIntervalTime { get; set; }

        public List<string> CaptureCardList { get; set; }
    }

    /// <summary>
    /// 实时视频（旧服务器）
    /// </summary>
    public interface ILiveVideo : IDisposable
    {
        event EventHandler<byte[]> PreviewCameraCaptured;

        event EventHandler<ImageSize> CameraPreviewImageSizeChanged;

        event EventHandler<LiveNotificationArgs> LiveNotification;

        void ChangeCameraSettings(bool cameraLiveEnabled, string cameraId, string micId, bool cameraPreviewEnabled, bool liveVideoEnabled, bool isMute);

        void ChangeCameraSettingsForSonopost(bool cameraPreviewEnabled, LiveChannelCategory currentLiveChannelCategory, List<CPVideoDeviceInfo> videoDeviceInfos,
            RainbowImageDetectConfig rainbowImageDetectConfig, string micId, bool micIsDisable);

        bool StartSpeedTest();

        List<string> GetBrandList();

        List<string> GetModelList(string brand);

        DeviceRecommandResolution GetRecommandResolution(string brand, string model);
    }

    /// <summary>
    /// 实时视频（新服务器）
    /// </summary>
    public interface ILiveVideoV2 : IDisposable
    {
        event EventHandler<byte[]> PreviewCameraCaptured;

        event EventHandler<ImageSize> CameraPreviewImageSizeChanged;

        event EventHandler<LiveNotificationArgs> LiveNotification;

        event EventHandler<string> CaptureImageGenerated;

        event EventHandler<string> RecordVideoGenerated;

        void ChangeCameraSettings(bool cameraLiveEnabled, string cameraId, string micId, bool cameraPreviewEnabled, bool liveVideoEnabled, bool isMute);

        void ChangeCameraSettingsForSonopost(bool cameraPreviewEnabled, LiveChannelCategory currentLiveChannelCategory, List<CPVideoDeviceInfo> videoDeviceInfos,
            string micId, bool micIsDisable, RainbowImageDetectConfig rainbowImageDetectConfig);

        bool StartSpeedTest();

        List<string> GetBrandList();

        List<string> GetModelList(string brand);

        DeviceRecommandResolution GetRecommandResolution(string brand, string model);

        void ChangeRealTimeCaptureSetting(bool isStart);

        void CaptureCurrentImage();

        void StartRecordVideo();

        void StopRecordVideo(bool isTimeOut);

        void ReUploadRestVid();
    }

    /// <summary>
    /// 实时视频功能替身
    /// </summary>
    public class LiveVideoFeature : TerminalFeature, ILiveVideo, ILiveVideoV2
    {
        private static readonly List<DeviceBrandInfo> BrandTable = new List<DeviceBrandInfo>
        {
            Brand("Alsaren", Model("Alsaren", "AL-CAP-01", "Capture Card 01", 1920, 1080), Model("Alsaren", "AL-CAM-02", "Room Camera 02", 1280, 720)),
            Brand("Logitech", Model("Logitech", "LG-C920", "C920", 1920, 1080), Model("Logitech", "LG-C270", "C270", 1280, 720)),
            Brand("Hikvision", Model("Hikvision", "HK-U12", "DS-U12", 1920, 1080), Model("Hikvision", "HK-E12", "DS-E12", 640, 480))
        };

        private readonly object _lock = new object();
        private readonly Timer _timer;
        private int _frameNumber;
        private int _ticking;
        private string _previewCameraId;
        private ImageSize _previewSize;
        private bool _liveEnabled;
        private bool _realTimeCapture;
        private bool _isLive;
        private ImageSize _liveSize = new ImageSize(0, 0);
        private CaptureDataInfo _lastImage;
        private BinaryWriter _recordWriter;
        private bool _recordedSinceTick;
        private string _recordPath;

        public LiveVideoFeature(vCloudTerminalBase terminal) : base(terminal, TerminalFeatureType.LiveVideo)
        {
            _timer = new Timer(OnTick, null, Timeout.Infinite, Timeout.Infinite);
            ImageDataCapturer.ImageDataCaptured += OnImageDataCaptured;
        }

        public event EventHandler<byte[]> PreviewCameraCaptured;

        public event EventHandler<ImageSize> CameraPreviewImageSizeChanged;

        public event EventHandler<LiveNotificationArgs> LiveNotification;

        public event EventHandler<string> CaptureImageGenerated;

        public event EventHandler<string> RecordVideoGenerated;

        public void ChangeCameraSettings(bool cameraLiveEnabled, string cameraId, string micId, bool cameraPreviewEnabled, bool liveVideoEnabled, bool isMute)
        {
            var cameraSize = string.IsNullOrEmpty(cameraId) ? null : StandInVideo.CameraSize(cameraId);
            if (cameraSize == null && (cameraPreviewEnabled || cameraLiveEnabled))
            {
                Logger.WriteLineWarn($"LiveVideo stand-in: no camera '{cameraId}', camera preview and camera live are off");
            }
            lock (_lock)
            {
                vCloudStandInServer.Instance.SetLiveSources(Terminal.UniqueId, cameraLiveEnabled && cameraSize != null ? cameraId : null, micId, isMute);
                _liveEnabled = liveVideoEnabled;
                SetPreview(cameraPreviewEnabled ? cameraId : null, cameraPreviewEnabled ? cameraSize : null);
                _liveSize = _lastImage != null ? new ImageSize(_lastImage.Width, _lastImage.Height) : cameraLiveEnabled && cameraSize != null ? cameraSize : new ImageSize(0, 0);
            }
            UpdateLive(true);
        }

        public void ChangeCameraSettingsForSonopost(bool cameraPreviewEnabled, LiveChannelCategory currentLiveChannelCategory, List<CPVideoDeviceInfo> videoDeviceInfos,
            RainbowImageDetectConfig rainbowImageDetectConfig, string micId, bool micIsDisable)
        {
            var devices = videoDeviceInfos ?? new List<CPVideoDeviceInfo>();
            var current = devices.FirstOrDefault(d => d.Category == currentLiveChannelCategory && d.IsEnable);
            var main = devices.FirstOrDefault(d => d.Category == LiveChannelCategory.Main && d.IsEnable);
            lock (_lock)
            {
                vCloudStandInServer.Instance.SetLiveSources(Terminal.UniqueId, string.Join(",", devices.Where(d => d.IsEnable).Select(d => d.Id)), micIsDisable ? null : micId, micIsDisable);
                var previewOn = cameraPreviewEnabled && current != null && current.Width > 0 && current.Height > 0;
                SetPreview(previewOn ? current.Id : null, previewOn ? new ImageSize(current.Width, current.Height) : null);
                if (_lastImage == null && main != null)
                {
                    _liveSize = new ImageSize(main.Width, main.Height);
                }
            }
            UpdateLive(true);
        }

        public void ChangeCameraSettingsForSonopost(bool cameraPreviewEnabled, LiveChannelCategory currentLiveChannelCategory, List<CPVideoDeviceInfo> videoDeviceInfos,
            string micId, bool micIsDisable, RainbowImageDetectConfig rainbowImageDetectConfig)
        {
            ChangeCameraSettingsForSonopost(cameraPreviewEnabled, currentLiveChannelCategory, videoDeviceInfos, rainbowImageDetectConfig, micId, micIsDisable);
        }

        /// <summary>
        /// 测速：终端登录在替身服务器上才能推流
        /// </summary>
        public bool StartSpeedTest()
        {
            return !IsDisposed && vCloudStandInServer.Instance.IsLogon(Terminal);
        }

        public List<string> GetBrandList()
        {
            return BrandTable.Select(b => b.Brand).ToList();
        }

        public List<string> GetModelList(string brand)
        {
            return BrandTable.Where(b => string.Equals(b.Brand, brand, StringComparison.OrdinalIgnoreCase)).SelectMany(b => b.Models).Select(m => m.Model).ToList();
        }

        public DeviceRecommandResolution GetRecommandResolution(string brand, string model)
        {
            return BrandTable.Where(b => string.Equals(b.Brand, brand, StringComparison.OrdinalIgnoreCase)).SelectMany(b => b.Models)
                .FirstOrDefault(m => string.Equals(m.Model, model, StringComparison.OrdinalIgnoreCase) || string.Equals(m.ModelId, model, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// 实时采集：开启时推流并采集超声图像
        /// </summary>
        public void ChangeRealTimeCaptureSetting(bool isStart)
        {
            lock (_lock)
            {
                _realTimeCapture = isStart;
            }
            UpdateLive(false);
        }

        public void CaptureCurrentImage()
        {
            byte[] frame;
            ImageSize size;
            lock (_lock)
            {
                frame = CurrentStreamFrame(out size);
            }
            var path = Path.Combine(StandInVideo.FolderOf(Terminal, "LiveVideoCapture"), StandInVideo.NewFileName("Capture", ".bmp"));
            StandInVideo.WriteBmp(path, size.Width, size.Height, frame);
            CaptureImageGenerated?.Invoke(this, path);
        }

        public void StartRecordVideo()
        {
            lock (_lock)
            {
                if (_recordWriter != null)
                {
                    return;
                }
                _recordPath = Path.Combine(StandInVideo.FolderOf(Terminal, "LiveVideoRecord"), StandInVideo.NewFileName("Record", ".rawvideo"));
                Directory.CreateDirectory(Path.GetDirectoryName(_recordPath));
                _recordWriter = new BinaryWriter(File.Create(_recordPath));
                EnsureTimer();
            }
        }

        public void StopRecordVideo(bool isTimeOut)
        {
            string path;
            lock (_lock)
            {
                if (_recordWriter == null)
                {
                    return;
                }
                _recordWriter.Dispose();
                _recordWriter = null;
                path = _recordPath;
                EnsureTimer();
            }
            Logger.WriteLineInfo($"LiveVideo stand-in: record {path} stopped{(isTimeOut ? " by time limit" : string.Empty)}");
            RecordVideoGenerated?.Invoke(this, path);
            ReUploadRestVid();
        }

        /// <summary>
        /// 上传录像目录中还没上传到服务器的录像文件（正在录的除外，例如录像中断线留下的）
        /// </summary>
        public void ReUploadRestVid()
        {
            var folder = StandInVideo.FolderOf(Terminal, "LiveVideoRecord");
            if (IsDisposed || !vCloudStandInServer.Instance.IsLogon(Terminal) || !Directory.Exists(folder))
            {
                return;
            }
            string recording;
            lock (_lock)
            {
                recording = _recordWriter != null ? _recordPath : null;
            }
            var uploaded = new HashSet<string>(vCloudStandInServer.Instance.GetFiles(Terminal.UniqueId).Select(f => f.FileName));
            foreach (var path in Directory.GetFiles(folder, "*.rawvideo").Where(p => p != recording && !uploaded.Contains(Path.GetFileName(p))))
            {
                vCloudStandInServer.Instance.StoreFile(Terminal.UniqueId, Path.GetFileName(path), File.ReadAllBytes(path));
                Logger.WriteLineInfo($"LiveVideo stand-in: record {path} uploaded");
            }
        }

        public override void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            base.Dispose();
            ImageDataCapturer.ImageDataCaptured -= OnImageDataCaptured;
            _timer.Dispose();
            _recordWriter?.Dispose();
            _recordWriter = null;
            vCloudStandInServer.Instance.SetLiveStatus(Terminal.UniqueId, false, 0, 0, false);
        }

        private static DeviceBrandInfo Brand(string brand, params DeviceRecommandResolution[] models)
        {
            return new DeviceBrandInfo { Brand = brand, Models = models.ToList() };
        }

        private static DeviceRecommandResolution Model(string brand, string modelId, string model, int width, int height)
        {
            return new DeviceRecommandResolution { Brand = brand, ModelId = modelId, Model = model, Width = width, Height = height };
        }

        private void SetPreview(string cameraId, ImageSize size)
        {
            var changed = size != null && (_previewSize == null || _previewSize.Width != size.Width || _previewSize.Height != size.Height);
            _previewCameraId = cameraId;
            _previewSize = size;
            if (changed)
            {
                CameraPreviewImageSizeChanged?.Invoke(this, new ImageSize(size.Width, size.Height));
            }
            EnsureTimer();
        }

        /// <summary>
        /// 推流状态变化（或force时）通知状态和尺寸，并记到替身服务器
        /// </summary>
        private void UpdateLive(bool force)
        {
            bool isLive;
            ImageSize size;
            var isLogon = vCloudStandInServer.Instance.IsLogon(Terminal);
            lock (_lock)
            {
                isLive = !IsDisposed && (_liveEnabled || _realTimeCapture) && isLogon;
                if (!force && isLive == _isLive)
                {
                    return;
                }
                _isLive = isLive;
                size = isLive ? _liveSize : new ImageSize(0, 0);
                EnsureTimer();
            }
            vCloudStandInServer.Instance.SetLiveStatus(Terminal.UniqueId, isLive, size.Width, size.Height, false);
            LiveNotification?.Invoke(this, new LiveNotificationArgs(isLive, size.Width, size.Height));
        }

        private void OnImageDataCaptured(object sender, CaptureDataInfo e)
        {
            if (e?.Data == null)
            {
                return;
            }
            bool sizeChanged;
            lock (_lock)
            {
                _lastImage = e;
                sizeChanged = _isLive && (_liveSize.Width != e.Width || _liveSize.Height != e.Height);
                _liveSize = new ImageSize(e.Width, e.Height);
                if (!_isLive)
                {
                    return;
                }
                _recordWriter?.Write(e.Width);
                _recordWriter?.Write(e.Height);
                _recordWriter?.Write(e.Data);
                _recordedSinceTick = _recordWriter != null;
            }
            vCloudStandInServer.Instance.SetLiveStatus(Terminal.UniqueId, true, e.Width, e.Height, true);
            if (sizeChanged)
            {
                LiveNotification?.Invoke(this, new LiveNotificationArgs(true, e.Width, e.Height));
            }
        }

        private byte[] CurrentStreamFrame(out ImageSize size)
        {
            if (_lastImage != null)
            {
                size = new ImageSize(_lastImage.Width, _lastImage.Height);
                return _lastImage.Data;
            }
            size = _liveSize.Width > 0 ? _liveSize : _previewSize ?? new ImageSize(640, 480);
            return StandInVideo.MakeFrame(size.Width, size.Height, _frameNumber, 1);
        }

        private void EnsureTimer()
        {
            if (IsDisposed)
            {
                return;
            }
            var running = (_previewSize != null || _recordWriter != null);
            _timer.Change(running ? StandInVideo.FrameIntervalMs : Timeout.Infinite, running ? StandInVideo.FrameIntervalMs : Timeout.Infinite);
        }

        private void OnTick(object state)
        {
            if (Interlocked.Exchange(ref _ticking, 1) == 1)
            {
                return;
            }
            try
            {
                RaiseFrames();
            }
            finally
            {
                Interlocked.Exchange(ref _ticking, 0);
            }
        }

        private void RaiseFrames()
        {
            byte[] preview = null;
            lock (_lock)
            {
                if (IsDisposed)
                {
                    return;
                }
                _frameNumber++;
                if (_previewSize != null)
                {
                    preview = StandInVideo.MakeFrame(_previewSize.Width, _previewSize.Height, _frameNumber, (_previewCameraId ?? string.Empty).Length);
                }
                // 录像：两帧之间没有新的超声图像时记下当前画面
                if (_recordWriter != null && !_recordedSinceTick)
                {
                    var frame = CurrentStreamFrame(out var size);
                    _recordWriter.Write(size.Width);
                    _recordWriter.Write(size.Height);
                    _recordWriter.Write(frame);
                }
                _recordedSinceTick = false;
            }
            if (preview != null)
            {
                PreviewCameraCaptured?.Invoke(this, preview);
            }
        }
    }
}
