/*
 * Holds VID extended data as a dictionary from tag to typed value and gives it a JSON form through
 * the attached converter. Write flattens the dictionary into a TransVidExtendedData, which is a
 * tag list and a value list at matching positions, with each value stored as an invariant-culture
 * string. Read parses each string back by its recorded FISValueType.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using FISLib.Vid.TransVid;

namespace FISLib.Vid
{
    /// <summary>
    /// VID扩展数据（进程内使用；跨进程传输见TransVidExtendedData）。
    /// JSON中写成TransVidExtendedData的形式（标签与值两个等长列表），以标签为键、接口为值的字典没有自己的JSON形式
    /// </summary>
    [JsonConverter(typeof(FISVidExtendedDataJsonConverter))]
    public class FISVidExtendedData
    {
        public FISVidExtendedData()
        {
        }

        /// <summary>
        /// Stores the given dictionary itself rather than a copy, so later changes to it show
        /// through Data.
        /// </summary>
        public FISVidExtendedData(Dictionary<FISVidTag, IFISVidValue> data)
        {
            Data = data;
        }

        public Dictionary<FISVidTag, IFISVidValue> Data { get; set; } = new Dictionary<FISVidTag, IFISVidValue>();
    }

    internal class FISVidExtendedDataJsonConverter : JsonConverter<FISVidExtendedData>
    {
        public override FISVidExtendedData Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            var trans = JsonSerializer.Deserialize<TransVidExtendedData>(ref reader, options);
            if (trans == null)
            {
                return null;
            }

            var data = new Dictionary<FISVidTag, IFISVidValue>();
            // Pairs tags and values by position and stops at the shorter list, so surplus entries
            // in the longer list are dropped. A tag that appears twice keeps its last value,
            // because the indexer overwrites.
            for (var i = 0; i < Math.Min(trans.FISVidTagList.Count, trans.TransVidValueList.Count); i++)
            {
                data[trans.FISVidTagList[i]] = ToValue(trans.TransVidValueList[i]);
            }

            return new FISVidExtendedData(data);
        }

        public override void Write(Utf8JsonWriter writer, FISVidExtendedData value, JsonSerializerOptions options)
        {
            // A null Data is written as two empty lists, and entries with a null key or a null
            // value are left out.
            var entries = (value.Data ?? new Dictionary<FISVidTag, IFISVidValue>()).Where(x => x.Key != null && x.Value != null).ToList();
            var trans = new TransVidExtendedData(entries.Select(x => x.Key).ToList(),
                entries.Select(x => new TransVidValue(x.Value.Type, Convert.ToString(x.Value.GetValue(), CultureInfo.InvariantCulture))).ToList());
            JsonSerializer.Serialize(writer, trans, options);
        }

        private static IFISVidValue ToValue(TransVidValue value)
        {
            var culture = CultureInfo.InvariantCulture;
            // Rebuilds the element subclass named by the recorded type. A null value or an unknown
            // type gives null. A string that does not fit its numeric type makes Parse throw: for
            // example, "300" tagged Byte overflows.
            switch (value?.Type)
            {
                case FISValueType.String:
                    return new FISVidStringValueElement(value.Value);
                case FISValueType.Int:
                    return new FISVidIntegerValueElement(int.Parse(value.Value, culture));
                case FISValueType.Double:
                    return new FISVidDoubleValueElement(double.Parse(value.Value, culture));
                case FISValueType.Float:
                    return new FISVidFloatValueElement(float.Parse(value.Value, culture));
                case FISValueType.Uint:
                    return new FISVidUintValueElement(uint.Parse(value.Value, culture));
                case FISValueType.Short:
                    return new FISVidShortValueElement(short.Parse(value.Value, culture));
                case FISValueType.Ushort:
                    return new FISVidUshortValueElement(ushort.Parse(value.Value, culture));
                case FISValueType.Long:
                    return new FISVidLongValueElement(long.Parse(value.Value, culture));
                case FISValueType.Ulong:
                    return new FISVidUlongValueElement(ulong.Parse(value.Value, culture));
                case FISValueType.Byte:
                    return new FISVidByteValueElement(byte.Parse(value.Value, culture));
                default:
                    return null;
            }
        }
    }
}
