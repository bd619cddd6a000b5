using System;

namespace Alsaren.vCloud.FIS.CrossPlatform.Common.Hardware
{
    /// <summary>
    /// One camera preview frame (BGRA, 4 bytes a pixel) in memory owned by the hardware detector; valid only during the event that hands it out.
    /// </summary>
    public class ImageFrameData
    {
        public int Width { get; set; }

        public int Height { get; set; }

        /// <summary>
        /// Address of the first pixel.
        /// </summary>
        public IntPtr Data { get; set; }

        /// <summary>
        /// Length of the frame in bytes.
        /// </summary>
        public int Size { get; set; }
    }
}
