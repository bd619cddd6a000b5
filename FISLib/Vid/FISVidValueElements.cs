/*
 * Defines the typed values stored in VID extended data. IFISVidValue exposes a FISValueType tag
 * and the value as an object. FISVidValueElement<T> stores the value in its real type, and each
 * subclass fixes both T and its tag, such as int with Int. The JSON converter reads Type and
 * GetValue when writing and picks the subclass by Type when reading, so each T must stay paired
 * with its tag.
 */
namespace FISLib.Vid
{
    /// <summary>
    /// VID扩展数据的值
    /// </summary>
    public interface IFISVidValue
    {
        /// <summary>
        /// 值的类型
        /// </summary>
        FISValueType Type { get; }

        /// <summary>
        /// 获得值
        /// </summary>
        object GetValue();
    }

    /// <summary>
    /// 某一类型的VID扩展数据值
    /// </summary>
    public abstract class FISVidValueElement<T> : IFISVidValue
    {
        protected FISVidValueElement(T value)
        {
            Value = value;
        }

        public T Value { get; set; }

        /// <summary>
        /// Each subclass returns the one member that names its T. The converter's ToValue relies on
        /// this pairing to parse the stored string back into the same subclass.
        /// </summary>
        public abstract FISValueType Type { get; }

        /// <summary>
        /// Returns the value boxed as object. A FISVidIntegerValueElement holding 5 returns a boxed
        /// int 5, which the converter writes as "5".
        /// </summary>
        public object GetValue()
        {
            return Value;
        }
    }

    public class FISVidStringValueElement : FISVidValueElement<string>
    {
        public FISVidStringValueElement(string value) : base(value)
        {
        }

        /// <summary>
        /// String is the only element type whose value can be null; the others wrap value types.
        /// </summary>
        public override FISValueType Type => FISValueType.String;
    }

    public class FISVidIntegerValueElement : FISVidValueElement<int>
    {
        public FISVidIntegerValueElement(int value) : base(value)
        {
        }

        public override FISValueType Type => FISValueType.Int;
    }

    public class FISVidDoubleValueElement : FISVidValueElement<double>
    {
        public FISVidDoubleValueElement(double value) : base(value)
        {
        }

        public override FISValueType Type => FISValueType.Double;
    }

    public class FISVidFloatValueElement : FISVidValueElement<float>
    {
        public FISVidFloatValueElement(float value) : base(value)
        {
        }

        public override FISValueType Type => FISValueType.Float;
    }

    /// <summary>
    /// Uint, Ushort and Ulong hold unsigned values, so a string such as "-1" stored under these
    /// tags throws OverflowException when parsed back.
    /// </summary>
    public class FISVidUintValueElement : FISVidValueElement<uint>
    {
        public FISVidUintValueElement(uint value) : base(value)
        {
        }

        public override FISValueType Type => FISValueType.Uint;
    }

    public class FISVidShortValueElement : FISVidValueElement<short>
    {
        public FISVidShortValueElement(short value) : base(value)
        {
        }

        public override FISValueType Type => FISValueType.Short;
    }

    public class FISVidUshortValueElement : FISVidValueElement<ushort>
    {
        public FISVidUshortValueElement(ushort value) : base(value)
        {
        }

        public override FISValueType Type => FISValueType.Ushort;
    }

    public class FISVidLongValueElement : FISVidValueElement<long>
    {
        public FISVidLongValueElement(long value) : base(value)
        {
        }

        public override FISValueType Type => FISValueType.Long;
    }

    public class FISVidUlongValueElement : FISVidValueElement<ulong>
    {
        public FISVidUlongValueElement(ulong value) : base(value)
        {
        }

        public override FISValueType Type => FISValueType.Ulong;
    }

    /// <summary>
    /// Holds 0 to 255; a stored string outside that range fails to parse back under the Byte tag.
    /// </summary>
    public class FISVidByteValueElement : FISVidValueElement<byte>
    {
        public FISVidByteValueElement(byte value) : base(value)
        {
        }

        public override FISValueType Type => FISValueType.Byte;
    }
}
