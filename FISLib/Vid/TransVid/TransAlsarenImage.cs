/*
 * Describes one frame for transfer between processes: its index, its size, the byte length of the
 * image data that is sent separately, and the frame's visuals split into base, 2D and 3D lists.
 */
using System.Collections.Generic;

namespace FISLib.Vid.TransVid
{
    /// <summary>
    /// 可跨进程传输的图像描述；图像数据（Length字节）经管道/传输文件夹单独传递。
    /// 视图按类型分在三个列表中
    /// </summary>
    public class TransAlsarenImage
    {
        public TransAlsarenImage()
        {
        }

        public TransAlsarenImage(int index, int width, int height, int length)
        {
            Index = index;
            Width = width;
            Height = height;
            Length = length;
        }

        public int Index { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        /// <summary>
        /// 图像数据的字节数
        /// </summary>
        public int Length { get; set; }

        /// <summary>
        /// All three lists start empty, so a frame without visuals has empty lists rather than null
        /// ones.
        /// </summary>
        public List<TransAlsarenVisual> Visuals { get; set; } = new List<TransAlsarenVisual>();

        public List<TransAlsaren2DVisual> V2DVisuals { get; set; } = new List<TransAlsaren2DVisual>();

        public List<TransAlsaren3DVisual> V3DVisuals { get; set; } = new List<TransAlsaren3DVisual>();
    }
}
