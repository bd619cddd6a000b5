/*
 * Result of a service call: a success flag, plus a failure message and a numeric error code for
 * callers to inspect.
 */
namespace FISLib.Consultation
{
    /// <summary>
    /// 操作结果
    /// </summary>
    public class FISResultInfoDTO
    {
        public bool IsSuccess { get; set; }

        public string FailMessage { get; set; }

        public int ErrorCode { get; set; }
    }
}
