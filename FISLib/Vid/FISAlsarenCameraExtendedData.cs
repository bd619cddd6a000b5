/*
 * A handle to a VCE object kept by the VID service. Id names the object there, and the image count
 * and operation mode describe it.
 */
namespace FISLib.Vid
{
    /// <summary>
    /// 打开或创建的VCE（摄像头扩展数据）对象
    /// </summary>
    public class FISAlsarenCameraExtendedData
    {
        private IVidService _vidService;

        /// <summary>
        /// Leaves Id null, ImageCount at 0 and OperationMode at Read, the first FISOperationMode
        /// member.
        /// </summary>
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
    }
}
