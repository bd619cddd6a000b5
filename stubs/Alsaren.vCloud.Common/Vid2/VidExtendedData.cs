// Stand-in for the VID file library (Alsaren.vCloud.Common.Vid2): the extended data of a VID file, a map from
// tags to typed values, turned into bytes and back in the stand-in layout.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Alsaren.vCloud.Common.Vid2
{
    /// <summary>
    /// The tag of an extended-data value (group and element).
    /// </summary>
    public class VidTag : IEquatable<VidTag>
    {
        public VidTag(ushort group, ushort element)
        {
            Group = group;
            Element = element;
        }

        public ushort Group { get; }

        public ushort Element { get; }

        public bool Equals(VidTag other)
        {
            return other != null && other.Group == Group && other.Element == Element;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as VidTag);
        }

        public override int GetHashCode()
        {
            return (Group << 16) | Element;
        }

        public override string ToString()
        {
            return $"({Group:X4},{Element:X4})";
        }
    }

    /// <summary>
    /// Types of extended-data values.
    /// </summary>
    public enum ValueType
    {
        String,
        Int,
        Double,
        Float,
        Uint,
        Short,
        Ushort,
        Long,
        Ulong,
        Byte
    }

    /// <summary>
    /// A typed extended-data value.
    /// </summary>
    public interface IVidValue
    {
        ValueType Type { get; }

        object GetValue();
    }

    /// <summary>
    /// A typed extended-data value holding a value of T.
    /// </summary>
    public abstract class VidValueElement<T> : IVidValue
    {
        protected VidValueElement(ValueType type, T value)
        {
            Type = type;
            Value = value;
        }

        public ValueType Type { get; }

        public T Value { get; }

        public object GetValue()
        {
            return Value;
        }
    }

    public class VidStringValueElement : VidValueElement<string>
    {
        public VidStringValueElement(string value) : base(ValueType.String, value)
        {
        }
    }

    public class VidIntegerValueElement : VidValueElement<int>
    {
        public VidIntegerValueElement(int value) : base(ValueType.Int, value)
        {
        }
    }

    public class VidDoubleValueElement : VidValueElement<double>
    {
        public VidDoubleValueElement(double value) : base(ValueType.Double, value)
        {
        }
    }

    public class VidFloatValueElement : VidValueElement<float>
    {
        public VidFloatValueElement(float value) : base(ValueType.Float, value)
        {
        }
    }

    public class VidUintValueElement : VidValueElement<uint>
    {
        public VidUintValueElement(uint value) : base(ValueType.Uint, value)
        {
        }
    }

    public class VidShortValueElement : VidValueElement<short>
    {
        public VidShortValueElement(short value) : base(ValueType.Short, value)
        {
        }
    }

    public class VidUshortValueElement : VidValueElement<ushort>
    {
        public VidUshortValueElement(ushort value) : base(ValueType.Ushort, value)
        {
        }
    }

    public class VidLongValueElement : VidValueElement<long>
    {
        public VidLongValueElement(long value) : base(ValueType.Long, value)
        {
        }
    }

    public class VidUlongValueElement : VidValueElement<ulong>
    {
        public VidUlongValueElement(ulong value) : base(ValueType.Ulong, value)
        {
        }
    }

    public class VidByteValueElement : VidValueElement<byte>
    {
        public VidByteValueElement(byte value) : base(ValueType.Byte, value)
        {
        }
    }

    /// <summary>
    /// The extended data of a VID file: values by tag.
    /// </summary>
    public class VidExtendedData
    {
        private const string Magic = "AVXD";

        public VidExtendedData(Dictionary<VidTag, IVidValue> data)
        {
            Data = data ?? new Dictionary<VidTag, IVidValue>();
        }

        public Dictionary<VidTag, IVidValue> Data { get; }

        public byte[] ToBytes()
        {
            return VidLayout.ToBytes(Magic, writer => VidLayout.WriteMap(writer, Data, WriteTag, WriteValue));
        }

        public static VidExtendedData FromBytes(byte[] bytes)
        {
            return VidLayout.FromBytes(bytes, Magic, (reader, version) =>
            {
                var data = new Dictionary<VidTag, IVidValue>();
                VidLayout.ReadMap(reader, data, r => new VidTag(r.ReadUInt16(), r.ReadUInt16()), ReadValue);
                return new VidExtendedData(data);
            });
        }

        private static void WriteTag(BinaryWriter writer, VidTag tag)
        {
            writer.Write(tag.Group);
            writer.Write(tag.Element);
        }

        private static void WriteValue(BinaryWriter writer, IVidValue value)
        {
            writer.Write((int)value.Type);
            VidLayout.WriteString(writer, Convert.ToString(value.GetValue(), CultureInfo.InvariantCulture));
        }

        private static IVidValue ReadValue(BinaryReader reader)
        {
            var type = (ValueType)reader.ReadInt32();
            var text = VidLayout.ReadString(reader);
            var culture = CultureInfo.InvariantCulture;
            switch (type)
            {
                case ValueType.String:
                    return new VidStringValueElement(text);
                case ValueType.Int:
                    return new VidIntegerValueElement(int.Parse(text, culture));
                case ValueType.Double:
                    return new VidDoubleValueElement(double.Parse(text, culture));
                case ValueType.Float:
                    return new VidFloatValueElement(float.Parse(text, culture));
                case ValueType.Uint:
                    return new VidUintValueElement(uint.Parse(text, culture));
                case ValueType.Short:
                    return new VidShortValueElement(short.Parse(text, culture));
                case ValueType.Ushort:
                    return new VidUshortValueElement(ushort.Parse(text, culture));
                case ValueType.Long:
                    return new VidLongValueElement(long.Parse(text, culture));
                case ValueType.Ulong:
                    return new VidUlongValueElement(ulong.Parse(text, culture));
                case ValueType.Byte:
                    return new VidByteValueElement(byte.Parse(text, culture));
                default:
                    throw new InvalidDataException($"Unknown extended-data value type {type}.");
            }
        }
    }
}
