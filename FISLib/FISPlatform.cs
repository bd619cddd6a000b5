/*
 * Base platforms FIS can run on; in declared order the values are numbered 0 to 6.
 */
namespace FISLib
{
    /// <summary>
    /// FIS运行的基础平台
    /// </summary>
    public enum FISPlatform
    {
        Windows,
        WindowsHost,
        Android,
        Mac,
        None,
        iPad,
        FUS,
    }
}
