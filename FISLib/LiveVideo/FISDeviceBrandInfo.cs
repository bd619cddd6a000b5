/*
 * Catalogue data pairing a video device brand with its models, each model carrying a recommended
 * width and height. The model fields mirror Brand, ModelId and Model on FISVideoDeviceInfo.
 */
using System.Collections.Generic;

namespace FISLib.LiveVideo
{
    /// <summary>
    /// 视频设备品牌及其型号
    /// </summary>
    public class FISDeviceBrandInfo
    {
        /// <summary>
        /// Leaves Models null until it is assigned.
        /// </summary>
        public FISDeviceBrandInfo()
        {
        }

        public FISDeviceBrandInfo(string brand, List<FISDeviceRecommandResolution> models)
        {
            Brand = brand;
            Models = models;
        }

        public string Brand { get; set; }

        public List<FISDeviceRecommandResolution> Models { get; set; }
    }

    /// <summary>
    /// 设备型号的推荐分辨率
    /// </summary>
    public class FISDeviceRecommandResolution
    {
        public FISDeviceRecommandResolution()
        {
        }

        /// <summary>
        /// Each model also carries its brand, so a model entry can be matched without its parent
        /// FISDeviceBrandInfo.
        /// </summary>
        public FISDeviceRecommandResolution(string brand, string modelId, string model, int width, int height)
        {
            Brand = brand;
            ModelId = modelId;
            Model = model;
            Width = width;
            Height = height;
        }

        public string Brand { get; set; }

        public string ModelId { get; set; }

        public string Model { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }
    }
}
