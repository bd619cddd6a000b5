/*
 * Each test drives the connection service through FisHost over JSON-RPC and disposes it at the
 * end, so FIS is started and stopped once per test. The port sets the server flow: 8303 gives the
 * new server, and 9096 gives the old server, which keeps an organization list. Names built from
 * fresh GUIDs make each run's clinics and dongle accounts new, so the refusals and first-time
 * results asserted below never meet data left by an earlier test.
 */
using System;
using System.Security.Cryptography;
using System.Text;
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

                // DeviceStatusChanged params carry the status as the enum's integer value, so
                // Offline is cast before the comparison; the logon flag is read only after this
                // notification has arrived.
                host.WaitForNotification(FISNotificationType.DeviceStatusChanged, p => p.GetProperty("Status").GetInt32() == (int)TerminalStatus.Offline);
                Assert.False(connection.GetCurrentDeviceStatusIsLogon());
            }
        }

        [Fact]
        public void OldServerChangesOnlyToAKnownOrganizationUnlessToldToCreateIt()
        {
            using (var host = new FisHost())
            {
                var connection = host.Service<IConnectionService>();
                host.Connect(9096);
                // A fresh GUID makes the clinic unknown to the old server, which is what the
                // refusal two lines down depends on.
                var clinic = "Clinic " + Guid.NewGuid().ToString("N");

                // The lookup matches case-insensitively on part of the name: "test HOSP" finds
                // "Test Hospital", and the clinic is found below by its upper-cased name.
                Assert.Contains("Test Hospital", connection.GetOrganizations("test HOSP"));
                // With the create flag false, an unknown name is refused and the organization
                // stays unchanged. With the flag true it is created and becomes current.
                Assert.False(connection.UpdateDeviceOrganizationName(clinic, false));
                Assert.Equal("Test Hospital", connection.GetOrganizationName());
                Assert.True(connection.UpdateDeviceOrganizationName(clinic, true));
                Assert.Equal(clinic, connection.GetOrganizationName());
                Assert.Equal(new[] { clinic }, connection.GetOrganizations(clinic.ToUpperInvariant()));
                // A known name given in other letter case is accepted and stored in the server's
                // own casing, "Test Hospital".
                Assert.True(connection.UpdateDeviceOrganizationName("test hospital", false));
                Assert.Equal("Test Hospital", connection.GetOrganizationName());
                Assert.False(connection.SetIsEncryptedShow(true));

                // The new server keeps no organization list.
                host.Connect(8303);
                Assert.Null(connection.GetOrganizations("Test"));
                Assert.False(connection.UpdateDeviceOrganizationName(clinic, true));
                // The name left in place is the Organization that FisHost.Connect sends, since
                // neither call on the new server changed it.
                Assert.Equal("Test Hospital", connection.GetOrganizationName());
            }
        }

        [Fact]
        public void EmptyAccountStaysOfflineWhileADongleAccountLogsOnWithThePasswordFisDerives()
        {
            using (var host = new FisHost())
            {
                // An empty name and password with IsUserDefined true connect without logging on:
                // the status is Offline and no UniqueId is given.
                var empty = Connect(host, "", "", true);
                Assert.Equal(TerminalStatus.Offline, empty.Status);
                Assert.Null(empty.UniqueId);
                Assert.False(host.Service<IConnectionService>().GetCurrentDeviceStatusIsLogon());

                var dongleId = "DONGLE-" + Guid.NewGuid().ToString("N");
                // A non-user-defined account with a null password logs on. The next lines show
                // that FIS then uses the password it builds from the name.
                var byDongle = Connect(host, dongleId, null, false);
                Assert.Equal(TerminalStatus.Logon, byDongle.Status);

                // The same account, logged on with the derived password given by hand, gets the same id again.
                var derived = Convert.ToHexString(MD5.HashData(Encoding.Unicode.GetBytes("V1N" + dongleId + "N0"))).ToLower();
                Assert.Equal(byDongle.UniqueId, Connect(host, dongleId, derived, true).UniqueId);
            }
        }

        /// <summary>
        /// Unlike FisHost.Connect, this sets IsUserDefined and the password directly and sends no
        /// Organization, with default feature settings. It always targets port 8303, the new
        /// server.
        /// </summary>
        private static FISDeviceStatusInfo Connect(FisHost host, string name, string password, bool isUserDefined)
        {
            var info = new FISConnectionInfo
            {
                Server = new FISServerInfo("127.0.0.1", 8303, true),
                Account = new FISAccountInfo { Name = name, Password = password, IsUserDefined = isUserDefined },
                FISFeatureSettings = new FISFeatureSettings()
            };
            return host.Service<IConnectionService>().Connect(info, false, null, null);
        }
    }
}
