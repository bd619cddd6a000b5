// Stand-in for the vCloud terminal SDK (Alsaren.vCloud.Common.FIS.Engines): the file transfer engine between the terminal and the
// in-process vCloudStandInServer (chunked, with progress, cancellable, through a temporary file).
using System;
using System.IO;
using System.Threading;

namespace Alsaren.vCloud.Common.FIS.Engines
{
    /// <summary>
    /// 文件传输引擎
    /// </summary>
    public static class TransferEngine
    {
        private const int TransferChunkSize = 64 * 1024;
        private const int TransferChunkDelay = 5;

        /// <summary>
        /// 分块写到path.tmp再改名为path，报告进度（0~1）；取消时删除临时文件并返回false
        /// </summary>
        public static bool WriteFile(byte[] data, string path, Action<double> progress, CancellationTokenSource cts)
        {
            var tmpPath = path + ".tmp";
            try
            {
                using (var stream = File.Create(tmpPath))
                {
                    var offset = 0;
                    do
                    {
                        if (cts != null && cts.IsCancellationRequested)
                        {
                            break;
                        }
                        var count = Math.Min(TransferChunkSize, data.Length - offset);
                        stream.Write(data, offset, count);
                        offset += count;
                        progress?.Invoke(data.Length == 0 ? 1 : (double)offset / data.Length);
                        Thread.Sleep(TransferChunkDelay);
                    }
                    while (offset < data.Length);
                }
                if (cts != null && cts.IsCancellationRequested)
                {
                    File.Delete(tmpPath);
                    return false;
                }
                File.Move(tmpPath, path, true);
                return true;
            }
            catch
            {
                File.Delete(tmpPath);
                throw;
            }
        }

        /// <summary>
        /// 分块读取文件，报告进度（0~1）；取消时返回null
        /// </summary>
        public static byte[] ReadFile(string path, Action<double> progress, CancellationTokenSource cts)
        {
            var data = File.ReadAllBytes(path);
            for (var offset = 0; offset < data.Length || offset == 0; offset += TransferChunkSize)
            {
                if (cts != null && cts.IsCancellationRequested)
                {
                    return null;
                }
                progress?.Invoke(data.Length == 0 ? 1 : Math.Min(1, (double)(offset + TransferChunkSize) / data.Length));
                Thread.Sleep(TransferChunkDelay);
                if (data.Length == 0)
                {
                    break;
                }
            }
            return data;
        }
    }
}
