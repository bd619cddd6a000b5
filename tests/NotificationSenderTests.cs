/*
 * Stands in for the ultrasound software's notification endpoint with a JSON-RPC server on port
 * 8091. It checks that the static NotificationSender delivers only after Initialize. The finally
 * block returns both the sender and the server to a stopped state, so other tests start clean.
 */
using System.Collections.Generic;
using System.Text.Json;
using FISIMPL;
using FISLib.Notification;
using JsonRpcLite.Network;
using JsonRpcLite.Rpc;
using Xunit;

namespace FIS.Tests
{
    public class NotificationSenderTests
    {
        /// <summary>
        /// Plays the ultrasound software's notification service.
        /// </summary>
        private class ReceivedNotifications : IFISNotificationService
        {
            public List<FISNotificationArgs> Received { get; } = new List<FISNotificationArgs>();

            public void SendNotification(FISNotificationArgs notificationArgs)
            {
                // Locked so that concurrent deliveries cannot add to the list at the same time.
                lock (Received)
                {
                    Received.Add(notificationArgs);
                }
            }
        }

        [Fact]
        public void NotificationReachesTheUltrasoundSoftwareOnlyAfterInitialize()
        {
            var receiver = new ReceivedNotifications();
            var server = new JsonRpcServer();
            server.RegisterService<IFISNotificationService>(receiver);
            server.UseEngine(new JsonRpcHttpServerEngine("http://127.0.0.1:8091/"));
            server.Start();
            try
            {
                // Disposing first puts the shared sender in its uninitialized state, whatever ran
                // before.
                NotificationSender.Dispose();
                NotificationSender.SendNotification(new FISNotificationArgs { NotificationType = FISNotificationType.TipMsg, Params = true });
                Assert.Empty(receiver.Received);

                NotificationSender.Initialize();
                NotificationSender.SendNotification(new FISNotificationArgs { NotificationType = FISNotificationType.DeviceStatusChanged, Params = new Dictionary<string, int> { ["Status"] = 2 } });

                // This is asserted right after SendNotification with no wait, so delivery must be
                // finished when that call returns; the dropped first notification leaves exactly
                // one.
                var received = Assert.Single(receiver.Received);
                Assert.Equal(FISNotificationType.DeviceStatusChanged, received.NotificationType);
                // After the round trip, Params come back as a JsonElement, not as the dictionary
                // that was sent.
                Assert.Equal(2, ((JsonElement)received.Params).GetProperty("Status").GetInt32());
            }
            finally
            {
                NotificationSender.Dispose();
                server.Stop();
            }
        }
    }
}
