/*
 * Carries one video frame as raw pixel bytes with its size; at 4 bytes per pixel a 1920x1080 frame
 * needs 8,294,400 bytes, which the constructor does not check.
 */
namespace FISLib.LiveVideo
{
    /// <summary>
    /// 一帧视频图像（BGRA，每像素4字节）
    /// </summary>
    public class FISVideoFrameData
    {
        public FISVideoFrameData()
        {
        }

        public FISVideoFrameData(int width, int height, byte[] data)
        {
            Width = width;
            Height = height;
            Data = data;
        }

        public int Width { get; set; }

        public int Height { get; set; }

        public byte[] Data { get; set; }
    }
}
