/*
 * Contract of the after-sales service. Its events report an engineer taking over, incoming
 * maintenance commands and task progress, and its methods transfer files by token or path and send
 * progress and results back to the server. A transfer reports through its progress event and ends
 * through DownloadResultRaised or UploadResultRaised. The two result codes differ in type: an int
 * for downloads, and for uploads a string that is the file token on success.
 */
using System;
using System.Collections.Generic;

namespace FISLib.AfterSales
{
    /// <summary>
    /// 售后服务：远程维护、文件上传下载
    /// </summary>
    public interface IAfterSalesService : IService, IDisposable
    {
        /// <summary>
        /// Sonopost需要重启（非JsonRpc模式）
        /// </summary>
        event EventHandler RestartEventForSonopost;

        event EventHandler<FISMasterInfo> MasterChanged;

        event EventHandler<FISRemoteMaintenanceInfo> RemoteMaintenanceEvent;

        event EventHandler<FISProcessInfo> ProcessChanged;

        /// <summary>
        /// 下载结果：1成功，2失败，3取消
        /// </summary>
        event EventHandler<int> DownloadResultRaised;

        /// <summary>
        /// 上传结果：成功时为文件Token，"2"失败，"3"取消
        /// </summary>
        event EventHandler<string> UploadResultRaised;

        event EventHandler<double> DownloadProgressChanged;

        event EventHandler<double> UploadProgressChanged;

        void ForceDisconnect();

        void DownloadFile(string fileToken, string filePath);

        void DownloadLargeFile(List<string> fileTokenList, string filePath);

        void UploadFile(string filePath);

        void SendProcessResultToServer(FISProcessResult fisProcessResult);

        void SendRemoteMaintenanceResultToServer(FISRemoteMaintenanceResult fisRemoteMaintenanceResult);

        void StopUpload();

        void StopDownload();
    }
}
