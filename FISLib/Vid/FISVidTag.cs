/*
 * Identifies one extended-data entry by a 16-bit group and a 16-bit element. Two tags are equal
 * when both numbers match, which lets them key a dictionary.
 */
namespace FISLib.Vid
{
    /// <summary>
    /// VID扩展数据的标签（组号与元素号）
    /// </summary>
    public class FISVidTag
    {
        public FISVidTag()
        {
        }

        public FISVidTag(ushort group, ushort element)
        {
            Group = group;
            Element = element;
        }

        public ushort Group { get; set; }

        public ushort Element { get; set; }

        public override bool Equals(object obj)
        {
            return obj is FISVidTag other && other.Group == Group && other.Element == Element;
        }

        public override int GetHashCode()
        {
            // Group goes into the high 16 bits: group 0x0010 with element 0x0020 gives 0x00100020.
            return (Group << 16) | Element;
        }

        public override string ToString()
        {
            // Prints both numbers as four hex digits, so that tag reads (0010,0020).
            return $"({Group:X4},{Element:X4})";
        }
    }
}
