// Stand-in for the vCloud terminal SDK (Alsaren.vCloud.Common.FIS.Remedicals): the remote medical feature of the old (IRemedical)
// and new (IRemedicalV2) server; uploads read the file into the in-process vCloudStandInServer, which files them under exam records.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FISLib.Remedical;
using FISLib.Vid;
using WingInterfaceLibrary.DTO.Comment;
using WingInterfaceLibrary.DTO.Measure;

namespace Alsaren.vCloud.Common.FIS.Remedicals
{
    /// <summary>
    /// 旧服务器远程医疗功能
    /// </summary>
    public interface IRemedical : IDisposable
    {
        event EventHandler<ScanDataChangedEventArgs> ScanDataChanged;

        ScanData CreateScanData(string examId, string workOrderId, string filePath, FISVidType vidType, string description, PatientScanInfo patientInfo, UploadStatus status);

        void UploadScanData(ScanData scanData);

        IEnumerable<ScanData> GetScanDatas();

        void ClearExamRecorderCache();

        IEnumerable<ReportImageInfo> GetReportImagesByPatientId(string patientId);
    }

    /// <summary>
    /// 新服务器远程医疗功能
    /// </summary>
    public interface IRemedicalV2 : IDisposable
    {
        event EventHandler<ScanDataChangedEventArgs> ScanDataChanged;

        event EventHandler<UploadReportResultEventArgs> UploadReportResultChanged;

        ScanData CreateScanData(string patientId, string examId, string workOrderId, string filePath, FISVidType vidType, string description, PatientScanInfo patientInfo, UploadStatus status,
            MeasuredResultsDTO measuredResults, ScanImageDTO commentResults, bool isScreenShotVersion);

        ScanData CreateScanData(string patientId, vCloudExamRecord examRecord, string filePath, FISVidType vidType, string description, PatientScanInfo patientInfo, UploadStatus status,
            MeasuredResultsDTO measuredResults, ScanImageDTO commentResults, bool isScreenShotVersion, bool isConsultation);

        void UploadScanData(ScanData scanData);

        IEnumerable<ScanData> GetScanDatas();

        void ClearExamRecorderCache();

        bool FinishvCloudExam(string examId);

        IEnumerable<vCloudExamInfo> GetvCloudExamList();

        vCloudExamInfo GetvCloudExamInfo(string examRecordId);

        string GetCollcetingRecordCode();

        bool UpdateExamPairInfo(List<ExamPairInfo> examPairInfos);

        IEnumerable<ReportImageInfo> GetReportImagesByExamId(string examId);

        void UploadReport(ReportInfoDTO reportInfo);
    }

    /// <summary>
    /// 远程医疗功能（新旧服务器共用）
    /// </summary>
    internal class RemedicalFeature : TerminalFeature, IRemedical, IRemedicalV2
    {
        private readonly List<ScanData> _scanDatas = new List<ScanData>();
        private string _collectingRecordCode;
        private string _collectingExamId;

        public RemedicalFeature(vCloudTerminalBase terminal) : base(terminal, TerminalFeatureType.Remedical)
        {
        }

        public event EventHandler<ScanDataChangedEventArgs> ScanDataChanged;

        public event EventHandler<UploadReportResultEventArgs> UploadReportResultChanged;

        private vCloudStandInServer Server => vCloudStandInServer.Instance;

        public ScanData CreateScanData(string examId, string workOrderId, string filePath, FISVidType vidType, string description, PatientScanInfo patientInfo, UploadStatus status)
        {
            return AddScanData(new ScanData(patientInfo?.PatientId, examId, workOrderId, filePath, vidType, description, patientInfo, status));
        }

        public ScanData CreateScanData(string patientId, string examId, string workOrderId, string filePath, FISVidType vidType, string description, PatientScanInfo patientInfo, UploadStatus status,
            MeasuredResultsDTO measuredResults, ScanImageDTO commentResults, bool isScreenShotVersion)
        {
            return AddScanData(new ScanData(patientId, examId, workOrderId, filePath, vidType, description, patientInfo, status)
            {
                MeasuredResults = measuredResults,
                CommentResults = commentResults,
                IsScreenShotVersion = isScreenShotVersion
            });
        }

        public ScanData CreateScanData(string patientId, vCloudExamRecord examRecord, string filePath, FISVidType vidType, string description, PatientScanInfo patientInfo, UploadStatus status,
            MeasuredResultsDTO measuredResults, ScanImageDTO commentResults, bool isScreenShotVersion, bool isConsultation)
        {
            return AddScanData(new ScanData(patientId, examRecord?.ExamId, examRecord?.WorkOrderId, filePath, vidType, description, patientInfo, status)
            {
                ExamRecord = examRecord,
                IsConsultation = isConsultation,
                MeasuredResults = measuredResults,
                CommentResults = commentResults,
                IsScreenShotVersion = isScreenShotVersion
            });
        }

        public void UploadScanData(ScanData scanData)
        {
            if (scanData == null)
            {
                return;
            }
            if (scanData.Upload(bytes => !IsDisposed && Server.StoreScanData(Terminal, scanData, GetRecordCode(scanData), bytes)))
            {
                lock (_scanDatas)
                {
                    _scanDatas.Remove(scanData);
                }
            }
        }

        public IEnumerable<ScanData> GetScanDatas()
        {
            lock (_scanDatas)
            {
                return _scanDatas.Where(d => d.UploadStatus != UploadStatus.Uploaded).ToList();
            }
        }

        public void ClearExamRecorderCache()
        {
            _collectingRecordCode = null;
            _collectingExamId = null;
        }

        public bool FinishvCloudExam(string examId)
        {
            var finished = Server.FinishExam(Terminal.UniqueId, examId);
            if (finished != null && finished == _collectingRecordCode)
            {
                ClearExamRecorderCache();
            }
            return finished != null;
        }

        public IEnumerable<vCloudExamInfo> GetvCloudExamList()
        {
            return Server.GetExams(Terminal.UniqueId, null);
        }

        public vCloudExamInfo GetvCloudExamInfo(string examRecordId)
        {
            return Server.GetExams(Terminal.UniqueId, examRecordId).FirstOrDefault();
        }

        public string GetCollcetingRecordCode()
        {
            return _collectingRecordCode;
        }

        public bool UpdateExamPairInfo(List<ExamPairInfo> examPairInfos)
        {
            return Server.UpdateExamPairs(Terminal.UniqueId, examPairInfos);
        }

        public IEnumerable<ReportImageInfo> GetReportImagesByExamId(string examId)
        {
            return Server.GetReportImages(Terminal, null, examId);
        }

        public IEnumerable<ReportImageInfo> GetReportImagesByPatientId(string patientId)
        {
            return Server.GetReportImages(Terminal, patientId, null);
        }

        public void UploadReport(ReportInfoDTO reportInfo)
        {
            var isSuccess = reportInfo != null && !IsDisposed && Server.StoreReport(Terminal.UniqueId, reportInfo);
            UploadReportResultChanged?.Invoke(this, new UploadReportResultEventArgs(isSuccess, reportInfo?.ReportId, reportInfo?.ExamId));
        }

        public override void Dispose()
        {
            base.Dispose();
            ClearExamRecorderCache();
        }

        /// <summary>
        /// 扫描数据所归档的检查记录：指定的记录、正在采集的同一检查的记录或新记录
        /// </summary>
        private string GetRecordCode(ScanData scanData)
        {
            if (!string.IsNullOrEmpty(scanData.ExamRecord?.RecordCode))
            {
                return scanData.ExamRecord.RecordCode;
            }
            lock (_scanDatas)
            {
                if (_collectingRecordCode == null || _collectingExamId != scanData.ExamId)
                {
                    _collectingRecordCode = Server.NewRecordCode();
                    _collectingExamId = scanData.ExamId;
                }
                return _collectingRecordCode;
            }
        }

        private ScanData AddScanData(ScanData scanData)
        {
            if (!File.Exists(scanData.VidFilePath))
            {
                return null;
            }
            scanData.Changed += OnScanDataChanged;
            lock (_scanDatas)
            {
                _scanDatas.Add(scanData);
            }
            ScanDataChanged?.Invoke(this, new ScanDataChangedEventArgs(FISVidDataChangedType.Add, scanData));
            return scanData;
        }

        private void OnScanDataChanged(object sender, FISVidDataChangedType changeType)
        {
            var scanData = (ScanData)sender;
            if (changeType == FISVidDataChangedType.Delete)
            {
                scanData.Changed -= OnScanDataChanged;
                lock (_scanDatas)
                {
                    _scanDatas.Remove(scanData);
                }
            }
            ScanDataChanged?.Invoke(this, new ScanDataChangedEventArgs(changeType, scanData));
        }
    }
}
