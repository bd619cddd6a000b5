/*
 * Kinds of change to a scan data item; Add is the default.
 */
namespace FISLib.Remedical
{
    /// <summary>
    /// 数据(VID文件)变化类型
    /// </summary>
    public enum FISVidDataChangedType
    {
        Add,
        Update,
        Delete,
    }
}
