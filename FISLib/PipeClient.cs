/*
 * Sends length-prefixed frames to a named pipe server, connecting in the background and
 * reconnecting after write failures. Start launches at most one connect task, which publishes the
 * stream in _stream and sets _connectedEvent. SendBytes calls Start, waits on that event and
 * writes under _sendLock, and a failed write calls Reconnect to drop the stream and connect again.
 * Dispose cancels _cts, ending the retry delay and any pending wait.
 */
using System;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;

namespace FISLib
{
    /// <summary>
    /// 命名管道客户端：后台连接服务端，按帧发送数据
    /// </summary>
    public class PipeClient : IDisposable
    {
        /// <summary>
        /// 发送时等待连接的最长时间(毫秒)
        /// </summary>
        private const int SendWaitConnectTimeout = 1000;

        /// <summary>
        /// 服务端尚未创建时再次连接的间隔(毫秒)
        /// </summary>
        private const int ConnectRetryInterval = 20;

        private readonly object _streamLock = new object();
        /// <summary>
        /// Serializes whole frame writes so concurrent senders cannot interleave bytes on the pipe.
        /// </summary>
        private readonly object _sendLock = new object();
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        /// <summary>
        /// Set only while _stream holds a connected stream; Reconnect and Dispose reset it, so
        /// senders wait or drop data instead of writing to a dropped stream.
        /// </summary>
        private readonly ManualResetEventSlim _connectedEvent = new ManualResetEventSlim(false);
        private NamedPipeClientStream _stream;
        private bool _isConnecting;
        /// <summary>
        /// Set after one send waits the full second in vain; later sends then use a zero wait and
        /// drop data until a new connection clears it.
        /// </summary>
        private bool _lastWaitTimedOut;
        private bool _disposed;

        /// <summary>
        /// 管道名称
        /// </summary>
        public string PipeName { get; }

        /// <summary>
        /// 管道内部日志
        /// </summary>
        public event EventHandler<FISLogEventArgs> LogMsgThrow;

        /// <param name="isMac">对端是否为Mac平台：.NET在Mac/Linux上的命名管道即Unix Socket，管道名称不变，无需区分</param>
        public PipeClient(string pipeName, bool isMac)
        {
            PipeName = pipeName;
        }

        /// <summary>
        /// 在后台连接服务端（服务端尚未创建时一直重试，直到连接成功或释放）
        /// </summary>
        public void Start()
        {
            // A call while connecting, connected or disposed returns at once, so only one connect
            // task runs.
            lock (_streamLock)
            {
                if (_disposed || _isConnecting || _stream != null)
                {
                    return;
                }

                _isConnecting = true;
            }

            Task.Run(async () =>
            {
                NamedPipeClientStream stream = null;
                try
                {
                    // 每次只试连一下，未连上时等待后再试：等待服务端期间不占用线程池线程
                    while (true)
                    {
                        stream = new NamedPipeClientStream(".", PipeFrame.GetPipeName(PipeName), PipeDirection.InOut, PipeOptions.Asynchronous);
                        try
                        {
                            // Connect(0) tries once and throws TimeoutException when no server is
                            // listening yet; only that case retries, any other exception leaves
                            // the loop.
                            stream.Connect(0);
                            break;
                        }
                        catch (TimeoutException)
                        {
                            stream.Dispose();
                            stream = null;
                            // The delay throws once _cts is cancelled, so Dispose ends the retry
                            // loop through the outer catch.
                            await Task.Delay(ConnectRetryInterval, _cts.Token);
                        }
                    }

                    lock (_streamLock)
                    {
                        _isConnecting = false;
                        // If Dispose ran meanwhile the stream is not published and finally
                        // disposes it; otherwise ownership passes to _stream and clearing the
                        // local keeps finally from closing it.
                        if (!_disposed)
                        {
                            _stream = stream;
                            stream = null;
                            _lastWaitTimedOut = false;
                            _connectedEvent.Set();
                        }
                    }

                    WriteLog(FISDeviceLogCategory.Info, $"PipeClient {PipeName} connected");
                }
                catch (Exception ex)
                {
                    // Clearing the flag lets the next SendBytes start a new attempt after a
                    // failure ended the loop; cancellation by Dispose is not logged as an error.
                    lock (_streamLock)
                    {
                        _isConnecting = false;
                    }

                    if (!_cts.IsCancellationRequested)
                    {
                        WriteLog(FISDeviceLogCategory.Error, $"PipeClient {PipeName} connect error:{ex.Message}");
                    }
                }
                finally
                {
                    stream?.Dispose();
                }
            });
        }

        /// <summary>
        /// 发送一帧数据，未连接时最多等待1秒（上次已等待超时则不再等待，直接丢弃）；发送失败时断开并在后台重新连接
        /// </summary>
        /// <returns>发送成功返回true</returns>
        public bool SendBytes(byte[] data)
        {
            try
            {
                if (_disposed)
                {
                    return false;
                }

                // Start is a no-op while connected or connecting, so each send also revives a
                // connect loop that ended on error.
                Start();
                // Waits up to 1000 ms, or 0 ms after a timed-out wait; once disposed, the token
                // makes Wait throw OperationCanceledException.
                if (!_connectedEvent.Wait(_lastWaitTimedOut ? 0 : SendWaitConnectTimeout, _cts.Token))
                {
                    if (!_lastWaitTimedOut)
                    {
                        _lastWaitTimedOut = true;
                        WriteLog(FISDeviceLogCategory.Warning, $"PipeClient {PipeName} SendBytes: not connected, data dropped until connected");
                    }

                    return false;
                }

                NamedPipeClientStream stream;
                // Reconnect or Dispose may clear _stream after the wait, so a null snapshot drops
                // the frame.
                lock (_streamLock)
                {
                    stream = _stream;
                }

                if (stream == null)
                {
                    return false;
                }

                lock (_sendLock)
                {
                    PipeFrame.Write(stream, data);
                }

                return true;
            }
            catch (OperationCanceledException)
            {
                return false;
            }
            catch (Exception ex)
            {
                WriteLog(FISDeviceLogCategory.Error, $"PipeClient {PipeName} SendBytes error:{ex.Message}");
                // Any write failure is treated as a broken pipe: the stream is discarded and a new
                // background connection started.
                Reconnect();
                return false;
            }
        }

        public void Dispose()
        {
            NamedPipeClientStream stream;
            lock (_streamLock)
            {
                if (_disposed)
                {
                    return;
                }

                _disposed = true;
                stream = _stream;
                _stream = null;
            }

            _cts.Cancel();
            _connectedEvent.Reset();
            stream?.Dispose();
        }

        private void Reconnect()
        {
            NamedPipeClientStream stream;
            lock (_streamLock)
            {
                stream = _stream;
                _stream = null;
                _connectedEvent.Reset();
            }

            stream?.Dispose();
            Start();
        }

        private void WriteLog(FISDeviceLogCategory logType, string msg)
        {
            LogMsgThrow?.Invoke(this, new FISLogEventArgs(logType, msg));
        }
    }
}
