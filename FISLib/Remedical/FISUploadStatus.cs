/*
 * Lists upload states; NotStarted is the zero value and so the default.
 */
namespace FISLib.Remedical
{
    /// <summary>
    /// 数据(VID文件)的上传状态
    /// </summary>
    public enum FISUploadStatus
    {
        NotStarted,
        Created,
        Prepared,
        Waiting,
        Uploading,
        Uploaded,
        Failed,
        Old,
    }
}
