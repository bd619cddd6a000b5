using System.Collections.Generic;

namespace FISLib.Vid
{
    /// <summary>
    /// VID扩展数据（进程内使用；跨进程传输见TransVidExtendedData）
    /// </summary>
    public class FISVidExtendedData
    {
        public FISVidExtendedData()
        {
        }

        public FISVidExtendedData(Dictionary<FISVidTag, IFISVidValue> data)
        {
            Data = data;
        }

        public Dictionary<FISVidTag, IFISVidValue> Data { get; set; } = new Dictionary<FISVidTag, IFISVidValue>();
    }
}
