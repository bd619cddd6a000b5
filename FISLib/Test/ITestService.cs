/*
 * Drives a vCloud service test. CreateVCloudService sets the test up and returns the test item
 * ids, and Excute runs it. TestStatusChanged reports each item and TestFinished reports the end.
 * While it runs, the current item can be skipped or retried and the whole test stopped. Test is a
 * separate one-off check of host, port and account that returns a FISDeviceTestResult.
 */
using System;
using System.Collections.Generic;

namespace FISLib.Test
{
    /// <summary>
    /// vCloud测试服务
    /// </summary>
    public interface ITestService : IService, IDisposable
    {
        /// <summary>
        /// 测试项状态变化（非JsonRpc模式）
        /// </summary>
        event EventHandler<FISVCloudServiceTestResult> TestStatusChanged;

        /// <summary>
        /// 测试结束（非JsonRpc模式）
        /// </summary>
        event EventHandler TestFinished;

        /// <summary>
        /// 创建vCloud测试，返回测试项Id
        /// </summary>
        IEnumerable<string> CreateVCloudService(string vCloudServer, int vCloudPort, string currentUSVersion, string workingFolder, int screenWidth, int screenHeight, string deviceType);

        void Excute(bool enableRemedicalService, bool enableLiveUsService, string terminalName = null);

        void CloseVCloudService();

        void SkipCurrentItemTest();

        void Retry();

        void StopTest();

        FISDeviceTestResult Test(string host, int port, string account, string password);
    }
}
