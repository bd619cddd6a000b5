// Stand-in for the vCloud terminal SDK (Alsaren.vCloud.Common.FIS.Remedicals): upload data, patient/exam records and report DTOs
// exchanged with the in-process vCloudStandInServer.
using System;
using System.Collections.Generic;
using System.IO;
using FISLib.Remedical;
using FISLib.Vid;
using WingInterfaceLibrary.DTO.Comment;
using WingInterfaceLibrary.DTO.Measure;
using WingInterfaceLibrary.Enum;

namespace Alsaren.vCloud.Common.FIS.Remedicals
{
    /// <summary>
    /// 上传状态（与FISUploadStatus成员顺序一致）
    /// </summary>
    public enum UploadStatus
    {
        NotStarted,
        Created,
        Prepared,
        Waiting,
        Uploading,
        Uploaded,
        Failed,
        Old
    }

    /// <summary>
    /// 待上传的数据（扫描数据、采集数据）：状态每次变化都通知所属功能
    /// </summary>
    public abstract class UploadData
    {
        private UploadStatus _status;

        protected UploadData(string vidFilePath, UploadStatus status)
        {
            Id = Guid.NewGuid().ToString("N");
            VidFilePath = vidFilePath;
            _status = status;
        }

        public string Id { get; }

        public string VidFilePath { get; }

        public FISUploadStatus Status => (FISUploadStatus)_status;

        internal UploadStatus UploadStatus => _status;

        internal event EventHandler<FISVidDataChangedType> Changed;

        public void ForceUpdateStaus(UploadStatus status)
        {
            SetStatus(status);
        }

        public void Delete()
        {
            Changed?.Invoke(this, FISVidDataChangedType.Delete);
        }

        internal void SetStatus(UploadStatus status)
        {
            _status = status;
            Changed?.Invoke(this, FISVidDataChangedType.Update);
        }

        /// <summary>
        /// 读取文件交给store保存，状态从Uploading到Uploaded；文件不存在或store失败则为Failed
        /// </summary>
        internal bool Upload(Func<byte[], bool> store)
        {
            SetStatus(UploadStatus.Uploading);
            var ok = false;
            try
            {
                ok = File.Exists(VidFilePath) && store(File.ReadAllBytes(VidFilePath));
            }
            catch (IOException)
            {
                ok = false;
            }
            SetStatus(ok ? UploadStatus.Uploaded : UploadStatus.Failed);
            return ok;
        }
    }

    /// <summary>
    /// 远程医疗扫描数据
    /// </summary>
    public class ScanData : UploadData
    {
        internal ScanData(string patientId, string examId, string workOrderId, string filePath, FISVidType vidType, string description, PatientScanInfo patientInfo, UploadStatus status)
            : base(filePath, status)
        {
            PatientId = patientId;
            ExamId = examId;
            WorkOrderId = workOrderId;
            VidType = vidType;
            Description = description;
            PatientInfo = patientInfo;
        }

        public string PatientId { get; }

        public string ExamId { get; }

        public string WorkOrderId { get; }

        public FISVidType VidType { get; }

        public string Description { get; }

        public PatientScanInfo PatientInfo { get; }

        public vCloudExamRecord ExamRecord { get; internal set; }

        public bool IsConsultation { get; internal set; }

        public MeasuredResultsDTO MeasuredResults { get; internal set; }

        public ScanImageDTO CommentResults { get; internal set; }

        public bool IsScreenShotVersion { get; internal set; }
    }

    public class ScanDataChangedEventArgs : EventArgs
    {
        public ScanDataChangedEventArgs(FISVidDataChangedType changeType, ScanData scanData)
        {
            ChangeType = changeType;
            ScanData = scanData;
        }

        public FISVidDataChangedType ChangeType { get; }

        public ScanData ScanData { get; }
    }

    public class UploadReportResultEventArgs : EventArgs
    {
        public UploadReportResultEventArgs(bool isSuccess, string reportId, string examId)
        {
            IsSuccess = isSuccess;
            ReportId = reportId;
            ExamId = examId;
        }

        public bool IsSuccess { get; }

        public string ReportId { get; }

        public string ExamId { get; }
    }

    /// <summary>
    /// 扫描数据归档的vCloud检查记录
    /// </summary>
    public class vCloudExamRecord
    {
        public vCloudExamRecord(string recordCode, string examId, string workOrderId)
        {
            RecordCode = recordCode;
            ExamId = examId;
            WorkOrderId = workOrderId;
        }

        public string RecordCode { get; }

        public string ExamId { get; }

        public string WorkOrderId { get; }
    }

    /// <summary>
    /// vCloud检查信息
    /// </summary>
    public class vCloudExamInfo
    {
        public vCloudExamInfo()
        {
        }

        public vCloudExamInfo(PatientScanInfo patientScanInfo, ExamPairInfo examPairInfo, FISExamRecordStatus recordStatus)
        {
            PatientScanInfo = patientScanInfo;
            ExamPairInfo = examPairInfo;
            RecordStatus = recordStatus;
        }

        public PatientScanInfo PatientScanInfo { get; set; }

        public ExamPairInfo ExamPairInfo { get; set; }

        public FISExamRecordStatus RecordStatus { get; set; }
    }

    /// <summary>
    /// 超声机与服务器检查编号对应关系
    /// </summary>
    public class ExamPairInfo
    {
        public ExamPairInfo()
        {
        }

        public ExamPairInfo(string examIdInUSMachine, string patientIdInUSMachine, string examIdInServer, string patientIdInServer)
        {
            ExamIdInUSMachine = examIdInUSMachine;
            PatientIdInUSMachine = patientIdInUSMachine;
            ExamIdInServer = examIdInServer;
            PatientIdInServer = patientIdInServer;
        }

        public string ExamIdInUSMachine { get; set; }

        public string PatientIdInUSMachine { get; set; }

        public string ExamIdInServer { get; set; }

        public string PatientIdInServer { get; set; }
    }

    /// <summary>
    /// 超声机与服务器病人编号对应关系
    /// </summary>
    public class PatientPairInfo
    {
        public PatientPairInfo()
        {
        }

        public PatientPairInfo(string patientIdInUSMachine, string patientIdInServer)
        {
            PatientIdInUSMachine = patientIdInUSMachine;
            PatientIdInServer = patientIdInServer;
        }

        public string PatientIdInUSMachine { get; set; }

        public string PatientIdInServer { get; set; }
    }

    /// <summary>
    /// 报告图像
    /// </summary>
    public class ReportImageInfo
    {
        public ReportImageInfo(List<string> reportImages, string shareUrl)
        {
            ReportImages = reportImages;
            ShareUrl = shareUrl;
        }

        public List<string> ReportImages { get; }

        public string ShareUrl { get; }
    }

    /// <summary>
    /// 上传的报告
    /// </summary>
    public class ReportInfoDTO
    {
        public ReportInfoDTO(string patientId, string examId, string reportId, string pdfFilePath, string jsonFilePath, string organ, string reportType, string languageCode, PatientScanInfo patientInfo)
        {
            PatientId = patientId;
            ExamId = examId;
            ReportId = reportId;
            PdfFilePath = pdfFilePath;
            JsonFilePath = jsonFilePath;
            Organ = organ;
            ReportType = reportType;
            LanguageCode = languageCode;
            PatientInfo = patientInfo;
        }

        public string PatientId { get; }

        public string ExamId { get; }

        public string ReportId { get; }

        public string PdfFilePath { get; }

        public string JsonFilePath { get; }

        public string Organ { get; }

        public string ReportType { get; }

        public string LanguageCode { get; }

        public PatientScanInfo PatientInfo { get; }
    }

    /// <summary>
    /// 病人扫描信息
    /// </summary>
    public class PatientScanInfo
    {
        public string PatientId { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Phone { get; set; }

        public string IdentityCard { get; set; }

        public string InsuranceCode { get; set; }

        public DateTime? Birthday { get; set; }

        public bool? IsMale { get; set; }

        public double? Height { get; set; }

        public double? Weight { get; set; }

        public DateTime CreateTime { get; set; }

        public int? Age { get; set; }

        public AgeUnitsEnum? AgeUnit { get; set; }

        public int? AgeYears { get; set; }

        public int? AgeMonths { get; set; }

        public int? AgeWeeks { get; set; }

        public int? AgeDays { get; set; }

        public string Operator { get; set; }

        public string AttendingDoctor { get; set; }

        public string RefDr { get; set; }

        public PatientOBScanInfo PatientObInfo { get; set; }

        public PatientGYNScanInfo PatientGynInfo { get; set; }

        public PatientURScanInfo PatientUrInfo { get; set; }

        public PatientHeartInfo PatientHeartInfo { get; set; }

        public AnimalDetail AnimalDetail { get; set; }

        public DateTime? ExamTime { get; set; }
    }

    public class PatientHeartInfo
    {
        public int? HighPR { get; set; }

        public int? LowPR { get; set; }

        public int? HR { get; set; }
    }

    public class PatientOBScanInfo
    {
        public int? FetusNumber { get; set; }

        public double? BBT { get; set; }

        public DateTime? EstimateDueDate { get; set; }

        public string GestationalAge { get; set; }

        public int? GestationalAgeOrigin { get; set; }

        public GestationalAgeOriginEnum? GestationalAgeOriginEnum { get; set; }

        public int? AB { get; set; }

        public int? Ectopic { get; set; }

        public int? Gravida { get; set; }

        public DateTime? LMP { get; set; }

        public int? Para { get; set; }

        public DateTime? LastExamDate { get; set; }

        public DateTime? IVF { get; set; }

        public string LGA { get; set; }

        public string OospermForm { get; set; }
    }

    public class PatientGYNScanInfo
    {
        public int? AB { get; set; }

        public int? Ectopic { get; set; }

        public int? Gravida { get; set; }

        public DateTime? LMP { get; set; }

        public int? Para { get; set; }
    }

    public class PatientURScanInfo
    {
        public double? PPSACoefficient { get; set; }

        public double? PSA { get; set; }
    }

    public class AnimalDetail
    {
        public string Species { get; set; }

        public AnimalSpeciesEnum? SpeciesEnum { get; set; }

        public string Owner { get; set; }

        public string Breed { get; set; }
    }
}
