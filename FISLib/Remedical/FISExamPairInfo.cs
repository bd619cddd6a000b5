/*
 * Links an exam and patient as identified on the ultrasound machine to the same exam and patient
 * on the server, all held as strings.
 */
namespace FISLib.Remedical
{
    /// <summary>
    /// 超声机上的检查与服务器上的检查的对应关系
    /// </summary>
    public class FISExamPairInfo
    {
        public string ExamIdInUSMachine { get; set; }

        public string PatientIdInUSMachine { get; set; }

        public string ExamIdInServer { get; set; }

        public string PatientIdInServer { get; set; }

        /// <summary>
        /// Leaves all four ids null for callers that set them afterwards.
        /// </summary>
        public FISExamPairInfo()
        {
        }

        public FISExamPairInfo(string examIdInUSMachine, string patientIdInUSMachine, string examIdInServer, string patientIdInServer)
        {
            ExamIdInUSMachine = examIdInUSMachine;
            PatientIdInUSMachine = patientIdInUSMachine;
            ExamIdInServer = examIdInServer;
            PatientIdInServer = patientIdInServer;
        }
    }
}
