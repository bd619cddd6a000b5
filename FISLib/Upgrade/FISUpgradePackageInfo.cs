/*
 * Describes an upgrade package as a settable record: its codes, name, size, version, description,
 * uploader and timestamps, plus the file token used to download it.
 */
using System;

namespace FISLib.Upgrade
{
    /// <summary>
    /// 升级包信息
    /// </summary>
    public class FISUpgradePackageInfo
    {
        public string UniqueCode { get; set; }

        public string PackageCode { get; set; }

        public string PackageName { get; set; }

        public long PackageSize { get; set; }

        /// <summary>
        /// 下载升级包用的文件Token
        /// </summary>
        public string PackageToken { get; set; }

        public string Version { get; set; }

        public string Description { get; set; }

        public string UploadUserCode { get; set; }

        public string UploadUserName { get; set; }

        /// <summary>
        /// No constructor sets the two times, so both stay at DateTime.MinValue until assigned.
        /// </summary>
        public DateTime CreateTime { get; set; }

        public DateTime UpdateTime { get; set; }
    }
}
