/*
 * Snapshot of the machine's server connection, platform, screen setup and FIS version, handed to
 * the Flutter page by GetUSMachineInfoForFlutter. It is a plain holder, filled either by setting
 * properties after the empty constructor or by passing all eight values, in order, to the full
 * constructor, which stores them as given.
 */
namespace FISLib.Connect
{
    /// <summary>
    /// 提供给Flutter页面的超声机信息
    /// </summary>
    public class FISUSMachineInfoForFlutter
    {
        public string ServerUrl { get; set; }

        public bool UseSSL { get; set; }

        public string DeviceCode { get; set; }

        public FISPlatform Platform { get; set; }

        public bool IsConnected { get; set; }

        public bool HasMultiScreens { get; set; }

        public string FISVersion { get; set; }

        public bool IsShowCloseButton { get; set; }

        public FISUSMachineInfoForFlutter()
        {
        }

        public FISUSMachineInfoForFlutter(string serverUrl, bool useSSL, string deviceCode, FISPlatform platform, bool isConnected, bool hasMultiScreens, string fisVersion, bool isShowCloseButton)
        {
            ServerUrl = serverUrl;
            UseSSL = useSSL;
            DeviceCode = deviceCode;
            Platform = platform;
            IsConnected = isConnected;
            HasMultiScreens = hasMultiScreens;
            FISVersion = fisVersion;
            IsShowCloseButton = isShowCloseButton;
        }
    }
}
