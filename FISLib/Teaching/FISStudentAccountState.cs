/*
 * Student account states; an unset value reads as Null, the first member.
 */
namespace FISLib.Teaching
{
    /// <summary>
    /// 学生账号状态
    /// </summary>
    public enum FISStudentAccountState
    {
        Null,
        Logon,
        LogonFailed,
        Logoff,
    }
}
