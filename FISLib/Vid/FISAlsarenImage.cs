/*
 * One frame held in memory: its index, size, image bytes and the visuals for it. Unlike
 * TransAlsarenImage, it carries the bytes themselves and a single visual list.
 */
using System.Collections.Generic;
using FISLib.Vid.Visuals;

namespace FISLib.Vid
{
    /// <summary>
    /// VID/VCE文件中的一帧图像（进程内使用，含图像数据与各类视图）
    /// </summary>
    public class FISAlsarenImage
    {
        public FISAlsarenImage()
        {
        }

        public FISAlsarenImage(int index, int width, int height, byte[] imageData)
        {
            Index = index;
            Width = width;
            Height = height;
            ImageData = imageData;
        }

        public int Index { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public byte[] ImageData { get; set; }

        /// <summary>
        /// Starts empty rather than null, so visuals can be added without a null check.
        /// </summary>
        public List<FISAlsarenVisual> Visuals { get; set; } = new List<FISAlsarenVisual>();
    }
}
