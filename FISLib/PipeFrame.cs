/*
 * Defines the wire format shared by PipeClient and PipeServer, a 4-byte little-endian length
 * followed by that many bytes, and the name mapping both ends use so they meet at the same socket.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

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

        /// <summary>
        /// Unix Socket路径的长度上限（Mac为104，含结尾0）
        /// </summary>
        private const int MaxSocketPathLength = 103;

        /// <summary>
        /// 两端实际使用的管道名称。.NET在Mac/Linux上的命名管道是临时目录下的Unix Socket（CoreFxPipe_加管道名称），
        /// 路径超长（如VID/VCE按Id命名的管道）时两端都改用临时目录下以管道名称哈希命名的Socket
        /// </summary>
        internal static string GetPipeName(string pipeName)
        {
            // Off Windows, with a 60-character temp path, "CoreFxPipe_" adds 11, so pipe names up
            // to 32 characters are kept and longer ones are hashed.
            if (OperatingSystem.IsWindows() || Path.Combine(Path.GetTempPath(), "CoreFxPipe_" + pipeName).Length <= MaxSocketPathLength)
            {
                return pipeName;
            }

            // Takes 16 of the 32 SHA-256 bytes as 32 hex characters; being deterministic, both
            // ends derive the same path, and its fixed length keeps the path short.
            var hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(pipeName)), 0, 16);
            return Path.Combine(Path.GetTempPath(), "FISPipe_" + hash);
        }

        internal static void Write(Stream stream, byte[] data)
        {
            var length = data == null ? 0 : data.Length;
            // One buffer holds header and payload so each frame is a single Write; null or empty
            // data makes a 4-byte frame that Read returns as an empty array.
            var frame = new byte[4 + length];
            BitConverter.TryWriteBytes(new Span<byte>(frame, 0, 4), length);
            // TryWriteBytes uses machine byte order, so big-endian hosts reverse it; a 5-byte
            // payload gets header 05 00 00 00.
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
        internal static byte[] Read(Stream stream)
        {
            var header = new byte[4];
            if (!ReadAll(stream, header))
            {
                return null;
            }

            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(header);
            }

            var length = BitConverter.ToInt32(header, 0);
            // Rejecting negative lengths or lengths over 512 MiB stops a corrupt header from
            // causing a huge allocation.
            if (length < 0 || length > MaxLength)
            {
                throw new InvalidDataException($"Invalid pipe frame length {length}");
            }

            var data = new byte[length];
            if (!ReadAll(stream, data))
            {
                return null;
            }

            return data;
        }

        private static bool ReadAll(Stream stream, byte[] buffer)
        {
            var offset = 0;
            while (offset < buffer.Length)
            {
                // Read may return fewer bytes than asked, so this loops; 0 means end of stream and
                // partial data is discarded.
                var count = stream.Read(buffer, offset, buffer.Length - offset);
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
