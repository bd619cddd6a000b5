namespace FISLib.Notification
{
    /// <summary>
    /// 超声软件一端接收Notification的服务
    /// </summary>
    public interface IFISNotificationService
    {
        /// <summary>
        /// 发送Notification
        /// </summary>
        void SendNotification(FISNotificationArgs notificationArgs);
    }
}
