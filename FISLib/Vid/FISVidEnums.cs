namespace FISLib.Vid
{
    /// <summary>
    /// VID/VCE文件的打开方式
    /// </summary>
    public enum FISOperationMode
    {
        Read,
        Write,
    }

    /// <summary>
    /// VID文件中图像的编码格式
    /// </summary>
    public enum FISVidImageFormat
    {
        Jpeg,
        Png,
        /// <summary>
        /// 未编码的像素数据
        /// </summary>
        Raw,
    }

    /// <summary>
    /// 探头类型
    /// </summary>
    public enum FISAlsarenProbeType
    {
        Unknown,
        Linear,
        Convex,
        Phased,
    }

    /// <summary>
    /// 颈动脉3D数据的颈动脉侧别
    /// </summary>
    public enum FISCarotidType
    {
        Left,
        Right,
    }

    /// <summary>
    /// VID扩展数据值的类型
    /// </summary>
    public enum FISValueType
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
        Byte,
    }

    /// <summary>
    /// 上传的VID文件的类型
    /// </summary>
    public enum FISVidType
    {
        SingleImage,
        Movie,
    }
}
