/*
 * Tests the vStation and test services of a FisHost against local TCP listeners that accept
 * connections and close them at once, which the tests treat as a reachable vStation or server. A
 * port from FreePort has nothing listening, so connections to it fail. Outcomes are read from
 * notifications, matched by JSON predicates built by VidData and Item, and from the FIS log file.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading.Tasks;
using FISLib.Notification;
using FISLib.Remedical;
using FISLib.Test;
using FISLib.vStation;
using Xunit;

namespace FIS.Tests
{
    public class VStationTestServiceTests
    {
        /// <summary>
        /// Something answering at 127.0.0.1:Port (a vStation or a vCloud server address): accepts connections and closes them.
        /// </summary>
        private class Answering : IDisposable
        {
            private readonly TcpListener _listener;

            public Answering(int port = 0)
            {
                // Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
                _listener = new TcpListener(IPAddress.Loopback, port);
                _listener.Start();
                Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
                // The accept loop runs in the background and disposes each client at once. Once
                // Dispose stops the listener, the pending accept throws and the empty catch ends
                // the loop.
                Task.Run(async () =>
                {
                    try
                    {
                        while (true)
                        {
                            (await _listener.AcceptTcpClientAsync()).Dispose();
                        }
                    }
                    catch (Exception)
                    {
                    }
                });
            }

            public int Port { get; }

            public void Dispose()
            {
                _listener.Stop();
            }
        }

        /// <summary>
        /// Binds a system-chosen port and releases it at once, giving a port where nothing answers.
        /// It stays that way until a later Answering(port) binds the same port.
        /// </summary>
        private static int FreePort()
        {
            using (var answering = new Answering())
            {
                return answering.Port;
            }
        }

        private static Func<JsonElement, bool> VidData(FISVidDataChangedType change, string path, FISUploadStatus status)
        {
            // Matches a vStationVidDataChanged payload by change type, file path and upload
            // status, comparing enums as their integer values.
            return p => p.GetProperty("ChangeType").GetInt32() == (int)change && p.GetProperty("VidData").GetProperty("VidFilePath").GetString() == path
                && p.GetProperty("VidData").GetProperty("Status").GetInt32() == (int)status;
        }

        private static Func<JsonElement, bool> Item(string id, FISVCloudServiceTestStatus status)
        {
            // Matches a test item notification by item id and status.
            return p => p.GetProperty("TestItemId").GetString() == id && p.GetProperty("Status").GetInt32() == (int)status;
        }

        private static string ReadLog(FisHost host)
        {
            var file = Directory.GetFiles(Path.Combine(host.Folder, "logs", "FISLogs")).Single();
            using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void UploadsExistingFilesToTheVStationAndReloadsWhatItKept()
        {
            using (var host = new FisHost())
            using (var vStation = new Answering())
            {
                var service = host.Service<IVStationService>();
                var file = Path.Combine(host.Folder, "a.vid");
                File.WriteAllBytes(file, new byte[] { 1, 2, 3 });

                service.UpdatevStation("127.0.0.1", vStation.Port.ToString(), 1000);
                Assert.True(service.TestConnection());
                // The .missing path does not exist, yet the existing file is still uploaded and
                // reported as an Update with status Uploaded.
                service.UploadFiles(new[] { file, file + ".missing" });

                host.WaitForNotification(FISNotificationType.vStationVidDataChanged, VidData(FISVidDataChangedType.Update, file, FISUploadStatus.Uploaded));
                // After disabling, TestConnection is false. Setting the address again and loading
                // the vStation data reports the kept file as an Add.
                service.DisablevStation();
                Assert.False(service.TestConnection());
                service.UpdatevStation("127.0.0.1", vStation.Port.ToString(), 1000);
                service.LoadvStationDatas();
                host.WaitForNotification(FISNotificationType.vStationVidDataChanged, VidData(FISVidDataChangedType.Add, file, FISUploadStatus.Uploaded));
                service.DeletevStationData(file);
                host.WaitForNotification(FISNotificationType.vStationVidDataChanged, VidData(FISVidDataChangedType.Delete, file, FISUploadStatus.Uploaded));
            }
        }

        [Fact]
        public void MissingFilesAreLoggedAndAFailedUploadIsUploadedAgainToTheUpdatedAddress()
        {
            using (var host = new FisHost())
            using (var vStation = new Answering())
            {
                var service = host.Service<IVStationService>();
                var file = Path.Combine(host.Folder, "b.vid");
                File.WriteAllBytes(file, new byte[] { 1 });
                // Pointing at a free port makes the connection test and the first real upload
                // fail.
                service.UpdatevStation("127.0.0.1", FreePort().ToString(), 1000);

                // A list whose only file is missing is logged as an InvalidDataException and
                // raises no notification.
                service.UploadFiles(new[] { file + ".missing" });
                Assert.Contains("VStationService UploadFiles Error:System.IO.InvalidDataException: The File Path List is Empty", ReadLog(host));

                Assert.False(service.TestConnection());
                service.UploadFiles(new[] { file });
                host.WaitForNotification(FISNotificationType.vStationVidDataChanged, VidData(FISVidDataChangedType.Update, file, FISUploadStatus.Failed));
                service.UpdatevStation("127.0.0.1", vStation.Port.ToString(), 1000);
                Assert.True(service.TestConnection());
                // The failed file is sent again to the address just set, which now answers.
                service.ReuploadFiles(new[] { file });
                host.WaitForNotification(FISNotificationType.vStationVidDataChanged, VidData(FISVidDataChangedType.Update, file, FISUploadStatus.Uploaded));
            }
        }

        [Fact]
        public void RunsTheVCloudTestItemsInOrderUntilTheyFinish()
        {
            using (var host = new FisHost())
            using (var server = new Answering())
            {
                var test = host.Service<ITestService>();

                // Four item ids are expected back; Excute runs them with a tester name unique to
                // this run.
                var ids = test.CreateVCloudService("127.0.0.1", server.Port, "1.0", host.Folder, 800, 600, "Color").ToList();
                test.Excute(true, true, "tester-" + Guid.NewGuid().ToString("N"));

                host.WaitForNotification(FISNotificationType.NOTIFY_TEST_FIS_TEST_FINISHED);
                Assert.Equal(4, ids.Count);
                // Each item must have a Passed notification, checked after the finish was already
                // awaited, with 0 as the extra argument.
                Assert.All(ids, id => host.WaitForNotification(FISNotificationType.NOTIFY_TEST_FIS_TEST_CHANGED, Item(id, FISVCloudServiceTestStatus.Passed), 0));
                // The live-video status must report live with the width given to
                // CreateVCloudService, 800.
                var live = host.WaitForNotification(FISNotificationType.NOTIFY_LIVEVIDEO_STATUS_CHANGED, p => p.GetProperty("IsLive").GetBoolean());
                Assert.Equal(800, live.GetProperty("LiveWidth").GetInt32());
            }
        }

        [Fact]
        public void AFailedItemStopsTheTestUntilItIsRetriedOrSkipped()
        {
            using (var host = new FisHost())
            {
                var test = host.Service<ITestService>();
                var port = FreePort();
                // The items are created against a free port, so the first item fails and its
                // MessageParam names the address it tried.
                var ids = test.CreateVCloudService("127.0.0.1", port, "1.0", host.Folder, 800, 600, "Color").ToList();

                test.Excute(false, false, null);
                var failed = host.WaitForNotification(FISNotificationType.NOTIFY_TEST_FIS_TEST_CHANGED, Item(ids[0], FISVCloudServiceTestStatus.Failed));
                Assert.Equal($"127.0.0.1:{port}", failed.GetProperty("MessageParam").GetString());

                // The port is bound only for the retry, which makes the first item pass.
                using (new Answering(port))
                {
                    test.Retry();
                    host.WaitForNotification(FISNotificationType.NOTIFY_TEST_FIS_TEST_CHANGED, Item(ids[0], FISVCloudServiceTestStatus.Passed));
                }
                // no terminal name: the logon fails; skipping it goes on to the disabled items and the end
                host.WaitForNotification(FISNotificationType.NOTIFY_TEST_FIS_TEST_CHANGED, Item(ids[1], FISVCloudServiceTestStatus.Failed));
                test.SkipCurrentItemTest();
                host.WaitForNotification(FISNotificationType.NOTIFY_TEST_FIS_TEST_FINISHED);
                Assert.All(ids.Skip(1), id => host.WaitForNotification(FISNotificationType.NOTIFY_TEST_FIS_TEST_CHANGED, Item(id, FISVCloudServiceTestStatus.Skipped), 0));
            }
        }

        [Fact]
        public void DeviceTestGivesWhatHappened()
        {
            using (var host = new FisHost())
            {
                var test = host.Service<ITestService>();
                var port = FreePort();
                var account = "device-" + Guid.NewGuid().ToString("N");

                // With nothing on the port the result is ConnectFail. With a listener, the same
                // account gives Success and a different password gives LoginFail.
                Assert.Equal(FISDeviceTestResult.ConnectFail, test.Test("127.0.0.1", port, account, "secret"));
                using (new Answering(port))
                {
                    Assert.Equal(FISDeviceTestResult.Success, test.Test("127.0.0.1", port, account, "secret"));
                    Assert.Equal(FISDeviceTestResult.LoginFail, test.Test("127.0.0.1", port, account, "wrong"));
                }
            }
        }
    }
}
