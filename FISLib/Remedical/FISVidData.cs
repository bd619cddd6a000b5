/*
 * Names one scan data file by id and path with its current upload status.
 */
namespace FISLib.Remedical
{
    /// <summary>
    /// 待上传的数据(VID文件)
    /// </summary>
    public class FISVidData
    {
        public string Id { get; set; }

        public string VidFilePath { get; set; }

        public FISUploadStatus Status { get; set; }
    }
}
