/*
 * Contract for sending scan data, exam pairings and reports to the remote medical server and
 * reading exams and report images back. FISScanDataChanged reports scan data changes as FISVidData
 * items, and report uploads return nothing, giving their result through
 * FISUploadReportResultChanged instead.
 */
using System;
using System.Collections.Generic;
using FISLib.FailedReport;
using FISLib.Vid;

namespace FISLib.Remedical
{
    /// <summary>
    /// 远程医疗服务：上传扫描数据、vCloud检查、报告
    /// </summary>
    public interface IRemedicalService : IService, IDisposable
    {
        /// <summary>
        /// 扫描数据变化（非JsonRpc模式）
        /// </summary>
        event EventHandler<FISVidDataChangedEventArgs> FISScanDataChanged;

        /// <summary>
        /// 报告上传结果（非JsonRpc模式）
        /// </summary>
        event EventHandler<FISUploadReportResultEventArgs> FISUploadReportResultChanged;

        /// <summary>
        /// 上传扫描数据
        /// </summary>
        /// <returns>扫描数据Id，失败返回null</returns>
        string UploadScanData(string patientId, string examId, string workOrderId, string filePath, FISVidType fisVidType, string description, FISPatientScanInfo fisPatientInfo, string examRecordId = null, FISMeasuredResults fisMeasuredResults = null, FISCommentResults fisCommentResult = null, bool isScreenShotVersion = false);

        /// <summary>
        /// ReUploadScanData and DeleteScanData identify items by file path, their ById counterparts
        /// by FISVidData id; both re-upload methods take many items at once.
        /// </summary>
        void ReUploadScanData(IEnumerable<string> fisVidDataFilePathList);

        void ReUploadScanDataByIds(IEnumerable<string> fisVidDataIds);

        void DeleteScanData(string vidDataFilePath);

        void DeleteScanDataById(string fisVidDataId);

        /// <summary>
        /// 获取未上传成功的扫描数据
        /// </summary>
        IEnumerable<FISVidData> LoadFailedScanDatas();

        void ClearExamRecorderCache();

        bool FinishvCloudExam(string examId);

        List<FISvCloudExamInfo> GetvCloudExamList();

        FISvCloudExamInfo GetvCloudExamInfo(string examRecordId);

        string GetCollcetingRecordCode();

        bool UpdateExamPairInfo(List<FISExamPairInfo> fisExamPairInfos);

        List<FISReportImageInfo> GetReportImages(string patientId, string examId);

        /// <summary>
        /// 上传报告，结果通过UploadReportResultChanged通知
        /// </summary>
        void UploadReportData(FISReportInfoDTO fisReportInfoDTO);
    }
}
