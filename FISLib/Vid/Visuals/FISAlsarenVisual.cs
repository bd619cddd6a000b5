/*
 * Describes one image view for JSON storage: its layout, its position in the layout, the active
 * imaging mode and the list of modes. 2D views add dictionaries of coordinates keyed by area, and
 * 3D views add a list of tissue areas. The base class is registered under its own discriminator,
 * so plain base instances also round-trip as JSON.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace FISLib.Vid.Visuals
{
    /// <summary>
    /// 图像的视图：显示布局、位置与成像模式（JSON中以$type区分2D/3D视图）
    /// </summary>
    [JsonDerivedType(typeof(FISAlsarenVisual), "Visual")]
    [JsonDerivedType(typeof(FISAlsaren2DVisual), "2D")]
    [JsonDerivedType(typeof(FISAlsaren3DVisual), "3D")]
    public class FISAlsarenVisual
    {
        public FISAlsarenDisplayMode DisplayMode { get; set; }

        public FISAlsarenVisualIndicator Indicator { get; set; }

        public FISAlsarenModeType ActiveModeType { get; set; }

        public List<FISAlsarenMode> Modes { get; set; } = new List<FISAlsarenMode>();
    }

    /// <summary>
    /// 2D视图：各区域的逻辑坐标与物理坐标
    /// </summary>
    public class FISAlsaren2DVisual : FISAlsarenVisual
    {
        /// <summary>
        /// The two dictionaries share a key type, but nothing ties their key sets together, so an
        /// area may have a logical coordinate and no physical one. Each physical value is written
        /// with its own $type.
        /// </summary>
        public Dictionary<FISAlsarenVisualAreaType, FISAlsarenLogicalCoordinate> LogicalCoordinates { get; set; } = new Dictionary<FISAlsarenVisualAreaType, FISAlsarenLogicalCoordinate>();

        public Dictionary<FISAlsarenVisualAreaType, FISAlsarenPhysicalCoordinate> PhysicalCoordinates { get; set; } = new Dictionary<FISAlsarenVisualAreaType, FISAlsarenPhysicalCoordinate>();
    }

    /// <summary>
    /// 3D视图：各组织区域
    /// </summary>
    public class FISAlsaren3DVisual : FISAlsarenVisual
    {
        public List<FISAlsarenTissue3DArea> Tissue3DAreas { get; set; } = new List<FISAlsarenTissue3DArea>();
    }
}
