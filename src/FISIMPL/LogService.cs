/*
 * Holds the log feature taken from the connected cloud terminal and makes it available to callers.
 * Callers can read the upload-log rule, upload log files, and write log lines sent from the
 * Flutter side into the local logger. Update swaps the held feature and moves the rule-change
 * event subscription with it, so GetUploadLogRule and UploadLogFiles return only null or false
 * until Update has supplied a feature. Rule changes are converted and pushed through
 * NotificationSender only in JSON-RPC mode. Failures are caught and written to the logger rather
 * than thrown, and Dispose releases the feature by calling Update with null.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using FISLib.Consultation;
using FISLib;
using FISLib.Log;
using Alsaren.vCloud.Common.FIS;
using Alsaren.vCloud.Common.FIS.Log;
using Alsaren.vCloud.Protocol.Infrastructures;
using Alsaren.vCloud.Protocol.Messages.Terminal.Remedical.TerminialLog;
using Alsaren.IUS.Common.Log;

namespace FISIMPL
{
    /// <summary>
    /// 提供Log相关功能实现
    /// </summary>
    internal class LogService : FISLib.Log.ILogService
    {
        /// <summary>
        /// Fis终端日志功能
        /// </summary>
        private ILog _log;

        /// <summary>
        /// 更新连接上下文中的vCloud终端对象，设置Log功能的实例
        /// </summary>
        /// <param name="vCloudTerminal">vCloud终端对象</param>
        internal void Update(IvCloudTerminal vCloudTerminal)
        {
            try
            {
                // A null terminal yields a null feature, which makes the block below release the
                // current one; Dispose relies on this.
                var log = vCloudTerminal?.GetFeature<ILog>(TerminalFeatureType.Log);

                // When the same instance comes back nothing happens, so repeated calls neither
                // dispose a live feature nor subscribe the handler twice.
                if (log != _log)
                {
                    if (_log != null)
                    {
                        // The handler is detached before disposal so a disposed feature cannot
                        // raise rule changes into this service.
                        _log.UploadLogRuleChanged -= OnUploadLogRuleChanged;

                        _log.Dispose();
                        _log = null;
                    }

                    _log = log;

                    if (_log != null)
                    {
                        _log.UploadLogRuleChanged += OnUploadLogRuleChanged;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteLineError(string.Format("LogService Update Error:{0}", e));
            }
        }

        /// <summary>
        /// 响应Fis终端日志规则发生变化
        /// </summary>
        /// <param name="sender">事件触发源</param>
        /// <param name="e">事件触发参数</param>
        private void OnUploadLogRuleChanged(object sender, UploadLogRule e)
        {
            try
            {
                // Outside JSON-RPC mode rule changes are dropped. In that mode the notification is
                // still a no-op if NotificationSender.Initialize has not run, because its proxy is
                // null then.
                if (FISIMPL.IsRunningJsonRpcMode)
                {
                    var fisUploadLogRule = FISConverter.ConvertUploadLogRuleToFISUploadLogRule(e);

                    //发送变化的通知
                    NotificationSender.SendNotification(new FISLib.Notification.FISNotificationArgs()
                    {
                        NotificationType = FISLib.Notification.FISNotificationType.IsLogRuleChanged,
                        Params = fisUploadLogRule
                    });
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError(string.Format("LogService OnUploadLogRuleChanged Error:{0}", ex));
            }
        }

        /// <summary>
        /// 获取Fis终端日志规则
        /// </summary>
        /// <returns>
        /// 返回Fis终端日志规则，如果获取失败返回null
        /// </returns>
        public FISUploadLogRule GetUploadLogRule()
        {
            try
            {
                // Only the old-server connection supports reading the rule; with a new server the
                // method logs and returns null without touching the feature.
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_log == null)
                    {
                        Logger.WriteLineError("Log Get Upload Log Rule error: log feature is null");
                        return null;
                    }

                    return FISConverter.ConvertUploadLogRuleToFISUploadLogRule(_log.GetUploadLogRule());
                }
                else
                {
                    Logger.WriteLineError("Log Get Upload Log Rule error: New Server doesn't support");
                    return null;
                }
            }
            catch (Exception e)
            {
                Logger.WriteLineError(string.Format("LogService GetUploadLogRule Error:{0}", e));
                return null;
            }
        }

        /// <summary>
        /// 上传Fis终端日志
        /// </summary>
        /// <param name="logPaths">日志路径</param>
        /// <returns>
        /// 执行成功返回true，否则返回false
        /// </returns>
        public bool UploadLogFiles(IEnumerable<string> logPaths)
        {
            try
            {
                // Without a feature nothing is read, and callers get false just as for a failed
                // upload.
                if (_log == null)
                {
                    Logger.WriteLineError("Log Upload Log Files error: log feature is null");
                    return false;
                }

                // A null list returns false without logging, unlike the missing-feature case.
                if (logPaths == null)
                {
                    return false;
                }

                var logList = new List<TerminalDeviceLogMessage>();
                foreach (var path in logPaths)
                {
                    // Each bad file is logged and skipped, so one bad entry does not stop the
                    // others from being collected.
                    if (!File.Exists(path))
                    {
                        Logger.WriteLineError("The Log Path is not exist：" + path);
                        continue;
                    }
                    // The file name without extension must be a timestamp laid out as
                    // yyyyMMddHHmmss, and that time becomes the entry's DeviceLogTime.
                    var fileStrName = Path.GetFileNameWithoutExtension(path);
                    var time = GetCreateTime(fileStrName);
                    if (time == null)
                    {
                        Logger.WriteLineError("The Log Path is invalid:" + path);
                        continue;
                    }
                    // GetCreateTime checks only the length, so a 14-character name that is not a
                    // valid timestamp is rejected here.
                    if (!DateTime.TryParse(time, out DateTime outTime))
                    {
                        Logger.WriteLineError("The Log Path is invalid:" + path);
                        continue;
                    }

                    // Empty files are skipped as well, so the batch may shrink to nothing.
                    var log = File.ReadAllText(path);
                    if (string.IsNullOrEmpty(log))
                    {
                        Logger.WriteLineError("The Log Content is empty:" + path + ",it will not be uploaded.");
                        continue;
                    }

                    var uploadTime = outTime.ToUniversalTime();//因为实际测试发现收到数据的时候已经被转换成本地时间所以这次需要转回来
                    logList.Add(new TerminalDeviceLogMessage()
                    {
                        DeviceLogTime = uploadTime,
                        LogContent = log,
                    });
                }

                // All collected files go up in one call on the HTTP channel, so the result is
                // all-or-nothing for the batch.
                if (logList.Count > 0)
                {
                    if (_log.UploadDeviceLogs(LogChannel.Http, logList))
                    {
                        return true;
                    }
                    else
                    {
                        // Names are rebuilt from each entry's time, converted back to local time,
                        // plus ".log". They match the real file names only when the files used
                        // that extension; for example, a file named yyyyMMddHHmmss.log is listed
                        // under that same name.
                        var errorFileNames = string.Join(",", logList.Select(x => x.DeviceLogTime.ToLocalTime().ToString("yyyyMMddHHmmss") + ".log"));

                        Logger.WriteLineError("Upload Logs Failed:" + errorFileNames);
                        return false;
                    }
                }
                else
                {
                    // When every path was missing, unparsable or empty, nothing is sent and the
                    // method still reports success.
                    return true;
                }
            }
            catch (Exception e)
            {
                Logger.WriteLineError(string.Format("LogService UploadLogFiles Error:{0}", e));
                return false;
            }
        }

        /// <summary>
        /// 获取文件创建时间
        /// </summary>
        /// <param name="fileName">文件名</param>
        /// <returns>返回时间字符串，文件名长度不为14时返回null</returns>
        private string GetCreateTime(string fileName)
        {
            // Names of any other length return null, which UploadLogFiles treats as an invalid
            // path.
            if (fileName.Length != 14)
            {
                return null;
            }
            string dateY = fileName.Substring(0, 4);
            string dateM = fileName.Substring(4, 2);
            string dateD = fileName.Substring(6, 2);
            string timeH = fileName.Substring(8, 2);
            string timeM = fileName.Substring(10, 2);
            string timeS = fileName.Substring(12, 2);
            // Slices positions 0-3, 4-5, 6-7, 8-9, 10-11 and 12-13 into year, month, day, hour,
            // minute and second. For a name laid out as yyyyMMddHHmmss this gives "yyyy-MM-dd
            // HH:mm:ss", ready for DateTime.TryParse.
            return dateY + "-" + dateM + "-" + dateD + " " + timeH + ":" + timeM + ":" + timeS;
        }

        /// <summary>
        /// 释放对象资源
        /// </summary>
        public void Dispose()
        {
            try
            {
                // Passing null unsubscribes and disposes the held feature and leaves _log null.
                // After that the upload methods return null or false.
                Update(null);
            }
            catch (Exception ex)
            {
                Logger.WriteLineError(string.Format("LogService Dispose Error:{0}", ex));
            }
        }
        /// <summary>
        /// Serializes WriteLogFromFlutter calls; no other member takes this lock.
        /// </summary>
        private readonly object _flutterLocker = new object();
        public FISResultInfoDTO WriteLogFromFlutter(FISLogEventArgs fisLogEventArgs)
        {
            lock (_flutterLocker)
            {
                try
                {
                    if (fisLogEventArgs == null)
                    {
                        Logger.WriteLineError("WriteLogFromFlutter Fail,Arg is null");
                        return new FISResultInfoDTO() { IsSuccess = false, FailMessage = "WriteLogFromFlutter Fail,Arg is null" };
                    }
                    var msg = "Flutter WriteLog:" + fisLogEventArgs.Msg;
                    // Maps the Flutter category to a logger level; every message carries a prefix
                    // so it can be told apart from native log lines.
                    switch (fisLogEventArgs.LogType)
                    {
                        case FISDeviceLogCategory.Exception:
                            Logger.WriteLineError(msg);
                            break;

                        case FISDeviceLogCategory.Warning:
                            Logger.WriteLineWarn(msg);
                            break;

                        case FISDeviceLogCategory.Info:
                        // Unrecognised categories fall through to info level rather than failing.
                        default:
                            Logger.WriteLineInfo(msg);
                            break;
                    }

                    // Success means only that the line was handed to the logger; exceptions come
                    // back as a failed result carrying the message instead of being thrown.
                    return new FISResultInfoDTO() { IsSuccess = true };
                }
                catch (Exception e)
                {
                    var msg = string.Format("Flutter WriteLog Error:{0}", e);
                    Logger.WriteLineError(msg);

                    return new FISResultInfoDTO() { IsSuccess = false, FailMessage = msg };
                }
            }
        }
    }
}
