using Alsaren.IUS.Common.Log;
using Alsaren.vCloud.FIS.CrossPlatform.Common.Notification;

namespace FISIMPL
{
    /// <summary>
    /// Writes the log lines of the shared libraries (CrossPlatformHelper.Instance.LogWriter) into the FIS log.
    /// </summary>
    internal class LogWriter : ILogWriter
    {
        public void WriteLineInfo(string msg)
        {
            Logger.WriteLineInfo(msg);
        }

        public void WriteLineWarn(string msg)
        {
            Logger.WriteLineWarn(msg);
        }

        public void WriteLineError(string msg)
        {
            Logger.WriteLineError(msg);
        }
    }
}
