using Alsaren.FIS.TRTCClient.Common.Enum;

namespace Alsaren.vCloud.FIS.CrossPlatform.Common.LiveVideo
{
    /// <summary>
    /// One video input of a Sonopost live stream and its stream settings.
    /// </summary>
    public class CPVideoDeviceInfo
    {
        /// <summary>
        /// The live channel this input feeds.
        /// </summary>
        public LiveChannelCategory Category { get; set; }

        public string Id { get; set; }

        public string Name { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public int FrameRate { get; set; }

        public int Bitrate { get; set; }

        public bool IsEnable { get; set; }

        public string Brand { get; set; }

        public string Model { get; set; }

        public string ModelId { get; set; }

        public bool IsAvailable { get; set; }
    }
}
