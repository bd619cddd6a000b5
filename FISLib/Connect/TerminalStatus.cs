namespace FISLib.Connect
{
    /// <summary>
    /// vCloud终端的登录状态
    /// </summary>
    public enum TerminalStatus
    {
        Offline,
        Logon,
    }
}
