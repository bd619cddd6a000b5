using FISLib.Connect;
using FISLib.Notification;
using Xunit;

namespace FIS.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void ConnectsToTheNewServerThenDisconnectsWithTheStatusNotification()
        {
            using (var host = new FisHost())
            {
                var connection = host.Service<IConnectionService>();

                var status = host.Connect(8303);

                Assert.Equal(TerminalStatus.Logon, status.Status);
                Assert.False(string.IsNullOrEmpty(status.UniqueId));
                Assert.True(connection.GetCurrentDeviceStatusIsLogon());

                connection.Disconnect();

                host.WaitForNotification(FISNotificationType.DeviceStatusChanged, p => p.GetProperty("Status").GetInt32() == (int)TerminalStatus.Offline);
                Assert.False(connection.GetCurrentDeviceStatusIsLogon());
            }
        }
    }
}
