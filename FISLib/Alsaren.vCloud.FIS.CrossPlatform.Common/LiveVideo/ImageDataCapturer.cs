using System;

namespace Alsaren.vCloud.FIS.CrossPlatform.Common.LiveVideo
{
    /// <summary>
    /// One ultrasound image (BGRA, 4 bytes a pixel) captured from the ultrasound software.
    /// </summary>
    public class CaptureDataInfo
    {
        public int Width { get; set; }

        public int Height { get; set; }

        public byte[] Data { get; set; }
    }

    /// <summary>
    /// Hands the ultrasound images that FIS receives from the ultrasound software to the live stream.
    /// </summary>
    public static class ImageDataCapturer
    {
        /// <summary>
        /// Raised for each ultrasound image; the live stream subscribes to it.
        /// </summary>
        public static event EventHandler<CaptureDataInfo> ImageDataCaptured;

        public static void RaiseImdageDataCaptured(CaptureDataInfo captureDataInfo)
        {
            ImageDataCaptured?.Invoke(null, captureDataInfo);
        }
    }
}
