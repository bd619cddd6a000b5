using Alsaren.vCloud.FIS.CrossPlatform.Common.Hardware.Interface;
using Alsaren.vCloud.FIS.CrossPlatform.Common.Notification;

namespace Alsaren.vCloud.FIS.CrossPlatform.Common
{
    /// <summary>
    /// What the platform host hands in to FIS: where the shared libraries write their log lines and the hardware detector.
    /// </summary>
    public class CrossPlatformHelper
    {
        public static CrossPlatformHelper Instance { get; } = new CrossPlatformHelper();

        private CrossPlatformHelper()
        {
        }

        /// <summary>
        /// Receives the log lines of the shared libraries.
        /// </summary>
        public ILogWriter LogWriter { get; set; }

        /// <summary>
        /// The cameras, microphones and speakers of the platform.
        /// </summary>
        public IHardwareDetector HardwareDetector { get; set; }
    }
}
