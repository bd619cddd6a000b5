/*
 * Data types describing local audio and video devices. Camera entries list the capture sizes and
 * frame rates they support. Microphone and speaker entries carry volume and mute state.
 * FISHardwareInfo groups the three devices currently in use. Each type has an empty constructor
 * plus one that sets every property.
 */
using System.Collections.Generic;

namespace FISLib.Hardware
{
    /// <summary>
    /// 摄像头信息
    /// </summary>
    public class FISCameraInfo
    {
        /// <summary>
        /// Leaves Capabilities null, so readers must check it before enumerating.
        /// </summary>
        public FISCameraInfo()
        {
        }

        /// <summary>
        /// Stores the given list by reference, so later changes to that list show up in this
        /// object.
        /// </summary>
        public FISCameraInfo(string id, string name, string hardwareId, List<FISCameraCaptureCapability> capabilities)
        {
            Id = id;
            Name = name;
            HardwareId = hardwareId;
            Capabilities = capabilities;
        }

        /// <summary>
        /// Id and HardwareId are separate fields; the consultation service's accept and request
        /// methods take hardware ids.
        /// </summary>
        public string Id { get; set; }

        public string Name { get; set; }

        public string HardwareId { get; set; }

        /// <summary>
        /// 支持的采集尺寸与帧率
        /// </summary>
        public List<FISCameraCaptureCapability> Capabilities { get; set; }
    }

    /// <summary>
    /// 摄像头的一种采集尺寸与帧率
    /// </summary>
    public class FISCameraCaptureCapability
    {
        public FISCameraCaptureCapability()
        {
        }

        /// <summary>
        /// For example, (1920, 1080, 30) describes one size-and-rate combination; a camera lists
        /// several in Capabilities.
        /// </summary>
        public FISCameraCaptureCapability(int width, int height, int framerate)
        {
            Width = width;
            Height = height;
            Framerate = framerate;
        }

        public int Width { get; set; }

        public int Height { get; set; }

        public int Framerate { get; set; }
    }

    /// <summary>
    /// 麦克风信息
    /// </summary>
    public class FISMicInfo
    {
        public FISMicInfo()
        {
        }

        /// <summary>
        /// Volume is a uint, so negative values cannot be stored.
        /// </summary>
        public FISMicInfo(string id, string name, string hardwareId, uint volume, bool isMute)
        {
            Id = id;
            Name = name;
            HardwareId = hardwareId;
            Volume = volume;
            IsMute = isMute;
        }

        public string Id { get; set; }

        public string Name { get; set; }

        public string HardwareId { get; set; }

        /// <summary>
        /// 音量0-100
        /// </summary>
        public uint Volume { get; set; }

        /// <summary>
        /// Kept apart from Volume, so a muted device still records its volume value.
        /// </summary>
        public bool IsMute { get; set; }
    }

    /// <summary>
    /// 扬声器信息
    /// </summary>
    public class FISSpeakerInfo
    {
        public FISSpeakerInfo()
        {
        }

        /// <summary>
        /// Same shape as FISMicInfo; the two stay separate types so they cannot be mixed up in
        /// method signatures.
        /// </summary>
        public FISSpeakerInfo(string id, string name, string hardwareId, uint volume, bool isMute)
        {
            Id = id;
            Name = name;
            HardwareId = hardwareId;
            Volume = volume;
            IsMute = isMute;
        }

        public string Id { get; set; }

        public string Name { get; set; }

        public string HardwareId { get; set; }

        /// <summary>
        /// 音量0-100
        /// </summary>
        public uint Volume { get; set; }

        public bool IsMute { get; set; }
    }

    /// <summary>
    /// 当前使用的摄像头、麦克风、扬声器
    /// </summary>
    public class FISHardwareInfo
    {
        /// <summary>
        /// Leaves all three devices null until they are assigned.
        /// </summary>
        public FISHardwareInfo()
        {
        }

        /// <summary>
        /// Stores the three objects by reference.
        /// </summary>
        public FISHardwareInfo(FISCameraInfo cameraInfo, FISMicInfo micInfo, FISSpeakerInfo speakerInfo)
        {
            CameraInfo = cameraInfo;
            MicInfo = micInfo;
            SpeakerInfo = speakerInfo;
        }

        public FISCameraInfo CameraInfo { get; set; }

        public FISMicInfo MicInfo { get; set; }

        public FISSpeakerInfo SpeakerInfo { get; set; }
    }
}
