// Stand-in for the vCloud terminal SDK (Alsaren.vCloud.Common.FIS.Log): the terminal log feature (upload rule and device log upload
// to the in-process vCloudStandInServer) and FISLogEngine, which writes the FIS log lines into files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FISLib;
using FISLib.Log;
using Alsaren.IUS.Common.Log;
using Alsaren.IUS.Common.Network;
using Alsaren.vCloud.Protocol.Infrastructures;
using Alsaren.vCloud.Protocol.Messages.Terminal.Remedical.TerminialLog;

namespace Alsaren.vCloud.Common.FIS.Log
{
    /// <summary>
    /// 日志上传规则
    /// </summary>
    public class UploadLogRule
    {
        public UploadLogRule(FISUploadLogStatus uploadLogStatus, FISUploadLogRuleType ruleType, IEnumerable<FISDeviceLogCategory> logCategories)
        {
            UploadLogStatus = uploadLogStatus;
            RuleType = ruleType;
            LogCategories = logCategories?.ToList() ?? new List<FISDeviceLogCategory>();
        }

        public FISUploadLogStatus UploadLogStatus { get; }

        public FISUploadLogRuleType RuleType { get; }

        public List<FISDeviceLogCategory> LogCategories { get; }
    }

    /// <summary>
    /// 终端日志功能
    /// </summary>
    public interface ILog : IDisposable
    {
        event EventHandler<UploadLogRule> UploadLogRuleChanged;

        UploadLogRule GetUploadLogRule();

        bool UploadDeviceLogs(LogChannel channel, IEnumerable<TerminalDeviceLogMessage> logs);
    }

    internal class LogFeature : TerminalFeature, ILog
    {
        public LogFeature(vCloudTerminalBase terminal) : base(terminal, TerminalFeatureType.Log)
        {
        }

        public event EventHandler<UploadLogRule> UploadLogRuleChanged;

        public UploadLogRule GetUploadLogRule()
        {
            return IsDisposed ? null : vCloudStandInServer.Instance.LogRule;
        }

        public bool UploadDeviceLogs(LogChannel channel, IEnumerable<TerminalDeviceLogMessage> logs)
        {
            return !IsDisposed && logs != null && vCloudStandInServer.Instance.StoreLogs(Terminal, logs);
        }

        internal void OnUploadLogRuleChanged(UploadLogRule rule)
        {
            UploadLogRuleChanged?.Invoke(this, rule);
        }
    }

    /// <summary>
    /// FIS日志引擎：把日志行写入CommonInitializer指定目录下以启动时间命名的文件（yyyyMMddHHmmss.log）
    /// </summary>
    public class FISLogEngine : LogEngine
    {
        private readonly object _lock = new object();
        private StreamWriter _writer;
        private bool _disposed;

        public override void Write(LogLevel level, string message)
        {
            lock (_lock)
            {
                if (_disposed)
                {
                    return;
                }
                if (_writer == null)
                {
                    var folder = CommonInitializer.LogDirectory ?? AppDomain.CurrentDomain.BaseDirectory;
                    Directory.CreateDirectory(folder);
                    var path = Path.Combine(folder, DateTime.Now.ToString("yyyyMMddHHmmss") + ".log");
                    _writer = new StreamWriter(new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite)) { AutoFlush = true };
                }
                _writer.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}");
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            lock (_lock)
            {
                _disposed = true;
                _writer?.Dispose();
                _writer = null;
            }
        }
    }
}
