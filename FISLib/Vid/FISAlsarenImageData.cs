/*
 * A handle to a VID object kept by the VID service. Id names the object there, and version, image
 * count, probe, image format, extended-data bytes and operation mode describe it. IVidService
 * methods such as SetExtendedData and CloseFISAlsarenImageData take the Id string rather than this
 * object. SetVidService only stores a service reference in the private field.
 */
namespace FISLib.Vid
{
    /// <summary>
    /// 打开或创建的VID文件对象
    /// </summary>
    public class FISAlsarenImageData
    {
        private IVidService _vidService;

        /// <summary>
        /// Leaves Id, Probe and ExtendedData null, Version and ImageCount at 0, ImageFormat at Jpeg
        /// and OperationMode at Read.
        /// </summary>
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
    }
}
