/*
 * Outcomes of a device-to-vCloud test; an unset value reads as Success, the first member.
 */
namespace FISLib.Test
{
    /// <summary>
    /// 设备连接vCloud的测试结果
    /// </summary>
    public enum FISDeviceTestResult
    {
        Success,
        ConnectFail,
        LoginFail,
    }
}
