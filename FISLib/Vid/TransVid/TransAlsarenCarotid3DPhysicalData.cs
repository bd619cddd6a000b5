/*
 * Carries a carotid 3D data set across processes: the carotid side, the probe, and the visuals.
 * Base, 2D and 3D visuals are held in separate lists so each list keeps its own element type.
 */
using System.Collections.Generic;

namespace FISLib.Vid.TransVid
{
    /// <summary>
    /// 可跨进程传输的颈动脉3D物理数据；视图按类型分在三个列表中
    /// </summary>
    public class TransAlsarenCarotid3DPhysicalData
    {
        public TransAlsarenCarotid3DPhysicalData()
        {
        }

        /// <summary>
        /// Stores the given lists as they are, so passing null replaces an empty default with null.
        /// </summary>
        public TransAlsarenCarotid3DPhysicalData(FISCarotidType carotidType, FISAlsarenProbe alsarenProbe, List<TransAlsarenVisual> alsarenVisuals, List<TransAlsaren2DVisual> v2DVisuals, List<TransAlsaren3DVisual> v3DVisuals)
        {
            CarotidType = carotidType;
            AlsarenProbe = alsarenProbe;
            AlsarenVisuals = alsarenVisuals;
            V2DVisuals = v2DVisuals;
            V3DVisuals = v3DVisuals;
        }

        /// <summary>
        /// Defaults to Left, the first FISCarotidType member.
        /// </summary>
        public FISCarotidType CarotidType { get; set; }

        public FISAlsarenProbe AlsarenProbe { get; set; }

        public List<TransAlsarenVisual> AlsarenVisuals { get; set; } = new List<TransAlsarenVisual>();

        public List<TransAlsaren2DVisual> V2DVisuals { get; set; } = new List<TransAlsaren2DVisual>();

        public List<TransAlsaren3DVisual> V3DVisuals { get; set; } = new List<TransAlsaren3DVisual>();
    }
}
