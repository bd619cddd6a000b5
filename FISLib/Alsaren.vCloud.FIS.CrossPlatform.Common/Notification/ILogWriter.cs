namespace Alsaren.vCloud.FIS.CrossPlatform.Common.Notification
{
    /// <summary>
    /// How the shared libraries hand their log lines to the host (set in CrossPlatformHelper.Instance.LogWriter).
    /// </summary>
    public interface ILogWriter
    {
        void WriteLineInfo(string msg);

        void WriteLineWarn(string msg);

        void WriteLineError(string msg);
    }
}
