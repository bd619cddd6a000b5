namespace FISLib.Vid
{
    /// <summary>
    /// 打开或创建的VCE（摄像头扩展数据）对象。进程内使用时（设置了VID服务）可直接通过本对象读写图像
    /// </summary>
    public class FISAlsarenCameraExtendedData
    {
        private IVidService _vidService;

        public FISAlsarenCameraExtendedData()
        {
        }

        public FISAlsarenCameraExtendedData(string id, int imageCount, FISOperationMode operationMode)
        {
            Id = id;
            ImageCount = imageCount;
            OperationMode = operationMode;
        }

        /// <summary>
        /// VID服务中的对象Id
        /// </summary>
        public string Id { get; set; }

        public int ImageCount { get; set; }

        public FISOperationMode OperationMode { get; set; }

        /// <summary>
        /// 设置进程内使用的VID服务
        /// </summary>
        public void SetVidService(IVidService vidService)
        {
            _vidService = vidService;
        }

        /// <summary>
        /// 添加一帧图像，返回添加后的图像数，失败返回-1
        /// </summary>
        public int AddImage(FISAlsarenImage image)
        {
            var count = _vidService?.AddImageToVCE_2(Id, image) ?? -1;
            if (count >= 0)
            {
                ImageCount = count;
            }
            return count;
        }

        /// <summary>
        /// 获得第index帧图像
        /// </summary>
        public FISAlsarenImage GetImage(int index)
        {
            return _vidService?.GetImage_2(Id, index, false);
        }

        /// <summary>
        /// 转为字节
        /// </summary>
        public byte[] ToBytes()
        {
            return _vidService?.ConvertFISAlsarenCameraExtendedDataToBytes(Id);
        }

        public bool Close()
        {
            return _vidService != null && _vidService.CloseFISAlsarenCameraExtendedData(Id);
        }
    }
}
