namespace Alsaren.vCloud.FIS.CrossPlatform.Common.LiveVideo
{
    /// <summary>
    /// One video frame (BGRA, 4 bytes a pixel) of a live stream or consultation.
    /// </summary>
    public class CPVideoFrameData
    {
        public CPVideoFrameData()
        {
        }

        public CPVideoFrameData(int width, int height, byte[] data)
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
