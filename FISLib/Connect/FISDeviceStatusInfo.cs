/*
 * Returned by Connect and carried by FISDeviceStatusChanged: a terminal's unique id and its login
 * status.
 */
namespace FISLib.Connect
{
    /// <summary>
    /// 设备(终端)在vCloud上的状态
    /// </summary>
    public class FISDeviceStatusInfo
    {
        public string UniqueId { get; set; }

        public TerminalStatus Status { get; set; }
    }
}
