/*
 * Settings objects for camera preview and live streaming. CameraSetting covers one camera and
 * microphone source. CameraSettingForSonopost covers several live channels, each bound to an input
 * device. FISVideoDeviceInfo holds one input's stream parameters. FISRainbowImageDetectConfig
 * configures detection of the capture card no-signal image. They only hold values.
 */
using System.Collections.Generic;
using Alsaren.FIS.TRTCClient.Common.Enum;
using FISLib.Hardware;

namespace FISLib.LiveVideo
{
    /// <summary>
    /// 摄像头与直播设置
    /// </summary>
    public class CameraSetting
    {
        /// <summary>
        /// 是否直播摄像头画面
        /// </summary>
        public bool CameraLiveEnabled { get; set; }

        /// <summary>
        /// 是否开启直播
        /// </summary>
        public bool LiveVideoEnabled { get; set; }

        /// <summary>
        /// 是否开启摄像头预览
        /// </summary>
        public bool CameraPreviewEnabled { get; set; }

        /// <summary>
        /// 是否静音
        /// </summary>
        public bool IsMute { get; set; }

        /// <summary>
        /// Uses the hardware service's camera and microphone types, so entries from GetCameraList
        /// and GetMicList can be stored directly.
        /// </summary>
        public FISCameraInfo CameraSource { get; set; }

        public FISMicInfo MicSource { get; set; }
    }

    /// <summary>
    /// Sonopost多路直播设置
    /// </summary>
    public class CameraSettingForSonopost
    {
        /// <summary>
        /// Preview toggle for the multi-channel setup, separate from the per-device IsEnable flags.
        /// </summary>
        public bool CameraPreviewEnabled { get; set; }

        /// <summary>
        /// 当前预览的直播通道
        /// </summary>
        public LiveChannelCategory CurrentLiveChannelCategory { get; set; }

        /// <summary>
        /// 各通道的视频输入设备
        /// </summary>
        public List<FISVideoDeviceInfo> VideoDeviceInfoList { get; set; }

        /// <summary>
        /// 麦克风设备
        /// </summary>
        public FISVideoDeviceInfo MicDeviceInfo { get; set; }

        /// <summary>
        /// Groups the rainbow-image timing and capture-card list into one object.
        /// </summary>
        public FISRainbowImageDetectConfig RainbowImageDetectConfig { get; set; }
    }

    /// <summary>
    /// 直播的一路输入设备及其推流参数
    /// </summary>
    public class FISVideoDeviceInfo
    {
        /// <summary>
        /// Same enum as CurrentLiveChannelCategory, which ties each device entry to a live channel.
        /// </summary>
        public LiveChannelCategory Category { get; set; }

        public string Id { get; set; }

        public string Name { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public int FrameRate { get; set; }

        public int Bitrate { get; set; }

        /// <summary>
        /// IsEnable and IsAvailable are separate flags and can differ.
        /// </summary>
        public bool IsEnable { get; set; }

        /// <summary>
        /// Brand, Model and ModelId match the fields of FISDeviceRecommandResolution.
        /// </summary>
        public string Brand { get; set; }

        public string Model { get; set; }

        public string ModelId { get; set; }

        public bool IsAvailable { get; set; }
    }

    /// <summary>
    /// 彩虹图（采集卡无信号画面）检测设置，时间单位毫秒
    /// </summary>
    public class FISRainbowImageDetectConfig
    {
        public bool IsDetectRainbowImage { get; set; }

        /// <summary>
        /// These interval fields are in milliseconds, per the class description.
        /// </summary>
        public int BeforeDisableIntervalTime { get; set; }

        public int BeforeEnableIntervalTime { get; set; }

        public int AfterEnableIntervalTime { get; set; }

        public int ScanIntervalTime { get; set; }

        /// <summary>
        /// 需要检测的采集卡名称
        /// </summary>
        public List<string> CaptureCardList { get; set; }
    }
}
