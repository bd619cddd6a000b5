/*
 * Progress of one maintenance task step, sent back through SendProcessResultToServer. Its TargetId
 * takes the SenderId of the command it answers, and it may carry the token of an uploaded file.
 */
namespace FISLib.AfterSales
{
    /// <summary>
    /// 发给服务器的远程维护任务进度
    /// </summary>
    public class FISProcessResult
    {
        /// <summary>
        /// 命令发送者Id
        /// </summary>
        public string TargetId { get; set; }

        public FISProcessDetailType RunTaskType { get; set; }

        public FISProcessStatus RunTaskStatus { get; set; }

        public string Detail { get; set; }

        public double Percent { get; set; }

        public string Source { get; set; }

        /// <summary>
        /// 任务上传的文件Token
        /// </summary>
        public string FileToken { get; set; }
    }
}
