/*
 * Holds the id and name of the logged-in student; the parameterless constructor leaves both null,
 * to be filled through the setters.
 */
namespace FISLib.Teaching
{
    /// <summary>
    /// 当前登录的学生
    /// </summary>
    public class FISStudentInfo
    {
        public string StudentId { get; set; }

        public string StudentName { get; set; }

        public FISStudentInfo()
        {
        }

        public FISStudentInfo(string studentId, string studentName)
        {
            StudentId = studentId;
            StudentName = studentName;
        }
    }
}
