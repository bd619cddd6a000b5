namespace Alsaren.vCloud.FIS.CrossPlatform.Common.Enum
{
    /// <summary>
    /// Kinds of hardware the hardware detector lists.
    /// </summary>
    public enum EnumHardwareType
    {
        Camera,
        Mic,
        Speaker
    }
}
