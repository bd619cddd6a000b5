/*
 * Final outcome of a remote maintenance command, sent through SendRemoteMaintenanceResultToServer.
 * It names the command kind and whether it succeeded, and it carries text content, a result and
 * optional file bytes.
 */
namespace FISLib.AfterSales
{
    /// <summary>
    /// 远程维护命令的执行结果
    /// </summary>
    public class FISRemoteMaintenanceResult
    {
        /// <summary>
        /// 命令发送者Id
        /// </summary>
        public string TargetId { get; set; }

        public FISRemoteMaintenanceType RemoteMaintenanceType { get; set; }

        public bool IsSuccess { get; set; }

        public string Content { get; set; }

        public string Result { get; set; }

        /// <summary>
        /// 结果附带的文件数据
        /// </summary>
        public byte[] FileData { get; set; }
    }
}
