namespace FISLib.Vid
{
    /// <summary>
    /// 打开或创建的VID文件对象。进程内使用时（设置了VID服务）可直接通过本对象读写图像
    /// </summary>
    public class FISAlsarenImageData
    {
        private IVidService _vidService;

        public FISAlsarenImageData()
        {
        }

        public FISAlsarenImageData(string id, int version, int imageCount, FISAlsarenProbe probe, FISVidImageFormat imageFormat, byte[] extendedData, FISOperationMode operationMode)
        {
            Id = id;
            Version = version;
            ImageCount = imageCount;
            Probe = probe;
            ImageFormat = imageFormat;
            ExtendedData = extendedData;
            OperationMode = operationMode;
        }

        /// <summary>
        /// VID服务中的对象Id
        /// </summary>
        public string Id { get; set; }

        public int Version { get; set; }

        public int ImageCount { get; set; }

        public FISAlsarenProbe Probe { get; set; }

        public FISVidImageFormat ImageFormat { get; set; }

        /// <summary>
        /// 扩展数据（VidExtendedData的字节）
        /// </summary>
        public byte[] ExtendedData { get; set; }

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
            var count = _vidService?.AddImageToVID_2(Id, image) ?? -1;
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

        public bool SetProbe(FISAlsarenProbe probe)
        {
            if (_vidService == null || !_vidService.SetProbe(Id, probe))
            {
                return false;
            }
            Probe = probe;
            return true;
        }

        public bool SetExtendedData(byte[] extendedData)
        {
            if (_vidService == null || !_vidService.SetExtendedData_2(Id, extendedData))
            {
                return false;
            }
            ExtendedData = extendedData;
            return true;
        }

        /// <summary>
        /// 关闭VID文件（写模式下保存）
        /// </summary>
        public bool Close()
        {
            return _vidService != null && _vidService.CloseFISAlsarenImageData(Id);
        }
    }
}
