using System.Collections.Generic;

namespace Alsaren.vCloud.FIS.CrossPlatform.Common.LiveVideo
{
    /// <summary>
    /// A brand of video device and its models with their recommended resolutions.
    /// </summary>
    public class DeviceBrandInfo
    {
        public string Brand { get; set; }

        public List<DeviceRecommandResolution> Models { get; set; }
    }

    /// <summary>
    /// The recommended capture resolution of one device model.
    /// </summary>
    public class DeviceRecommandResolution
    {
        public string Brand { get; set; }

        public string ModelId { get; set; }

        public string Model { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }
    }
}
