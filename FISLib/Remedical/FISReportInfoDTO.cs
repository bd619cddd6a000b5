/*
 * Describes a report to upload by the paths of its PDF and JSON files, not their contents, plus
 * ids, organ, type, language and full patient details.
 */
namespace FISLib.Remedical
{
    /// <summary>
    /// 上传的报告
    /// </summary>
    public class FISReportInfoDTO
    {
        public string PatientId { get; set; }

        public string ExamId { get; set; }

        public string ReportId { get; set; }

        public string PdfFilePath { get; set; }

        public string JsonFilePath { get; set; }

        public string Organ { get; set; }

        public string ReportType { get; set; }

        public string LanguageCode { get; set; }

        public FISPatientScanInfo PatientInfo { get; set; }
    }
}
