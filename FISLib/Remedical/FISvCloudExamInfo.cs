/*
 * Bundles a remote exam's patient details, its id pairing between machine and server, and whether
 * the exam record is finished; Unfinished is the zero value and so the default.
 */
namespace FISLib.Remedical
{
    /// <summary>
    /// vCloud检查记录的状态
    /// </summary>
    public enum FISExamRecordStatus
    {
        Unfinished,
        Finished,
    }

    /// <summary>
    /// vCloud上的检查
    /// </summary>
    public class FISvCloudExamInfo
    {
        public FISPatientScanInfo PatientScanInfo { get; set; }

        public FISExamPairInfo ExamPairInfo { get; set; }

        public FISExamRecordStatus RecordStatus { get; set; }

        public FISvCloudExamInfo()
        {
        }

        public FISvCloudExamInfo(FISPatientScanInfo patientScanInfo, FISExamPairInfo examPairInfo, FISExamRecordStatus recordStatus)
        {
            PatientScanInfo = patientScanInfo;
            ExamPairInfo = examPairInfo;
            RecordStatus = recordStatus;
        }
    }
}
