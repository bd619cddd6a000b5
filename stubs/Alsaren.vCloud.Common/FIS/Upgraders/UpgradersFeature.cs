// Stand-in for the vCloud terminal SDK (Alsaren.vCloud.Common.FIS.Upgraders): the upgrade feature of the old (IUpgraders) and new
// (IUpgradersV2) server; packages are those published on the in-process vCloudStandInServer, downloads write their bytes through path.tmp.
using System;
using System.Threading;
using FISLib.Upgrade;
using Alsaren.vCloud.Common.FIS.Engines;
using Alsaren.vCloud.Protocol.Infrastructures;
using Alsaren.vCloud.Protocol.Messages.Upgrade;

namespace Alsaren.vCloud.Common.FIS.Upgraders
{
    /// <summary>
    /// FIS补丁信息
    /// </summary>
    public class UpgradePatchInfo
    {
        public FISDevicePatchType PatchType { get; set; }

        public string Version { get; set; }

        public string FileUrl { get; set; }

        public string Description { get; set; }
    }

    /// <summary>
    /// 是否有新升级包的结果；UpgradeUrl为空表示没有
    /// </summary>
    public class UpgradeInfo
    {
        public string UpgradeUrl { get; set; }

        public string Version { get; set; }

        public string Description { get; set; }
    }

    /// <summary>
    /// 超声机升级包信息
    /// </summary>
    public class UpgradePackageInfo
    {
        public string Description { get; set; }

        public DateTime CreateTime { get; set; }

        public string PackageCode { get; set; }

        public string PackageName { get; set; }

        public long PackageSize { get; set; }

        public string PackageToken { get; set; }

        public string UniqueCode { get; set; }

        public DateTime UpdateTime { get; set; }

        public string UploadUserCode { get; set; }

        public string UploadUserName { get; set; }

        public string Version { get; set; }
    }

    /// <summary>
    /// 旧服务器升级功能
    /// </summary>
    public interface IUpgraders : IDisposable
    {
        event EventHandler<UpgradePatchInfo> ForceUpgraded;

        UpgradePatchInfo GetLatestFISPatch(FISDevicePatchType patchType, ClientOSType osType);

        UpgradeInfo IsHasNewPackage(UpgradePlatform platform, UpgradeType upgradeType, string currentVersion);

        void DownloadPackage(string fileToken, string packagePath, Action<double> progress, CancellationTokenSource cts);

        void DownloadPackage(string packagePath, UpgradeInfo upgradeInfo, Action<double> progress, CancellationTokenSource cts);

        UpgradePackageInfo GetUltrasoundMachineLatestPackageInfo(string uniqueCode);
    }

    /// <summary>
    /// 新服务器升级功能
    /// </summary>
    public interface IUpgradersV2 : IDisposable
    {
        UpgradeInfo IsHasNewPackage(UpgradePlatform platform, UpgradeType upgradeType, string currentVersion);

        void DownloadPackage(string fileToken, string packagePath, Action<double> progress, CancellationTokenSource cts);

        void DownloadPackage(string packagePath, UpgradeInfo upgradeInfo, Action<double> progress, CancellationTokenSource cts);

        UpgradePackageInfo GetUltrasoundMachineLatestPackageInfo(string uniqueCode, string ipAddress);
    }

    internal class UpgradersFeature : TerminalFeature, IUpgraders, IUpgradersV2
    {
        public UpgradersFeature(vCloudTerminalBase terminal) : base(terminal, TerminalFeatureType.Upgraders)
        {
        }

        public event EventHandler<UpgradePatchInfo> ForceUpgraded;

        private vCloudStandInServer Server => vCloudStandInServer.Instance;

        public UpgradePatchInfo GetLatestFISPatch(FISDevicePatchType patchType, ClientOSType osType)
        {
            var platform = osType == ClientOSType.Windows ? UpgradePlatform.Windows : osType == ClientOSType.Android ? UpgradePlatform.Android : UpgradePlatform.iOS;
            return Server.FindLatestPackage(p => p.PatchType == patchType && p.Platform == platform)?.ToPatchInfo();
        }

        public UpgradeInfo IsHasNewPackage(UpgradePlatform platform, UpgradeType upgradeType, string currentVersion)
        {
            var current = vCloudStandInServer.ParseVersion(currentVersion);
            var package = Server.FindLatestPackage(p => p.PatchType == null && p.Platform == platform && upgradeType == UpgradeType.Full
                && vCloudStandInServer.ParseVersion(p.Version) > current);
            return new UpgradeInfo { UpgradeUrl = package?.FileToken, Version = package?.Version, Description = package?.Description };
        }

        /// <summary>
        /// 下载升级包；未知的文件令牌抛出异常，取消时不留下文件
        /// </summary>
        public void DownloadPackage(string fileToken, string packagePath, Action<double> progress, CancellationTokenSource cts)
        {
            var package = IsDisposed ? null : Server.FindLatestPackage(p => p.FileToken == fileToken);
            if (package == null)
            {
                throw new InvalidOperationException($"No upgrade package for token {fileToken}");
            }
            TransferEngine.WriteFile(package.Data, packagePath, progress, cts);
        }

        public void DownloadPackage(string packagePath, UpgradeInfo upgradeInfo, Action<double> progress, CancellationTokenSource cts)
        {
            DownloadPackage(upgradeInfo?.UpgradeUrl, packagePath, progress, cts);
        }

        public UpgradePackageInfo GetUltrasoundMachineLatestPackageInfo(string uniqueCode)
        {
            return Server.FindLatestPackage(p => p.PatchType == null && uniqueCode != null && p.UniqueCode == uniqueCode)?.ToPackageInfo();
        }

        public UpgradePackageInfo GetUltrasoundMachineLatestPackageInfo(string uniqueCode, string ipAddress)
        {
            return GetUltrasoundMachineLatestPackageInfo(uniqueCode);
        }

        internal void OnForceUpgraded(UpgradePatchInfo patchInfo)
        {
            ForceUpgraded?.Invoke(this, patchInfo);
        }
    }
}
