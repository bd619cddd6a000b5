/*
 * Describes one patch: its kind, version, file URL and description.
 */
namespace FISLib.Upgrade
{
    /// <summary>
    /// 补丁信息
    /// </summary>
    public class FISUpgradePatchInfo
    {
        public FISDevicePatchType PatchType { get; set; }

        public string Version { get; set; }

        public string FileUrl { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Leaves the strings null and PatchType at FISSDK, the first FISDevicePatchType member.
        /// </summary>
        public FISUpgradePatchInfo()
        {
        }

        public FISUpgradePatchInfo(FISDevicePatchType patchType, string version, string fileUrl, string description)
        {
            PatchType = patchType;
            Version = version;
            FileUrl = fileUrl;
            Description = description;
        }
    }
}
