/*
 * Declares the teaching operations. A student logs in and gets back an account state, or logs off.
 * Captured data files are uploaded one at a time with a status, re-uploaded as a batch of paths,
 * or deleted by path. The current student can be read back as a FISStudentInfo. Two events report
 * account-state and capture-data changes to in-process callers.
 */
using System;
using System.Collections.Generic;
using FISLib.Remedical;

namespace FISLib.Teaching
{
    /// <summary>
    /// 教学服务：学生登录、上传采集数据
    /// </summary>
    public interface ITeachingService : IService, IDisposable
    {
        /// <summary>
        /// 学生账号状态变化（非JsonRpc模式）
        /// </summary>
        event EventHandler<FISStudentAccountState> StudentAccountStateChanged;

        /// <summary>
        /// 采集数据变化（非JsonRpc模式）
        /// </summary>
        event EventHandler<FISVidDataChangedEventArgs> CaptureDataChanged;

        FISStudentAccountState StudentLogin(string accountName, string password);

        void StudentLogOff();

        void UploadCaptureData(string filePath, FISUploadStatus status);

        void ReUploadCaptureData(IEnumerable<string> captureDataFilePathList);

        string GetUniqueCode();

        FISStudentInfo GetCurrentStudentInfo();

        void DeleteCaptureData(string filePath);
    }
}
