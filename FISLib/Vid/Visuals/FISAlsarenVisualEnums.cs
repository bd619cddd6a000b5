/*
 * Enumerations used by the visual and coordinate classes. Members take implicit values counting up
 * from 0, so inserting or reordering a member shifts the numbers of every member after it wherever
 * these are stored as numbers.
 */
namespace FISLib.Vid.Visuals
{
    /// <summary>
    /// 图像的显示布局
    /// </summary>
    public enum FISAlsarenDisplayMode
    {
        /// <summary>
        /// As the first member, Single is the default, so a new FISAlsarenVisual holds Single,
        /// Global and Tissue until its properties are set.
        /// </summary>
        Single,
        Dual,
        Quad,
    }

    /// <summary>
    /// 视图在显示布局中的位置
    /// </summary>
    public enum FISAlsarenVisualIndicator
    {
        Global,
        A,
        B,
        C,
        D,
    }

    /// <summary>
    /// 3D组织区域的位置（三个切面和体绘制）
    /// </summary>
    public enum FISAlsaren3DAreaIndicator
    {
        A,
        B,
        C,
        Volume,
    }

    /// <summary>
    /// 成像模式
    /// </summary>
    public enum FISAlsarenModeType
    {
        Tissue,
        Flow,
        Doppler,
        TimeMotion,
        Tissue3D,
    }

    /// <summary>
    /// 视图中区域的类型（逻辑坐标与物理坐标的键）
    /// </summary>
    public enum FISAlsarenVisualAreaType
    {
        /// <summary>
        /// There is no Tissue3D member, so 3D views cannot key areas here and keep them in a list
        /// instead.
        /// </summary>
        Tissue,
        Flow,
        Doppler,
        TimeMotion,
    }

    /// <summary>
    /// 逻辑坐标轴的单位
    /// </summary>
    public enum FISAlsarenUnit
    {
        None,
        Centimeter,
        Second,
        CentimeterPerSecond,
    }

    /// <summary>
    /// 物理坐标的类型
    /// </summary>
    public enum FISPhysicalCoordinateType
    {
        None,
        Normal,
        /// <summary>
        /// ConvexTissue through PWV double as JSON discriminators through nameof on the coordinate
        /// root.
        /// </summary>
        ConvexTissue,
        LinearTissue,
        ConvexTVTissue,
        LinearTVTissue,
        Doppler,
        MotionModeTissue,
        MAM,
        PWV,
    }
}
