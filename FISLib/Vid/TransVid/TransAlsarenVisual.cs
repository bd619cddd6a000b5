/*
 * Defines visuals in the form that crosses process boundaries. The base visual holds the display
 * mode, the indicator, the active mode type and the list of modes. The 2D subclass adds one
 * dictionary per coordinate class, each keyed by visual area type. The 3D subclass adds the tissue
 * areas.
 */
using System.Collections.Generic;
using FISLib.Vid.Visuals;

namespace FISLib.Vid.TransVid
{
    /// <summary>
    /// 可跨进程传输的视图：显示布局、位置与成像模式
    /// </summary>
    public class TransAlsarenVisual
    {
        public FISAlsarenDisplayMode DisplayMode { get; set; }

        public FISAlsarenVisualIndicator Indicator { get; set; }

        public FISAlsarenModeType ActiveModeType { get; set; }

        /// <summary>
        /// Starts empty; ActiveModeType is kept as its own value beside this list.
        /// </summary>
        public List<FISAlsarenMode> Modes { get; set; } = new List<FISAlsarenMode>();
    }

    /// <summary>
    /// 可跨进程传输的2D视图：逻辑坐标，以及按物理坐标类型分开保存的物理坐标
    /// </summary>
    public class TransAlsaren2DVisual : TransAlsarenVisual
    {
        /// <summary>
        /// Each dictionary holds at most one coordinate per area type. An area can therefore have
        /// one logical coordinate and one coordinate of each physical class at the same time.
        /// Calling Add again for the same area throws, while the indexer replaces the entry.
        /// </summary>
        public Dictionary<FISAlsarenVisualAreaType, FISAlsarenLogicalCoordinate> LogicalCoordinates { get; set; } = new Dictionary<FISAlsarenVisualAreaType, FISAlsarenLogicalCoordinate>();

        /// <summary>
        /// Physical coordinates sit in one dictionary per coordinate class, so reading a given
        /// class needs no type check on the entries.
        /// </summary>
        public Dictionary<FISAlsarenVisualAreaType, FISAlsarenConvexTissuePhysicalCoordinate> ConvexTissuePhysicalCoordinates { get; set; } = new Dictionary<FISAlsarenVisualAreaType, FISAlsarenConvexTissuePhysicalCoordinate>();

        public Dictionary<FISAlsarenVisualAreaType, FISAlsarenLinearTissuePhysicalCoordinate> AlsarenLinearTissuePhysicalCoordinates { get; set; } = new Dictionary<FISAlsarenVisualAreaType, FISAlsarenLinearTissuePhysicalCoordinate>();

        public Dictionary<FISAlsarenVisualAreaType, FISAlsarenConvexTVTissuePhysicalCoordinate> AlsarenConvexTVTissuePhysicalCoordinates { get; set; } = new Dictionary<FISAlsarenVisualAreaType, FISAlsarenConvexTVTissuePhysicalCoordinate>();

        public Dictionary<FISAlsarenVisualAreaType, FISAlsarenLinearTVTissuePhysicalCoordinate> AlsarenLinearTVTissuePhysicalCoordinates { get; set; } = new Dictionary<FISAlsarenVisualAreaType, FISAlsarenLinearTVTissuePhysicalCoordinate>();

        public Dictionary<FISAlsarenVisualAreaType, FISAlsarenDopplerPhysicalCoordinate> AlsarenDopplerPhysicalCoordinates { get; set; } = new Dictionary<FISAlsarenVisualAreaType, FISAlsarenDopplerPhysicalCoordinate>();

        public Dictionary<FISAlsarenVisualAreaType, FISAlsarenTissueTimeMotionPhysicalCoordinate> AlsarenTissueTimeMotionPhysicalCoordinates { get; set; } = new Dictionary<FISAlsarenVisualAreaType, FISAlsarenTissueTimeMotionPhysicalCoordinate>();

        public Dictionary<FISAlsarenVisualAreaType, FISAlsarenMAMPhysicalCoordinate> AlsarenMAMPhysicalCoordinates { get; set; } = new Dictionary<FISAlsarenVisualAreaType, FISAlsarenMAMPhysicalCoordinate>();

        public Dictionary<FISAlsarenVisualAreaType, FISAlsarenPWVPhysicalCoordinate> AlsarenPWVPhysicalCoordinates { get; set; } = new Dictionary<FISAlsarenVisualAreaType, FISAlsarenPWVPhysicalCoordinate>();
    }

    /// <summary>
    /// 可跨进程传输的3D视图：各组织区域
    /// </summary>
    public class TransAlsaren3DVisual : TransAlsarenVisual
    {
        /// <summary>
        /// Starts empty. A 3D visual carries tissue areas instead of the 2D coordinate
        /// dictionaries, and both subclasses share the base members.
        /// </summary>
        public List<FISAlsarenTissue3DArea> Tissue3DAreas { get; set; } = new List<FISAlsarenTissue3DArea>();
    }
}
