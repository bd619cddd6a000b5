using System;
using System.Collections.Generic;
using FISLib.Consultation;

namespace FISLib.Log
{
    /// <summary>
    /// 日志服务：日志上传规则、上传日志文件、写入Flutter日志
    /// </summary>
    public interface ILogService : IService, IDisposable
    {
        /// <summary>
        /// 获取日志上传规则，失败返回null
        /// </summary>
        FISUploadLogRule GetUploadLogRule();

        /// <summary>
        /// 上传日志文件（文件名为yyyyMMddHHmmss）
        /// </summary>
        bool UploadLogFiles(IEnumerable<string> logPaths);

        /// <summary>
        /// 把Flutter的日志写入FIS日志
        /// </summary>
        FISResultInfoDTO WriteLogFromFlutter(FISLogEventArgs fisLogEventArgs);
    }
}
