/*
 * Drives the upgrade and after-sales services of a FisHost against the shared Server instance,
 * connecting on port 8303 or on 9096, the port the test names call the old server. Packages and
 * files are published or uploaded to the server, then fetched back. Each test waits for the
 * notifications FIS raises to learn how a download, upload or remote maintenance step ended, and
 * only then checks the files on disk. The stopped and failed transfer cases also check that
 * neither the target nor a .tmp file is left. Helpers make repeatable byte arrays, poll a
 * condition and read the FIS log file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Alsaren.vCloud.Common.FIS;
using Alsaren.vCloud.Common.FIS.AfterSales.Model;
using Alsaren.vCloud.Protocol.Messages.Client.AfterSales;
using Alsaren.vCloud.Protocol.Messages.Upgrade;
using FISLib;
using FISLib.AfterSales;
using FISLib.Notification;
using FISLib.Upgrade;
using Xunit;

namespace FIS.Tests
{
    public class UpgradeAfterSalesTests
    {
        /// <summary>
        /// Every test in the class uses this one instance.
        /// </summary>
        private static vCloudStandInServer Server => vCloudStandInServer.Instance;

        private static byte[] Bytes(int length, int seed)
        {
            // Byte i is i*7+seed cut to its low eight bits by the unchecked cast. For example,
            // i=40 and seed=1 give 281, stored as 25. Different seeds give different contents of
            // the same length.
            return Enumerable.Range(0, length).Select(i => (byte)(i * 7 + seed)).ToArray();
        }

        /// <summary>
        /// The end of an upgrade download: 2 ended (or failed), 3 stopped, 4 no newer package; below that it is progress.
        /// </summary>
        private static void WaitForUpgradeEnd(FisHost host, double end)
        {
            // The payload here is a bare number. Only a DownloadProgressChanged equal to the given
            // end code matches, so progress values below 1 never satisfy it.
            host.WaitForNotification(FISNotificationType.DownloadProgressChanged, p => p.GetDouble() == end);
        }

        [Fact]
        public void PublishedPackageIsFoundByUniqueCodeAndDownloadedFromTheNewServer()
        {
            using (var host = new FisHost())
            {
                // This test runs against port 8303, unlike the old-server tests on 9096.
                host.Connect(8303);
                var data = Bytes(300000, 1);
                Server.PublishUpgradePackage("9.1.0", UpgradePlatform.Android, data, uniqueCode: "US-UPG-1");
                var upgrader = host.Service<IUpgraderService>();

                // The returned metadata carries the PackageToken that DownloadPackage takes, along
                // with the version and size checked below.
                var package = upgrader.GetPackageByUniqueCode("US-UPG-1", "127.0.0.1");
                var path = Path.Combine(host.Folder, "package.bin");
                upgrader.DownloadPackage(package.PackageToken, path);

                // The progress check comes after the end, so it relies on WaitForNotification also
                // matching notifications already raised. A 300000-byte package must have produced
                // at least one value strictly between 0 and 1.
                WaitForUpgradeEnd(host, 2);
                host.WaitForNotification(FISNotificationType.DownloadProgressChanged, p => p.GetDouble() > 0 && p.GetDouble() < 1);
                Assert.Equal("9.1.0", package.Version);
                Assert.Equal(data.Length, package.PackageSize);
                Assert.Equal(data, File.ReadAllBytes(path));
                // A finished download leaves no path.tmp beside the target file.
                Assert.False(File.Exists(path + ".tmp"));
            }
        }

        [Fact]
        public void OldServerGivesTheLatestPatchAnnouncesForcedOnesAndDownloadsForSonopostOnlyWhenNewer()
        {
            using (var host = new FisHost())
            {
                // On the old server the latest patch is asked for by patch type and platform
                // rather than by unique code.
                host.Connect(9096);
                var upgrader = host.Service<IUpgraderService>();
                Server.PublishUpgradePackage("5.0.2", UpgradePlatform.Windows, Bytes(10, 2), FISDevicePatchType.FISSDK);
                Server.PublishUpgradePackage("5.0.10", UpgradePlatform.Windows, Bytes(10, 3), FISDevicePatchType.FISSDK, isForce: true, description: "forced");
                Server.PublishUpgradePackage("6.0.0", UpgradePlatform.Android, Bytes(10, 4), FISDevicePatchType.FISSDK);
                var full = Bytes(100000, 5);
                // This package is published without a patch type, unlike the three FISSDK ones,
                // and is the full package the Sonopost downloads fetch.
                Server.PublishUpgradePackage("3.2.0", UpgradePlatform.Windows, full);

                // Of the Windows FISSDK packages 5.0.2 and 5.0.10, 5.0.10 is expected. That
                // requires comparing version parts as numbers, since as plain strings 5.0.2 sorts
                // after 5.0.10. The Android 6.0.0 does not count for Windows.
                var latest = upgrader.GetLatestPackageInfo(FISDevicePatchType.FISSDK, FISPlatform.Windows);
                // The package published with isForce shows up as a ForceUpgraded notification,
                // whose Description and FileUrl must match the latest package.
                var forced = host.WaitForNotification(FISNotificationType.ForceUpgraded);

                Assert.Equal("5.0.10", latest.Version);
                Assert.Equal("forced", forced.GetProperty("Description").GetString());
                Assert.Equal(latest.FileUrl, forced.GetProperty("FileUrl").GetString());

                var path = Path.Combine(host.Folder, "sonopost.bin");
                // The installed version 3.2.0 equals the published one, so nothing is written and
                // the end code is 4. Then 3.1.9 is older, so the full package is downloaded and
                // ends with 2.
                upgrader.DownloadPackageForSonopost(path, FISPlatform.Windows, "3.2.0");
                WaitForUpgradeEnd(host, 4);
                Assert.False(File.Exists(path));
                upgrader.DownloadPackageForSonopost(path, FISPlatform.Windows, "3.1.9");
                WaitForUpgradeEnd(host, 2);
                Assert.Equal(full, File.ReadAllBytes(path));
            }
        }

        [Fact]
        public void UnknownTokenAndStoppedPackageDownloadsEndWithoutAFile()
        {
            using (var host = new FisHost())
            {
                // A token the server does not know still ends with code 2, and neither the file
                // nor its .tmp may exist afterwards.
                host.Connect(8303);
                var upgrader = host.Service<IUpgraderService>();
                var path = Path.Combine(host.Folder, "package.bin");

                upgrader.DownloadPackage("no-such-token", path);
                WaitForUpgradeEnd(host, 2);
                Assert.False(File.Exists(path));
                Assert.False(File.Exists(path + ".tmp"));

                // The 4000000-byte package lets progress below 1 be seen before StopDownload. Its
                // FileToken is what DownloadPackage receives here.
                var package = Server.PublishUpgradePackage("9.9.9", UpgradePlatform.Android, Bytes(4000000, 6), uniqueCode: "US-UPG-2");
                upgrader.DownloadPackage(package.FileToken, path);
                host.WaitForNotification(FISNotificationType.DownloadProgressChanged, p => p.GetDouble() > 0 && p.GetDouble() < 1);
                upgrader.StopDownload();

                // A stopped download ends with code 3 and leaves no partial file behind.
                WaitForUpgradeEnd(host, 3);
                Assert.False(File.Exists(path));
                Assert.False(File.Exists(path + ".tmp"));
            }
        }

        [Fact]
        public void StoppingASecondOldServerDownloadLeavesTheFirstOneToFinish()
        {
            using (var host = new FisHost())
            {
                // On the old server, a second DownloadPackage starts while the first is below full
                // progress. StopDownload right after it must stop only the second.
                host.Connect(9096);
                var upgrader = host.Service<IUpgraderService>();
                var data = Bytes(4000000, 8);
                var package = Server.PublishUpgradePackage("9.9.8", UpgradePlatform.Android, data, uniqueCode: "US-UPG-3");
                var first = Path.Combine(host.Folder, "first.bin");
                var second = Path.Combine(host.Folder, "second.bin");

                upgrader.DownloadPackage(package.FileToken, first);
                host.WaitForNotification(FISNotificationType.DownloadProgressChanged, p => p.GetDouble() > 0 && p.GetDouble() < 1);
                upgrader.DownloadPackage(package.FileToken, second);
                upgrader.StopDownload();

                // Code 3 for the stopped second download is expected first, then 2 for the first
                // download, whose file must be complete.
                WaitForUpgradeEnd(host, 3);
                WaitForUpgradeEnd(host, 2);
                Assert.Equal(data, File.ReadAllBytes(first));
                Assert.False(File.Exists(second));
            }
        }

        [Fact]
        public void UploadedFileIsDownloadedBackWholeAndInParts()
        {
            using (var host = new FisHost())
            {
                // The result payload distinguishes outcomes by JSON kind: a successful upload
                // reports the server token as a string, and the other tests show a stop reported
                // as the number 3.
                host.Connect(8303);
                var afterSales = host.Service<IAfterSalesService>();
                var first = Bytes(150000, 7);
                var second = Bytes(1000, 8);

                var tokens = new List<string>();
                // Both files go through the same source path in turn. The predicate skips tokens
                // already collected, so the second wait cannot match the first result again.
                foreach (var data in new[] { first, second })
                {
                    var source = Path.Combine(host.Folder, "upload.bin");
                    File.WriteAllBytes(source, data);
                    afterSales.UploadFile(source);
                    tokens.Add(host.WaitForNotification(FISNotificationType.AfterSales_FISUploadResultRaised,
                        p => p.ValueKind == JsonValueKind.String && !tokens.Contains(p.GetString())).GetString());
                }
                // Full upload progress of 1 must have been reported at some point.
                host.WaitForNotification(FISNotificationType.AfterSales_FISUploadProgressChanged, p => p.GetDouble() == 1);

                var path = Path.Combine(host.Folder, "download.bin");
                afterSales.DownloadFile(tokens[0], path);
                // A DownloadResultRaised value of 1 marks a finished single download.
                host.WaitForNotification(FISNotificationType.AfterSales_FISDownloadResultRaised, p => p.GetInt32() == 1);
                Assert.Equal(first, File.ReadAllBytes(path));

                var joined = Path.Combine(host.Folder, "joined.bin");
                // DownloadLargeFile joins the files of the tokens in list order, so second
                // followed by first is expected. Completion is detected by polling for the file
                // rather than by a result code.
                afterSales.DownloadLargeFile(new List<string> { tokens[1], tokens[0] }, joined);
                Assert.True(WaitUntil(() => File.Exists(joined)));
                Assert.Equal(second.Concat(first).ToArray(), File.ReadAllBytes(joined));
                host.WaitForNotification(FISNotificationType.AfterSales_FISDownloadProgressChanged, p => p.GetDouble() == 1);
            }
        }

        [Fact]
        public void StoppedTransfersAndAnUnknownTokenEndWithoutAFileOnTheOldServer()
        {
            using (var host = new FisHost())
            {
                // On the old server, a stopped upload, a joined download with one unknown token
                // and a stopped download must each end without a file.
                host.Connect(9096);
                var afterSales = host.Service<IAfterSalesService>();
                var source = Path.Combine(host.Folder, "big.bin");
                File.WriteAllBytes(source, Bytes(4000000, 9));
                var path = Path.Combine(host.Folder, "download.bin");

                afterSales.UploadFile(source);
                // Waiting for some progress below 1 on the 4000000-byte file makes StopUpload land
                // while the upload is still running.
                host.WaitForNotification(FISNotificationType.AfterSales_FISUploadProgressChanged, p => p.GetDouble() < 1);
                afterSales.StopUpload();
                host.WaitForNotification(FISNotificationType.AfterSales_FISUploadResultRaised, p => p.ValueKind == JsonValueKind.Number && p.GetInt32() == 3);

                afterSales.UploadFile(source);
                var token = host.WaitForNotification(FISNotificationType.AfterSales_FISUploadResultRaised, p => p.ValueKind == JsonValueKind.String).GetString();
                // One unknown token in the list makes the whole joined download end with 2 and no
                // output file.
                afterSales.DownloadLargeFile(new List<string> { token, "no-such-token" }, path);
                host.WaitForNotification(FISNotificationType.AfterSales_FISDownloadResultRaised, p => p.GetInt32() == 2);
                Assert.False(File.Exists(path));

                afterSales.DownloadFile(token, path);
                // The stop comes after partial progress; a stopped download reports 3 and leaves
                // neither the file nor its .tmp.
                host.WaitForNotification(FISNotificationType.AfterSales_FISDownloadProgressChanged, p => p.GetDouble() < 1);
                afterSales.StopDownload();
                host.WaitForNotification(FISNotificationType.AfterSales_FISDownloadResultRaised, p => p.GetInt32() == 3);
                Assert.False(File.Exists(path));
                Assert.False(File.Exists(path + ".tmp"));
            }
        }

        [Fact]
        public void RemoteMaintenanceReachesTheUltrasoundSoftwareAndItsResultsReachTheServer()
        {
            using (var host = new FisHost())
            {
                // The server-side calls below address this client by the UniqueId that Connect
                // returns.
                var id = host.Connect(8303, "aftersales").UniqueId;
                var afterSales = host.Service<IAfterSalesService>();

                // The server pushes master, process and remote-maintenance changes. Each reaches
                // the host as a notification whose JSON mirrors the sent object's properties, with
                // enums as integers.
                Server.ChangeMaster(id, new MasterInfo { UserId = "eng-1", UserName = "Engineer" });
                Server.ChangeProcess(id, new ProcessInfo { Percent = 0.5, Status = FISProcessStatus.Running, DetailType = FISProcessDetailType.Upload });
                Server.StartRemoteMaintenance(id, new RemoteMaintenanceInfo
                {
                    RemoteMaintenanceType = FISRemoteMaintenanceType.GetLog, SenderId = "eng-1", Parameters = { new AdditionParameter { Name = "Days", TypeName = "Int32", Value = "3" } }
                });

                Assert.Equal("Engineer", host.WaitForNotification(FISNotificationType.AfterSales_FISMasterInfoChanged).GetProperty("UserName").GetString());
                var process = host.WaitForNotification(FISNotificationType.AfterSales_FISProcessInfoChanged);
                Assert.Equal(0.5, process.GetProperty("Percent").GetDouble());
                Assert.Equal((int)FISProcessStatus.Running, process.GetProperty("Status").GetInt32());
                var request = host.WaitForNotification(FISNotificationType.AfterSales_FISRemoteMaintenanceEventRaised);
                Assert.Equal("eng-1", request.GetProperty("SenderId").GetString());
                Assert.Equal("3", request.GetProperty("Parameters")[0].GetProperty("Value").GetString());
                Server.FinishSDKPatchDownload(id);
                // Its notification has no params: seen in the FIS log once sent.
                Assert.True(WaitUntil(() => ReadLog(host).Contains("NotificationType:AfterSales_FISApplyOnlinePatchResultRaised")));

                // Results flow the other way: the two sends and ForceDisconnect are recorded by
                // the server as messages for this id, in order, and are read back below.
                afterSales.SendProcessResultToServer(new FISProcessResult { TargetId = "eng-1", RunTaskType = FISProcessDetailType.Upload, RunTaskStatus = FISProcessStatus.Succeeded, Percent = 1, FileToken = "log-token" });
                afterSales.SendRemoteMaintenanceResultToServer(new FISRemoteMaintenanceResult { TargetId = "eng-1", RemoteMaintenanceType = FISRemoteMaintenanceType.GetLog, IsSuccess = true, FileData = new byte[] { 1, 2, 3 } });
                afterSales.ForceDisconnect();

                var messages = Server.GetAfterSalesMessages(id).ToList();
                // Exactly one message of each result type is expected, since Single throws when
                // there is none or more than one.
                var processResult = messages.OfType<ProcessReslut>().Single();
                Assert.Equal(("eng-1", FISProcessStatus.Succeeded, "log-token"), (processResult.TargetId, processResult.RunTaskStatus, processResult.FileToken));
                var maintenanceResult = messages.OfType<TerminalProcessResultRequest>().Single();
                Assert.Equal(new byte[] { 1, 2, 3 }, maintenanceResult.FileData.Data);
                // ForceDisconnect is recorded as a plain string and must be the last message.
                Assert.Equal("ForceDisconnect", messages.Last());
            }
        }

        /// <summary>
        /// Checks the condition up to 200 times with a 50 ms sleep after each false check, about 10
        /// s in all, then returns one final check. A condition that turns true during the last
        /// sleep still passes.
        /// </summary>
        private static bool WaitUntil(Func<bool> condition)
        {
            for (var i = 0; i < 200 && !condition(); i++)
            {
                System.Threading.Thread.Sleep(50);
            }
            return condition();
        }

        private static string ReadLog(FisHost host)
        {
            // The host folder must hold exactly one file under logs/FISLogs; Single throws
            // otherwise.
            var file = Directory.GetFiles(Path.Combine(host.Folder, "logs", "FISLogs")).Single();
            // FileShare.ReadWrite lets the log be read while FIS still has it open for writing.
            using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
