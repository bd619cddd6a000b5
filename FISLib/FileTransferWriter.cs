/*
 * Sending side of the folder-based channel that FileTransferReader reads. Each
 * WriteToFileContinuous call stores one message as its own file, written first as .tmp and then
 * moved to .dat, so the reader sees only complete files. File names join a per-instance tick
 * prefix to an increasing sequence, so ordinal name order equals write order. A cap on unread .dat
 * files drops the oldest when the reader falls behind. Writes and Dispose share one lock; after
 * Dispose, writes return false.
 */
using System;
using System.IO;
using System.Linq;

namespace FISLib
{
    /// <summary>
    /// 文件传输写入端（Android平台代替管道）：每条消息写成传输文件夹中的一个文件，读取端按顺序读取并删除
    /// 文件夹：{fisFolder}/{transferFolderName}/{name}
    /// </summary>
    public class FileTransferWriter : IDisposable
    {
        /// <summary>
        /// Internal so that the reader filters on the same extension.
        /// </summary>
        internal const string DataFileExtension = ".dat";
        private const string TempFileExtension = ".tmp";
        private const int DefaultMaxPendingFileCount = 100;

        private readonly object _writeLock = new object();
        private readonly string _filePrefix;
        private readonly int _maxPendingFileCount;
        /// <summary>
        /// Only read and changed under _writeLock, so concurrent writers never get the same file
        /// name.
        /// </summary>
        private long _sequence;
        private bool _disposed;

        /// <summary>
        /// 传输名称（即文件夹名）
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// 传输文件夹的完整路径
        /// </summary>
        public string FolderPath { get; }

        /// <summary>
        /// 内部日志
        /// </summary>
        public event EventHandler<FISLogEventArgs> LogMsgThrow;

        /// <param name="name">传输名称</param>
        /// <param name="transferFolderName">传输文件夹的上级目录名</param>
        /// <param name="fisFolder">FIS组件的基础路径，为空时取程序目录</param>
        /// <param name="maxPendingFileCount">未被读取的文件上限，超过时丢弃最早的文件，为空时取100</param>
        public FileTransferWriter(string name, string transferFolderName, string fisFolder, int? maxPendingFileCount = null)
        {
            Name = name;
            FolderPath = GetFolderPath(name, transferFolderName, fisFolder);
            // A null argument selects the default cap of 100.
            _maxPendingFileCount = maxPendingFileCount ?? DefaultMaxPendingFileCount;
            // UTC ticks padded to 19 digits give a fixed-width prefix, so files of a later writer
            // instance sort after those of an earlier one.
            _filePrefix = DateTime.UtcNow.Ticks.ToString("D19") + "_";
            Directory.CreateDirectory(FolderPath);

            // 清除上次遗留的文件
            foreach (var file in Directory.GetFiles(FolderPath))
            {
                // Covers every file, .tmp included; a failed delete is logged and the constructor
                // carries on.
                TryDelete(file);
            }
        }

        /// <summary>
        /// 把一条消息写成一个文件
        /// </summary>
        /// <returns>写入成功返回true</returns>
        public bool WriteToFileContinuous(byte[] data)
        {
            lock (_writeLock)
            {
                // After Dispose, returns false without touching the disk.
                if (_disposed)
                {
                    return false;
                }

                try
                {
                    // Recreates the folder in case something deleted it, such as a reader's
                    // Dispose on the same path.
                    Directory.CreateDirectory(FolderPath);
                    var pendingFiles = Directory.GetFiles(FolderPath, "*" + DataFileExtension);
                    // The >= check makes room for the new file. With cap 100 and 100 pending,
                    // Take(100 - 100 + 1) drops the single oldest, leaving 100 after this write;
                    // with 105 pending, 6 are dropped.
                    if (pendingFiles.Length >= _maxPendingFileCount)
                    {
                        // Ordinal name order puts the oldest files first, the same order the
                        // reader uses.
                        var dropFiles = pendingFiles.OrderBy(x => x, StringComparer.Ordinal).Take(pendingFiles.Length - _maxPendingFileCount + 1);
                        foreach (var file in dropFiles)
                        {
                            TryDelete(file);
                        }

                        WriteLog(FISDeviceLogCategory.Warning, $"FileTransferWriter {Name} too many unread files, the oldest are dropped");
                    }

                    // Post-increment means an instance's first file gets sequence 0000000000;
                    // padding to 10 digits makes 9 become 0000000009, which sorts before
                    // 0000000010.
                    var fileName = _filePrefix + (_sequence++).ToString("D10");
                    var tempFile = Path.Combine(FolderPath, fileName + TempFileExtension);
                    // Null data writes an empty file, which the reader delivers as an empty array.
                    File.WriteAllBytes(tempFile, data ?? Array.Empty<byte>());
                    // A move within the same folder is a rename, so the .dat name appears only
                    // once the content is fully written.
                    File.Move(tempFile, Path.Combine(FolderPath, fileName + DataFileExtension));
                    return true;
                }
                catch (Exception ex)
                {
                    // Any failure is logged and reported as false; the sequence number for this
                    // attempt is still used up.
                    WriteLog(FISDeviceLogCategory.Error, $"FileTransferWriter {Name} write error:{ex.Message}");
                    return false;
                }
            }
        }

        public void Dispose()
        {
            lock (_writeLock)
            {
                if (_disposed)
                {
                    return;
                }

                // Set under the lock, so a write waiting on the lock sees it and returns false.
                _disposed = true;
                try
                {
                    if (Directory.Exists(FolderPath))
                    {
                        // Deletes unread messages together with the folder.
                        Directory.Delete(FolderPath, true);
                    }
                }
                catch (Exception ex)
                {
                    WriteLog(FISDeviceLogCategory.Warning, $"FileTransferWriter {Name} delete folder error:{ex.Message}");
                }
            }
        }

        internal static string GetFolderPath(string name, string transferFolderName, string fisFolder)
        {
            // An empty or null fisFolder falls back to the application base directory.
            var baseFolder = string.IsNullOrEmpty(fisFolder) ? AppContext.BaseDirectory : fisFolder;
            // Path.Combine skips an empty segment, so a null transferFolderName places the folder
            // directly at base/name rather than base/transfer/name.
            return Path.Combine(baseFolder, transferFolderName ?? string.Empty, name);
        }

        /// <summary>
        /// Never throws: failures are logged as warnings, so cleanup loops and oldest-file dropping
        /// continue past a locked file.
        /// </summary>
        private void TryDelete(string file)
        {
            try
            {
                File.Delete(file);
            }
            catch (Exception ex)
            {
                WriteLog(FISDeviceLogCategory.Warning, $"FileTransferWriter {Name} delete {file} error:{ex.Message}");
            }
        }

        private void WriteLog(FISDeviceLogCategory logType, string msg)
        {
            LogMsgThrow?.Invoke(this, new FISLogEventArgs(logType, msg));
        }
    }
}
