// Stand-in for the VID file library (Alsaren.vCloud.Common.Vid2): the plain versioned binary layout that every
// stand-in VID object (VID files, VCE camera data, extended data, carotid 3D data) is written in and read from.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Alsaren.vCloud.Common.Vid2
{
    /// <summary>
    /// The stand-in layout: 4 ASCII magic bytes, an int32 layout version, then the object's fields
    /// (BinaryWriter little-endian; optional objects and strings carry a leading presence flag).
    /// </summary>
    internal static class VidLayout
    {
        /// <summary>
        /// The layout version this library writes (and the newest it reads).
        /// </summary>
        internal const int CurrentVersion = 1;

        internal static byte[] ToBytes(string magic, Action<BinaryWriter> writeBody)
        {
            using (var stream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(stream, Encoding.UTF8, true))
                {
                    writer.Write(Encoding.ASCII.GetBytes(magic));
                    writer.Write(CurrentVersion);
                    writeBody(writer);
                }
                return stream.ToArray();
            }
        }

        internal static T FromBytes<T>(byte[] bytes, string magic, Func<BinaryReader, int, T> readBody)
        {
            if (bytes == null)
            {
                throw new ArgumentNullException(nameof(bytes));
            }
            using (var reader = new BinaryReader(new MemoryStream(bytes), Encoding.UTF8))
            {
                var head = Encoding.ASCII.GetString(reader.ReadBytes(4));
                if (head != magic)
                {
                    throw new InvalidDataException($"The data is not in the {magic} layout.");
                }
                var version = reader.ReadInt32();
                if (version < 1 || version > CurrentVersion)
                {
                    throw new InvalidDataException($"Layout version {version} of {magic} is not supported.");
                }
                return readBody(reader, version);
            }
        }

        internal static void WriteString(BinaryWriter writer, string value)
        {
            writer.Write(value != null);
            if (value != null)
            {
                writer.Write(value);
            }
        }

        internal static string ReadString(BinaryReader reader)
        {
            return reader.ReadBoolean() ? reader.ReadString() : null;
        }

        internal static void WriteBytes(BinaryWriter writer, byte[] value)
        {
            writer.Write(value == null ? -1 : value.Length);
            if (value != null)
            {
                writer.Write(value);
            }
        }

        internal static byte[] ReadBytes(BinaryReader reader)
        {
            var length = reader.ReadInt32();
            return length < 0 ? null : reader.ReadBytes(length);
        }

        internal static void WriteItem<T>(BinaryWriter writer, T item, Action<BinaryWriter, T> write) where T : class
        {
            writer.Write(item != null);
            if (item != null)
            {
                write(writer, item);
            }
        }

        internal static T ReadItem<T>(BinaryReader reader, Func<BinaryReader, T> read) where T : class
        {
            return reader.ReadBoolean() ? read(reader) : null;
        }

        internal static void WriteList<T>(BinaryWriter writer, ICollection<T> items, Action<BinaryWriter, T> write) where T : class
        {
            writer.Write(items.Count);
            foreach (var item in items)
            {
                WriteItem(writer, item, write);
            }
        }

        internal static List<T> ReadList<T>(BinaryReader reader, Func<BinaryReader, T> read) where T : class
        {
            var count = reader.ReadInt32();
            var items = new List<T>(count);
            for (var i = 0; i < count; i++)
            {
                items.Add(ReadItem(reader, read));
            }
            return items;
        }

        internal static void WriteMap<TKey, TValue>(BinaryWriter writer, IDictionary<TKey, TValue> map, Action<BinaryWriter, TKey> writeKey, Action<BinaryWriter, TValue> writeValue) where TValue : class
        {
            writer.Write(map.Count);
            foreach (var pair in map)
            {
                writeKey(writer, pair.Key);
                WriteItem(writer, pair.Value, writeValue);
            }
        }

        internal static void ReadMap<TKey, TValue>(BinaryReader reader, IDictionary<TKey, TValue> map, Func<BinaryReader, TKey> readKey, Func<BinaryReader, TValue> readValue) where TValue : class
        {
            var count = reader.ReadInt32();
            for (var i = 0; i < count; i++)
            {
                var key = readKey(reader);
                map.Add(key, ReadItem(reader, readValue));
            }
        }
    }
}
