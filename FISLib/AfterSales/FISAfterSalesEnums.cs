/*
 * Enumerations for remote maintenance: the kinds of command an engineer can send, the states a
 * task passes through, and the kind of work a task step is doing.
 */
namespace FISLib.AfterSales
{
    /// <summary>
    /// 远程维护类型
    /// </summary>
    public enum FISRemoteMaintenanceType
    {
        GetLog,
        GetFile,
        SendFile,
        ExecuteCommand,
        Restart,
        OnlinePatch,
    }

    /// <summary>
    /// 远程维护任务状态
    /// </summary>
    public enum FISProcessStatus
    {
        Waiting,
        Running,
        Succeeded,
        Failed,
        Cancelled,
    }

    /// <summary>
    /// 远程维护任务类型
    /// </summary>
    public enum FISProcessDetailType
    {
        Download,
        Upload,
        Install,
        Execute,
    }
}
