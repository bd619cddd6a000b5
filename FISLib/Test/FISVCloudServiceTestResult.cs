/*
 * Describes the state and outcome of one vCloud service test item. A result pairs the item's id
 * with a status and, on failure, an error message plus a parameter for that message.
 */
namespace FISLib.Test
{
    /// <summary>
    /// vCloud服务测试项状态
    /// </summary>
    public enum FISVCloudServiceTestStatus
    {
        Waiting,
        Testing,
        Passed,
        Failed,
        Skipped,
    }

    /// <summary>
    /// vCloud服务测试项结果
    /// </summary>
    public class FISVCloudServiceTestResult
    {
        public string TestItemId { get; set; }

        public FISVCloudServiceTestStatus Status { get; set; }

        public string ErrorMessage { get; set; }

        /// <summary>
        /// 错误信息的参数
        /// </summary>
        public string MessageParam { get; set; }

        /// <summary>
        /// Leaves the strings null and Status at Waiting, the first FISVCloudServiceTestStatus
        /// member.
        /// </summary>
        public FISVCloudServiceTestResult()
        {
        }

        public FISVCloudServiceTestResult(string testItemId, FISVCloudServiceTestStatus status, string errorMessage, string messageParam)
        {
            TestItemId = testItemId;
            Status = status;
            ErrorMessage = errorMessage;
            MessageParam = messageParam;
        }
    }
}
