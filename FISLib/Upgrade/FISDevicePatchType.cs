namespace FISLib.Upgrade
{
    /// <summary>
    /// 补丁类型
    /// </summary>
    public enum FISDevicePatchType
    {
        FISSDK,
        FISPackage,
    }
}
