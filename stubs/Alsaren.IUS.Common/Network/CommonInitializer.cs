// Stand-in for the Alsaren.IUS.Common initializer: keeps the folder the FIS log engine writes into.
using System.IO;

namespace Alsaren.IUS.Common.Network
{
    public static class CommonInitializer
    {
        /// <summary>
        /// Folder of the log files (set by Initialize).
        /// </summary>
        public static string LogDirectory { get; private set; }

        public static void Initialize(string logDirectory)
        {
            if (!string.IsNullOrEmpty(logDirectory))
            {
                Directory.CreateDirectory(logDirectory);
            }

            LogDirectory = logDirectory;
        }
    }
}
