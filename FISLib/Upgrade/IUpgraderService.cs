/*
 * Looks up the latest patch for a patch type and platform, or a package by unique code. Downloads
 * a package either by file token or by platform and version. Reports progress through
 * DownloadProgressChanged, and StopDownload ends a running download.
 */
using System;

namespace FISLib.Upgrade
{
    /// <summary>
    /// 升级服务：查询与下载升级包、补丁
    /// </summary>
    public interface IUpgraderService : IService, IDisposable
    {
        /// <summary>
        /// 下载进度（非JsonRpc模式），2为下载结束(或失败)，3为已取消，4为无新升级包
        /// </summary>
        event EventHandler<double> DownloadProgressChanged;

        void DownloadPackage(string fileToken, string packagePath);

        FISUpgradePatchInfo GetLatestPackageInfo(FISDevicePatchType patchType, FISPlatform fisPlatform);

        void StopDownload();

        void DownloadPackageForSonopost(string packagePath, FISPlatform platform, string version);

        FISUpgradePackageInfo GetPackageByUniqueCode(string uniqueCode, string ipAddress);
    }
}
