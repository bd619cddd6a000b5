/*
 * Severity levels for log messages, declared from Verbose up to Exception, so underlying values
 * run 0 to 6.
 */
namespace FISLib
{
    /// <summary>
    /// 日志类别
    /// </summary>
    public enum FISDeviceLogCategory
    {
        Verbose,
        Trace,
        Debug,
        Info,
        Warning,
        Error,
        Exception,
    }
}
