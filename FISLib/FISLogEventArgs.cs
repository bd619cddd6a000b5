/*
 * Event payload pairing a log category with message text; FileTransferReader and
 * FileTransferWriter raise it through their LogMsgThrow events.
 */
using System;

namespace FISLib
{
    /// <summary>
    /// 日志事件参数（管道、文件传输等抛出的日志，以及Flutter写入的日志）
    /// </summary>
    public class FISLogEventArgs : EventArgs
    {
        /// <summary>
        /// 日志类别
        /// </summary>
        public FISDeviceLogCategory LogType { get; set; }

        /// <summary>
        /// 日志内容
        /// </summary>
        public string Msg { get; set; }

        /// <summary>
        /// Leaves LogType at Verbose, the enum default, and leaves Msg null.
        /// </summary>
        public FISLogEventArgs()
        {
        }

        public FISLogEventArgs(FISDeviceLogCategory logType, string msg)
        {
            LogType = logType;
            Msg = msg;
        }
    }
}
