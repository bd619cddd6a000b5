namespace Alsaren.FIS.TRTCClient.Common.Enum
{
    /// <summary>
    /// Channels of a Sonopost live stream: the main one and the auxiliary ones.
    /// </summary>
    public enum LiveChannelCategory
    {
        Main,
        Auxiliary1,
        Auxiliary2,
        Auxiliary3
    }
}
