/*
 * Carries a description of the ultrasound machine: model, serial number, hardware and software
 * versions, screen size, language, theme, platform, and the folders used by the FIS components and
 * logs.
 */
namespace FISLib
{
    /// <summary>
    /// 超声机信息
    /// </summary>
    public class UltrasoundMachineInfo
    {
        /// <summary>
        /// 超声机型号
        /// </summary>
        public string USModel { get; set; }

        /// <summary>
        /// 序列号
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// 是否为无加密狗模式（无加密狗时用机器ID作为账号）
        /// </summary>
        public bool IsNonDongleMode { get; set; }

        public string CPU { get; set; }

        public string OSVersion { get; set; }

        /// <summary>
        /// 超声软件版本
        /// </summary>
        public string USSoftwareVersion { get; set; }

        public string DeviceType { get; set; }

        /// <summary>
        /// 语言（如zh-CN），用于拼接会诊页面地址
        /// </summary>
        public string Language { get; set; }

        /// <summary>
        /// Width and height are plain ints with no range check; the parameterless constructor
        /// leaves both at 0.
        /// </summary>
        public int USScreenWidth { get; set; }

        public int USScreenHeight { get; set; }

        /// <summary>
        /// 主题，用于拼接会诊页面地址
        /// </summary>
        public string Theme { get; set; }

        /// <summary>
        /// 登录来源
        /// </summary>
        public string LoginSource { get; set; }

        public FISPlatform Platform { get; set; }

        public bool HasMultiScreens { get; set; }

        public bool IsShowCloseButton { get; set; }

        /// <summary>
        /// FIS组件的基础路径
        /// </summary>
        public string FISFolder { get; set; }

        /// <summary>
        /// FIS日志的基础路径
        /// </summary>
        public string FISLogPath { get; set; }

        /// <summary>
        /// Leaves every property at its default for the caller to fill through the setters.
        /// </summary>
        public UltrasoundMachineInfo()
        {
        }

        /// <summary>
        /// Sets eleven of the seventeen properties. LoginSource, Platform, HasMultiScreens,
        /// IsShowCloseButton, FISFolder and FISLogPath keep their defaults: null,
        /// default(FISPlatform), false, false, null and null. They must be assigned separately.
        /// </summary>
        public UltrasoundMachineInfo(string usModel, string serialNumber, bool isNonDongleMode, string cpu, string osVersion, string usSoftwareVersion, string deviceType, string language, int usScreenWidth, int usScreenHeight, string theme)
        {
            USModel = usModel;
            SerialNumber = serialNumber;
            IsNonDongleMode = isNonDongleMode;
            CPU = cpu;
            OSVersion = osVersion;
            USSoftwareVersion = usSoftwareVersion;
            DeviceType = deviceType;
            Language = language;
            USScreenWidth = usScreenWidth;
            USScreenHeight = usScreenHeight;
            Theme = theme;
        }
    }
}
