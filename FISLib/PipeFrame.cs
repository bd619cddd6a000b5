using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace FISLib
{
    /// <summary>
    /// 管道消息的帧格式：4字节小端长度 + 数据
    /// </summary>
    internal static class PipeFrame
    {
        /// <summary>
        /// 单帧允许的最大长度
        /// </summary>
        private const int MaxLength = 512 * 1024 * 1024;

        internal static void Write(Stream stream, byte[] data)
        {
            var length = data == null ? 0 : data.Length;
            var frame = new byte[4 + length];
            BitConverter.TryWriteBytes(new Span<byte>(frame, 0, 4), length);
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(frame, 0, 4);
            }

            if (length > 0)
            {
                Buffer.BlockCopy(data, 0, frame, 4, length);
            }

            stream.Write(frame, 0, frame.Length);
            stream.Flush();
        }

        /// <summary>
        /// 读取一帧，对端关闭时返回null
        /// </summary>
        internal static async Task<byte[]> ReadAsync(Stream stream, CancellationToken token)
        {
            var header = new byte[4];
            if (!await ReadAllAsync(stream, header, token))
            {
                return null;
            }

            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(header);
            }

            var length = BitConverter.ToInt32(header, 0);
            if (length < 0 || length > MaxLength)
            {
                throw new InvalidDataException($"Invalid pipe frame length {length}");
            }

            var data = new byte[length];
            if (!await ReadAllAsync(stream, data, token))
            {
                return null;
            }

            return data;
        }

        private static async Task<bool> ReadAllAsync(Stream stream, byte[] buffer, CancellationToken token)
        {
            var offset = 0;
            while (offset < buffer.Length)
            {
                var count = await stream.ReadAsync(buffer.AsMemory(offset, buffer.Length - offset), token);
                if (count == 0)
                {
                    return false;
                }

                offset += count;
            }

            return true;
        }
    }
}
