// Stand-in for the vCloud terminal SDK (Alsaren.vCloud.Common.FIS.Teaching): the teaching feature (old server); students log in
// at the in-process vCloudStandInServer and captures are uploaded into it.
using System;
using System.Collections.Generic;
using System.Linq;
using FISLib.Remedical;
using FISLib.Teaching;
using Alsaren.vCloud.Common.FIS.Remedicals;

namespace Alsaren.vCloud.Common.FIS.Teaching
{
    /// <summary>
    /// 学生账号状态（与FISStudentAccountState成员顺序一致）
    /// </summary>
    public enum StudentAccountState
    {
        Null,
        Logon,
        LogonFailed,
        Logoff
    }

    /// <summary>
    /// 教学采集数据
    /// </summary>
    public class CaptureData : UploadData
    {
        internal CaptureData(string filePath, UploadStatus status) : base(filePath, status)
        {
        }
    }

    public class CaptureDataChangedArgs : EventArgs
    {
        public CaptureDataChangedArgs(FISVidDataChangedType changeType, CaptureData captureData)
        {
            ChangeType = changeType;
            CaptureData = captureData;
        }

        public FISVidDataChangedType ChangeType { get; }

        public CaptureData CaptureData { get; }
    }

    /// <summary>
    /// 教学功能
    /// </summary>
    public interface ITeaching : IDisposable
    {
        event EventHandler<CaptureDataChangedArgs> CaptureDataChanged;

        event EventHandler<StudentAccountState> StudentAccountStateChanged;

        string StudentId { get; }

        string StudentName { get; }

        FISStudentAccountState StudentLogin(string accountName, string password);

        void StudentLogOff();

        string GetUniqueCode();

        CaptureData CreateCaptureData(string filePath, FISUploadStatus status);

        void UploadCaptureData(CaptureData captureData);

        IEnumerable<CaptureData> GetCaptureDatas();
    }

    internal class TeachingFeature : TerminalFeature, ITeaching
    {
        private readonly List<CaptureData> _captureDatas = new List<CaptureData>();
        private vCloudStandInServer.Student _student;

        public TeachingFeature(vCloudTerminalBase terminal) : base(terminal, TerminalFeatureType.Teaching)
        {
        }

        public event EventHandler<CaptureDataChangedArgs> CaptureDataChanged;

        public event EventHandler<StudentAccountState> StudentAccountStateChanged;

        public string StudentId => _student?.Id;

        public string StudentName => _student?.Name;

        public FISStudentAccountState StudentLogin(string accountName, string password)
        {
            _student = IsDisposed ? null : vCloudStandInServer.Instance.StudentLogin(accountName, password);
            var state = _student != null ? StudentAccountState.Logon : StudentAccountState.LogonFailed;
            StudentAccountStateChanged?.Invoke(this, state);
            return (FISStudentAccountState)state;
        }

        public void StudentLogOff()
        {
            if (_student != null)
            {
                _student = null;
                StudentAccountStateChanged?.Invoke(this, StudentAccountState.Logoff);
            }
        }

        public string GetUniqueCode()
        {
            return Terminal.DeviceCode;
        }

        public CaptureData CreateCaptureData(string filePath, FISUploadStatus status)
        {
            var captureData = new CaptureData(filePath, (UploadStatus)status);
            captureData.Changed += OnCaptureDataChanged;
            lock (_captureDatas)
            {
                _captureDatas.Add(captureData);
            }
            CaptureDataChanged?.Invoke(this, new CaptureDataChangedArgs(FISVidDataChangedType.Add, captureData));
            return captureData;
        }

        /// <summary>
        /// 上传到当前学生（未登录学生时为终端）名下
        /// </summary>
        public void UploadCaptureData(CaptureData captureData)
        {
            var owner = _student?.Id ?? Terminal.UniqueId;
            if (captureData != null && captureData.Upload(bytes => !IsDisposed && vCloudStandInServer.Instance.IsLogon(Terminal)
                && vCloudStandInServer.Instance.StoreFile(owner, System.IO.Path.GetFileName(captureData.VidFilePath), bytes) != null))
            {
                lock (_captureDatas)
                {
                    _captureDatas.Remove(captureData);
                }
            }
        }

        public IEnumerable<CaptureData> GetCaptureDatas()
        {
            lock (_captureDatas)
            {
                return _captureDatas.ToList();
            }
        }

        private void OnCaptureDataChanged(object sender, FISVidDataChangedType changeType)
        {
            var captureData = (CaptureData)sender;
            if (changeType == FISVidDataChangedType.Delete)
            {
                captureData.Changed -= OnCaptureDataChanged;
                lock (_captureDatas)
                {
                    _captureDatas.Remove(captureData);
                }
            }
            CaptureDataChanged?.Invoke(this, new CaptureDataChangedArgs(changeType, captureData));
        }
    }
}
