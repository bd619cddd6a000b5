using System.Collections.Generic;
using Alsaren.vCloud.FIS.CrossPlatform.Common.Enum;

namespace Alsaren.vCloud.FIS.CrossPlatform.Common.Hardware
{
    /// <summary>
    /// One camera, microphone or speaker.
    /// </summary>
    public class HardwareInfo
    {
        public HardwareInfo()
        {
        }

        public HardwareInfo(EnumHardwareType hardwareType, string id, string hardwareId, string name, List<CameraCaptureCapability> capabilities, uint volume = 0, bool isMute = false)
        {
            HardwareType = hardwareType;
            Id = id;
            HardwareId = hardwareId;
            Name = name;
            Capabilities = capabilities;
            Volume = volume;
            IsMute = isMute;
        }

        public EnumHardwareType HardwareType { get; set; }

        public string Id { get; set; }

        public string HardwareId { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Capture sizes and frame rates (cameras only).
        /// </summary>
        public List<CameraCaptureCapability> Capabilities { get; set; }

        /// <summary>
        /// Volume 0-100 (microphones and speakers).
        /// </summary>
        public uint Volume { get; set; }

        public bool IsMute { get; set; }
    }

    /// <summary>
    /// One capture size and frame rate of a camera.
    /// </summary>
    public class CameraCaptureCapability
    {
        public CameraCaptureCapability()
        {
        }

        public CameraCaptureCapability(int width, int height, int framerate)
        {
            Width = width;
            Height = height;
            Framerate = framerate;
        }

        public int Width { get; set; }

        public int Height { get; set; }

        public int Framerate { get; set; }
    }
}
