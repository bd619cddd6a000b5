/*
 * Receiving side of a folder-based message channel. A dedicated background thread polls a folder
 * shared with FileTransferWriter, reads each .dat file in ordinal name order, deletes it, and
 * raises DataReceived with its bytes. Both sides compute the same path through
 * FileTransferWriter.GetFolderPath. The writer only renames finished .tmp files to .dat, so the
 * reader picks up complete files. Call StartContinuousRead after subscribing. Dispose cancels the
 * loop, waits up to one second for the thread, and deletes the folder.
 */
using System;
using System.IO;
using System.Threading;

namespace FISLib
{
    /// <summary>
    /// 文件传输读取端（Android平台代替管道）：轮询传输文件夹，按顺序读取文件、删除文件并触发DataReceived
    /// 文件夹：{fisFolder}/{transferFolderName}/{name}
    /// </summary>
    public class FileTransferReader : IDisposable
    {
        /// <summary>
        /// Milliseconds to wait between scans that found nothing; after an error the loop waits ten
        /// times this, 100 ms.
        /// </summary>
        private const int PollInterval = 10;

        /// <summary>
        /// Cancels the loop and its waits; the same object also serves as the lock guarding
        /// _readThread and _disposed.
        /// </summary>
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        private Thread _readThread;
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
        /// 读到一个文件的数据
        /// </summary>
        public event EventHandler<byte[]> DataReceived;

        /// <summary>
        /// 内部日志
        /// </summary>
        public event EventHandler<FISLogEventArgs> LogMsgThrow;

        /// <param name="name">传输名称</param>
        /// <param name="transferFolderName">传输文件夹的上级目录名</param>
        /// <param name="fisFolder">FIS组件的基础路径，为空时取程序目录</param>
        public FileTransferReader(string name, string transferFolderName, string fisFolder)
        {
            Name = name;
            FolderPath = FileTransferWriter.GetFolderPath(name, transferFolderName, fisFolder);
            // Creates the folder up front so reading can start before any writer exists; the call
            // does nothing if the folder already exists.
            Directory.CreateDirectory(FolderPath);
        }

        /// <summary>
        /// 在后台线程持续读取（独占线程：对端写入后等待结果的调用占满线程池时也能读到）
        /// </summary>
        public void StartContinuousRead()
        {
            // Starts at most one thread; a repeated call, or any call after Dispose, returns
            // without effect.
            lock (_cts)
            {
                if (_disposed || _readThread != null)
                {
                    return;
                }

                // A background thread does not keep the process alive at exit.
                _readThread = new Thread(ReadLoop) { IsBackground = true, Name = "FileTransferReader " + Name };
                _readThread.Start();
            }
        }

        public void Dispose()
        {
            lock (_cts)
            {
                if (_disposed)
                {
                    return;
                }

                // Set under the lock so that a StartContinuousRead running concurrently cannot
                // start a thread after this point.
                _disposed = true;
            }

            // Cancelling also signals the token's wait handle, waking the loop from its WaitOne at
            // once.
            _cts.Cancel();
            try
            {
                // Skips the join when Dispose runs on the reader thread itself, for example inside
                // a DataReceived handler, since a thread cannot wait for its own end.
                if (_readThread != null && _readThread != Thread.CurrentThread)
                {
                    // Waits at most one second; if a handler is still running, the folder is
                    // deleted anyway.
                    _readThread.Join(1000);
                }

                if (Directory.Exists(FolderPath))
                {
                    // The recursive delete also discards files not yet read; any error here is
                    // only logged.
                    Directory.Delete(FolderPath, true);
                }
            }
            catch (Exception ex)
            {
                WriteLog(FISDeviceLogCategory.Warning, $"FileTransferReader {Name} dispose error:{ex.Message}");
            }
        }

        private void ReadLoop()
        {
            while (!_cts.IsCancellationRequested)
            {
                try
                {
                    // Sleeps only after a scan that delivered nothing, so a burst of files is
                    // drained without pauses.
                    if (!ReadPendingFiles())
                    {
                        _cts.Token.WaitHandle.WaitOne(PollInterval);
                    }
                }
                catch (Exception ex)
                {
                    WriteLog(FISDeviceLogCategory.Error, $"FileTransferReader {Name} read error:{ex.Message}");
                    // Backs off for 100 ms after an unexpected error, for example the folder
                    // vanishing mid-scan, instead of retrying at full speed.
                    _cts.Token.WaitHandle.WaitOne(PollInterval * 10);
                }
            }
        }

        /// <summary>
        /// 按文件名顺序读取当前所有文件，读到数据返回true
        /// </summary>
        private bool ReadPendingFiles()
        {
            if (!Directory.Exists(FolderPath))
            {
                return false;
            }

            // Only .dat files are listed, so .tmp files the writer is still filling are ignored.
            var files = Directory.GetFiles(FolderPath, "*" + FileTransferWriter.DataFileExtension);
            if (files.Length == 0)
            {
                return false;
            }

            // Ordinal order matches write order because writer names are fixed width: a 19-digit
            // tick prefix and a 10-digit sequence, so ..._0000000009 sorts before ..._0000000010.
            Array.Sort(files, StringComparer.Ordinal);
            foreach (var file in files)
            {
                // Stops between files once Dispose cancels; the remaining files stay in the folder
                // until it is deleted.
                if (_cts.IsCancellationRequested)
                {
                    break;
                }

                byte[] data;
                try
                {
                    // Reads before deleting, and a file that vanished between listing and reading
                    // is skipped by the FileNotFoundException branch.
                    data = File.ReadAllBytes(file);
                    File.Delete(file);
                }
                catch (FileNotFoundException)
                {
                    continue;
                }
                catch (IOException)
                {
                    // 文件仍被占用，等待后再读
                    return false;
                }

                try
                {
                    // Handlers run on the reader thread, one file at a time; an exception in a
                    // handler is logged and the next file is still delivered.
                    DataReceived?.Invoke(this, data);
                }
                catch (Exception ex)
                {
                    WriteLog(FISDeviceLogCategory.Error, $"FileTransferReader {Name} DataReceived handler error:{ex}");
                }
            }

            // Also returns true after an early break on cancel; the loop's while condition then
            // ends reading.
            return true;
        }

        private void WriteLog(FISDeviceLogCategory logType, string msg)
        {
            LogMsgThrow?.Invoke(this, new FISLogEventArgs(logType, msg));
        }
    }
}
