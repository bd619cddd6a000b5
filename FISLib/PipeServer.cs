/*
 * Receives length-prefixed frames from a named pipe client, one server instance at a time. Start
 * waits a bounded time for a client and ReceiveBytes then reads frames on the caller's thread,
 * while StartAndReceive runs ReceiveLoop on its own thread, raising DataReceived per frame and
 * waiting for a new client after each disconnect. Both paths share the _stream slot, which only
 * CreateStream and CloseStream change, under _streamLock.
 */
using System;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;

namespace FISLib
{
    /// <summary>
    /// 命名管道服务端：等待对端连接，按帧接收数据
    /// </summary>
    public class PipeServer : IDisposable
    {
        private readonly object _streamLock = new object();
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        private NamedPipeServerStream _stream;
        private bool _disposed;

        /// <summary>
        /// 管道名称
        /// </summary>
        public string PipeName { get; }

        /// <summary>
        /// 收到一帧数据
        /// </summary>
        public event EventHandler<byte[]> DataReceived;

        /// <summary>
        /// 管道内部日志
        /// </summary>
        public event EventHandler<FISLogEventArgs> LogMsgThrow;

        public PipeServer(string pipeName)
        {
            PipeName = pipeName;
        }

        /// <summary>
        /// 创建管道并等待对端连接
        /// </summary>
        /// <param name="timeout">等待时间(毫秒)</param>
        /// <returns>在等待时间内有对端连接返回true</returns>
        public bool Start(int timeout)
        {
            NamedPipeServerStream stream = null;
            try
            {
                // CreateStream disposes any earlier stream, so calling Start while ReceiveLoop
                // runs replaces that loop's stream.
                stream = CreateStream();
                var waitTask = stream.WaitForConnectionAsync(_cts.Token);
                // A faulted or cancelled wait throws and is logged by the catch; on success the
                // stream stays in _stream for ReceiveBytes.
                if (waitTask.Wait(timeout) && stream.IsConnected)
                {
                    WriteLog(FISDeviceLogCategory.Info, $"PipeServer {PipeName} connected");
                    return true;
                }

                WriteLog(FISDeviceLogCategory.Error, $"PipeServer {PipeName} wait for connection timeout({timeout}ms)");
            }
            catch (Exception ex)
            {
                WriteLog(FISDeviceLogCategory.Error, $"PipeServer {PipeName} Start error:{ex}");
            }

            // Reached on timeout or error; if CreateStream threw, stream is null and the current
            // stream is closed instead.
            CloseStream(stream);
            return false;
        }

        /// <summary>
        /// 同步接收一帧数据（需先Start成功），对端断开或出错返回null
        /// </summary>
        public byte[] ReceiveBytes()
        {
            try
            {
                NamedPipeServerStream stream;
                lock (_streamLock)
                {
                    stream = _stream;
                }

                // Not started, timed out or already closed all return null, the same as a peer
                // disconnect.
                if (stream == null || !stream.IsConnected)
                {
                    WriteLog(FISDeviceLogCategory.Error, $"PipeServer {PipeName} ReceiveBytes error: not connected");
                    return null;
                }

                // Blocks until a whole frame arrives; an invalid length throws and becomes null in
                // the catch.
                return PipeFrame.Read(stream);
            }
            catch (Exception ex)
            {
                WriteLog(FISDeviceLogCategory.Error, $"PipeServer {PipeName} ReceiveBytes error:{ex}");
                return null;
            }
        }

        /// <summary>
        /// 在后台线程等待连接并持续接收数据，每帧触发DataReceived；对端断开后重新等待连接。
        /// 独占线程同步等待与读取：对端写入后等待结果的调用占满线程池时也能收到
        /// </summary>
        /// <param name="connected">每次有对端连接时调用</param>
        public void StartAndReceive(Action connected = null)
        {
            // IsBackground lets the process exit without stopping this thread; each call starts
            // another loop.
            new Thread(() => ReceiveLoop(connected)) { IsBackground = true, Name = "PipeServer " + PipeName }.Start();
        }

        public void Dispose()
        {
            lock (_streamLock)
            {
                if (_disposed)
                {
                    return;
                }

                _disposed = true;
            }

            // The token stops ReceiveLoop at its next check and closing the current stream ends
            // the connection; CreateStream now throws ObjectDisposedException.
            _cts.Cancel();
            CloseStream(null);
        }

        private void ReceiveLoop(Action connected)
        {
            // Each pass serves one client: create, wait, read until disconnect, close, then
            // repeat.
            while (!_cts.IsCancellationRequested)
            {
                NamedPipeServerStream stream = null;
                try
                {
                    stream = CreateStream();
                    // A blocking wait on this dedicated thread; it does not observe the token.
                    stream.WaitForConnection();
                    WriteLog(FISDeviceLogCategory.Info, $"PipeServer {PipeName} connected");
                    // Runs on this thread once per client, before any frame is read.
                    connected?.Invoke();
                    while (!_cts.IsCancellationRequested)
                    {
                        // Frames are handled one at a time, so a slow DataReceived handler delays
                        // the next read.
                        var data = PipeFrame.Read(stream);
                        if (data == null)
                        {
                            WriteLog(FISDeviceLogCategory.Info, $"PipeServer {PipeName} peer disconnected");
                            break;
                        }

                        // Handler exceptions are only logged so the connection stays open.
                        try
                        {
                            DataReceived?.Invoke(this, data);
                        }
                        catch (Exception ex)
                        {
                            WriteLog(FISDeviceLogCategory.Error, $"PipeServer {PipeName} DataReceived handler error:{ex}");
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!_cts.IsCancellationRequested)
                    {
                        WriteLog(FISDeviceLogCategory.Error, $"PipeServer {PipeName} receive error:{ex.Message}");
                        // After an error not caused by Dispose, waiting 100 ms on the token's
                        // handle avoids a tight retry loop yet returns early on cancellation.
                        _cts.Token.WaitHandle.WaitOne(100);
                    }
                }
                finally
                {
                    CloseStream(stream);
                }
            }
        }

        private NamedPipeServerStream CreateStream()
        {
            lock (_streamLock)
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(nameof(PipeServer), PipeName);
                }

                _stream?.Dispose();
                // With maxNumberOfServerInstances 1 a second open instance of the same name cannot
                // be created, so the previous one is disposed first.
                _stream = new NamedPipeServerStream(PipeFrame.GetPipeName(PipeName), PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                return _stream;
            }
        }

        /// <summary>
        /// 关闭指定管道，stream为null时关闭当前管道
        /// </summary>
        private void CloseStream(NamedPipeServerStream stream)
        {
            lock (_streamLock)
            {
                // If the given stream was already replaced, _stream is left alone and only the old
                // one is disposed; e.g. Start creates S1, ReceiveLoop replaces it with S2, Start
                // fails and CloseStream(S1) keeps S2.
                if (stream == null || ReferenceEquals(stream, _stream))
                {
                    stream = _stream;
                    _stream = null;
                }
            }

            try
            {
                // Disposal errors are logged as warnings and not rethrown, so the finally blocks
                // that call this do not throw from here.
                stream?.Dispose();
            }
            catch (Exception ex)
            {
                WriteLog(FISDeviceLogCategory.Warning, $"PipeServer {PipeName} close error:{ex.Message}");
            }
        }

        private void WriteLog(FISDeviceLogCategory logType, string msg)
        {
            LogMsgThrow?.Invoke(this, new FISLogEventArgs(logType, msg));
        }
    }
}
