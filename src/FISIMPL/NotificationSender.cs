/*
 * Sends FIS notifications to a JSON-RPC notification service over HTTP on the local machine,
 * through a proxy that Initialize creates once. All state is static and shared by every caller.
 * SendNotification does nothing until Initialize has built the proxy, and after Dispose it does
 * nothing again until Initialize runs once more. A send that throws is logged and retried exactly
 * once, and errors never reach callers.
 */
using FISLib.Notification;
using JsonRpcLite.Network;
using JsonRpcLite.Rpc;
using Alsaren.IUS.Common.Log;

namespace FISIMPL
{
    /// <summary>
    /// 实现了Notification的sender端
    /// </summary>
    class NotificationSender
    {
        /// <summary>
        /// 消息的接收端
        /// </summary>
        private static IFISNotificationService _notificationService = null;

        /// <summary>
        /// Owns the HTTP engine behind the proxy; Dispose disposes and clears it.
        /// </summary>
        private static JsonRpcClient _client = null;

        /// <summary>
        /// Stops Initialize from building a second client and Dispose from releasing twice.
        /// </summary>
        private static bool _initialized = false;
        /// <summary>
        /// 发送Notification
        /// </summary>
        /// <param name="NotificationArgs">Notification参数</param>
        public static void SendNotification(FISNotificationArgs NotificationArgs)
        {
            try
            {
                // A null proxy means Initialize has not run or has failed, and the notification is
                // dropped without logging.
                if (_notificationService != null)
                {
                    _notificationService.SendNotification(NotificationArgs);

                    Logger.WriteLineInfo(string.Format("Notification Service Send Notification, NotificationType:{0},NotificationParams:{1}", NotificationArgs.NotificationType, System.Text.Json.JsonSerializer.Serialize(NotificationArgs.Params)));

                }
            }
            catch (System.Exception e)
            {
                Logger.WriteLineError(string.Format("Notification Service Send Notification failed , NotificationType:{0},NotificationParams:{1} , Error Message:{2}", NotificationArgs.NotificationType, System.Text.Json.JsonSerializer.Serialize(NotificationArgs.Params), e));

                // There is only one retry; a second failure is logged and the notification is
                // lost.
                try
                {
                    if (_notificationService != null)
                    {
                        _notificationService.SendNotification(NotificationArgs);

                        Logger.WriteLineInfo(string.Format("Notification Service Send Notification Second Time,NotificationType:{0}", NotificationArgs.NotificationType));
                    }
                }
                catch (System.Exception ex)
                {
                    Logger.WriteLineError(string.Format("Notification Service Send Notification failed Second Time,NotificationType:{0}, Error Message:{1}", NotificationArgs.NotificationType, ex));
                }
            }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public static void Initialize()
        {
            try
            {
                if (!_initialized)
                {
                    Logger.WriteLineInfo("Notification Sender Initialize");

                    _client = new JsonRpcClient();
                    var engine = new JsonRpcHttpClientEngine("http://127.0.0.1:8091/");
                    _client.UseEngine(engine);
                    // The flag is set only after the proxy exists, so if creating the client or
                    // engine throws, the flag stays false and a later Initialize call tries again.
                    _notificationService = _client.CreateProxy<IFISNotificationService>();

                    _initialized = true;
                }
            }
            catch (System.Exception e)
            {
                Logger.WriteLineError(string.Format("NotificationSender Initialize error:{0}", e));
            }
        }

        /// <summary>
        /// 释放
        /// </summary>
        public static void Dispose()
        {
            try
            {
                if (_initialized)
                {
                    Logger.WriteLineInfo("Notification Sender Dispose");

                    if (_client != null)
                    {
                        _client.Dispose();
                        _client = null;
                    }

                    // Clearing the proxy turns later SendNotification calls into no-ops instead of
                    // calls through a disposed client.
                    _notificationService = null;

                    // Resetting the flag lets Initialize create a fresh client later.
                    _initialized = false;
                }
            }
            catch (System.Exception e)
            {
                Logger.WriteLineError(string.Format("NotificationSender Dispose error:{0}", e));
            }

        }
    }
}
