namespace Alsaren.FIS.TRTCClient.Common
{
    /// <summary>
    /// The TRTC client process that carries the consultation audio and video on Windows.
    /// </summary>
    public static class TRTCClientProcess
    {
        /// <summary>
        /// Process name of the TRTC client (FIS finishes it when the ultrasound software is gone).
        /// </summary>
        public const string Name = "Alsaren.FIS.TRTCClient";
    }
}
