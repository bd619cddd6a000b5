/*
 * Event payload reporting whether a report upload succeeded, together with the report and exam ids
 * it concerns.
 */
using System;

namespace FISLib.FailedReport
{
    /// <summary>
    /// 报告上传结果（上传失败时IsSuccess为false）
    /// </summary>
    public class FISUploadReportResultEventArgs : EventArgs
    {
        public bool IsSuccess { get; set; }

        public string ReportId { get; set; }

        public string ExamId { get; set; }

        /// <summary>
        /// Leaves IsSuccess false, so an unfilled instance reads as a failed upload.
        /// </summary>
        public FISUploadReportResultEventArgs()
        {
        }

        public FISUploadReportResultEventArgs(bool isSuccess, string reportId, string examId)
        {
            IsSuccess = isSuccess;
            ReportId = reportId;
            ExamId = examId;
        }
    }
}
