using System;
using System.IO;

namespace Alsaren.vCloud.FIS.CrossPlatform.Common.Helper
{
    public static class FileHelper
    {
        /// <summary>
        /// Deletes the file if it exists; a failure is logged, not thrown.
        /// </summary>
        /// <returns>True when the file is gone afterwards.</returns>
        public static bool DeleteFile(string filePath)
        {
            try
            {
                if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
                {
                    File.Delete(filePath);
                }

                return true;
            }
            catch (Exception ex)
            {
                CrossPlatformHelper.Instance.LogWriter?.WriteLineError($"FileHelper DeleteFile {filePath} Error:{ex}");
                return false;
            }
        }
    }
}
