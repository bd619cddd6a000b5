namespace FISLib.Notification
{
    /// <summary>
    /// 发给超声软件的Notification参数
    /// </summary>
    public class FISNotificationArgs
    {
        /// <summary>
        /// Notification类型
        /// </summary>
        public FISNotificationType NotificationType { get; set; }

        /// <summary>
        /// Notification参数
        /// </summary>
        public object Params { get; set; }
    }
}
