using System.IO;

namespace Alsaren.vCloud.FIS.CrossPlatform.Common.Helper
{
    public static class DirectoryHelper
    {
        /// <summary>
        /// Creates the directory (and its parents) if it does not exist yet.
        /// </summary>
        public static void CreateDirectory(string directory)
        {
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
        }
    }
}
