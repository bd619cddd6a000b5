/*
 * Carries extended data across processes as two lists matched by position: the tag at index i
 * belongs to the value at index i. Each value is kept as its FISValueType plus a string.
 */
using System;
using System.Collections.Generic;

namespace FISLib.Vid.TransVid
{
    /// <summary>
    /// 可跨进程传输的VID扩展数据：标签与值两个等长列表
    /// </summary>
    public class TransVidExtendedData
    {
        public TransVidExtendedData()
        {
        }

        public TransVidExtendedData(List<FISVidTag> fisVidTagList, List<TransVidValue> transVidValueList)
        {
            FISVidTagList = fisVidTagList;
            TransVidValueList = transVidValueList;
        }

        public List<FISVidTag> FISVidTagList { get; set; } = new List<FISVidTag>();

        public List<TransVidValue> TransVidValueList { get; set; } = new List<TransVidValue>();
    }

    /// <summary>
    /// 可跨进程传输的VID扩展数据值：类型与字符串形式的值
    /// </summary>
    public class TransVidValue
    {
        public TransVidValue()
        {
        }

        /// <summary>
        /// 由值类型构造；type可为FISValueType或VID库的值类型枚举，按同名成员对应FISValueType
        /// </summary>
        public TransVidValue(Enum type, string value)
        {
            // Maps the enum by member name. FISValueType.Double gives "Double" and parses back to
            // Double, and a member named Int in another enum maps to Int. A name that FISValueType
            // lacks throws ArgumentException, and type must not be null.
            Type = (FISValueType)Enum.Parse(typeof(FISValueType), type.ToString());
            Value = value;
        }

        public FISValueType Type { get; set; }

        public string Value { get; set; }
    }
}
