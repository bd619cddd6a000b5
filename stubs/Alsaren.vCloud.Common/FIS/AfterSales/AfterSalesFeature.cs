// Stand-in for the vCloud terminal SDK (Alsaren.vCloud.Common.FIS.AfterSales and .AfterSales.Model): the after-sales remote maintenance
// feature of the old (IAfterSales) and new (IAfterSalesV2) server; files go to/come from the in-process vCloudStandInServer by file token,
// and the remote side's master/process/maintenance events come from its public methods.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using FISLib.AfterSales;
using Alsaren.vCloud.Common.FIS.AfterSales.Model;
using Alsaren.vCloud.Common.FIS.Engines;
using Alsaren.vCloud.Protocol.Messages.Client.AfterSales;

namespace Alsaren.vCloud.Common.FIS.AfterSales.Model
{
    /// <summary>
    /// 远程维护附加参数
    /// </summary>
    public class AdditionParameter
    {
        public string Name { get; set; }

        public string TypeName { get; set; }

        public string Value { get; set; }
    }

    /// <summary>
    /// 远程维护主控（工程师）
    /// </summary>
    public class MasterInfo
    {
        public string UserId { get; set; }

        public string UserName { get; set; }
    }

    /// <summary>
    /// 远程维护进度
    /// </summary>
    public class ProcessInfo
    {
        public double Percent { get; set; }

        public FISProcessStatus Status { get; set; }

        public FISProcessDetailType DetailType { get; set; }
    }

    /// <summary>
    /// 远程维护请求
    /// </summary>
    public class RemoteMaintenanceInfo
    {
        public FISRemoteMaintenanceType RemoteMaintenanceType { get; set; }

        public string SenderId { get; set; }

        public List<AdditionParameter> Parameters { get; set; } = new List<AdditionParameter>();
    }
}

namespace Alsaren.vCloud.Common.FIS.AfterSales
{
    /// <summary>
    /// 旧服务器售后功能
    /// </summary>
    public interface IAfterSales : IDisposable
    {
        event EventHandler<MasterInfo> MasterChanged;

        event EventHandler<ProcessInfo> ProcessChanged;

        event EventHandler<RemoteMaintenanceInfo> RemoteMaintenanceEvent;

        event EventHandler RestartEventForSonopost;

        void ForceDisconnect();

        void GetFile(string fileToken, string filePath, Action<double> progress, CancellationTokenSource cts);

        void GetLargeFile(List<string> fileTokens, string filePath, Action<double> progress, CancellationTokenSource cts);

        string UploadFile(string filePath, Action<double> progress, CancellationTokenSource cts);

        void SendMessage(ProcessReslut processResult);

        void SendMessage(TerminalProcessResultRequest terminalProcessResult);
    }

    /// <summary>
    /// 新服务器售后功能
    /// </summary>
    public interface IAfterSalesV2 : IAfterSales
    {
        event EventHandler FISSDKPatchDownloadFinished;
    }

    internal class AfterSalesFeature : TerminalFeature, IAfterSalesV2
    {
        public AfterSalesFeature(vCloudTerminalBase terminal) : base(terminal, TerminalFeatureType.AfterSales)
        {
        }

        public event EventHandler<MasterInfo> MasterChanged;

        public event EventHandler<ProcessInfo> ProcessChanged;

        public event EventHandler<RemoteMaintenanceInfo> RemoteMaintenanceEvent;

        public event EventHandler RestartEventForSonopost;

        public event EventHandler FISSDKPatchDownloadFinished;

        private vCloudStandInServer Server => vCloudStandInServer.Instance;

        /// <summary>
        /// 终端断开远程维护：主控离开
        /// </summary>
        public void ForceDisconnect()
        {
            Server.ReceiveAfterSalesMessage(Terminal.UniqueId, nameof(ForceDisconnect));
            OnMasterChanged(null);
        }

        public void GetFile(string fileToken, string filePath, Action<double> progress, CancellationTokenSource cts)
        {
            GetLargeFile(new List<string> { fileToken }, filePath, progress, cts);
        }

        /// <summary>
        /// 按顺序拼接各文件令牌的内容写入filePath；有未知令牌时抛出异常
        /// </summary>
        public void GetLargeFile(List<string> fileTokens, string filePath, Action<double> progress, CancellationTokenSource cts)
        {
            var parts = (fileTokens ?? new List<string>()).Select(t => Server.FindFile(t)).ToList();
            if (IsDisposed || parts.Count == 0 || parts.Any(p => p == null))
            {
                throw new InvalidOperationException("Unknown file token");
            }
            TransferEngine.WriteFile(parts.SelectMany(p => p.Data).ToArray(), filePath, progress, cts);
        }

        /// <summary>
        /// 上传文件，返回新的文件令牌；取消时返回null，文件不存在时抛出异常
        /// </summary>
        public string UploadFile(string filePath, Action<double> progress, CancellationTokenSource cts)
        {
            var data = TransferEngine.ReadFile(filePath, progress, cts);
            if (data == null || IsDisposed)
            {
                return null;
            }
            return Server.StoreFile(Terminal.UniqueId, Path.GetFileName(filePath), data);
        }

        public void SendMessage(ProcessReslut processResult)
        {
            Server.ReceiveAfterSalesMessage(Terminal.UniqueId, processResult);
        }

        public void SendMessage(TerminalProcessResultRequest terminalProcessResult)
        {
            Server.ReceiveAfterSalesMessage(Terminal.UniqueId, terminalProcessResult);
        }

        internal void OnMasterChanged(MasterInfo master)
        {
            MasterChanged?.Invoke(this, master);
        }

        internal void OnProcessChanged(ProcessInfo process)
        {
            ProcessChanged?.Invoke(this, process);
        }

        internal void OnRemoteMaintenance(RemoteMaintenanceInfo request)
        {
            RemoteMaintenanceEvent?.Invoke(this, request);
        }

        internal void OnRestartForSonopost()
        {
            RestartEventForSonopost?.Invoke(this, EventArgs.Empty);
        }

        internal void OnFISSDKPatchDownloadFinished()
        {
            FISSDKPatchDownloadFinished?.Invoke(this, EventArgs.Empty);
        }
    }
}
