/*
 * Covers the teaching and log services of a hosted FIS against the old server on port 9096:
 * student login, capture uploads with re-upload, log file uploads, and a log rule pushed from the
 * server. Results come back as notifications and as what vCloudStandInServer stored for an account
 * or a student. WriteLog puts log files into the host folder, each named by a time stamp with a
 * ".log" suffix.
 */
using System;
using System.IO;
using System.Linq;
using Alsaren.vCloud.Common.FIS;
using Alsaren.vCloud.Common.FIS.Log;
using FISLib;
using FISLib.Log;
using FISLib.Notification;
using FISLib.Remedical;
using FISLib.Teaching;
using Xunit;

namespace FIS.Tests
{
    public class TeachingLogTests
    {
        [Fact]
        public void StudentLogsInAndUploadsACaptureToTheServer()
        {
            using (var host = new FisHost())
            {
                host.Connect(9096);
                var teaching = host.Service<ITeachingService>();
                var name = "student-" + Guid.NewGuid().ToString("N");

                Assert.Equal(FISStudentAccountState.Logon, teaching.StudentLogin(name, "pw"));
                // This notification's payload is the bare state number.
                host.WaitForNotification(FISNotificationType.NOTIFY_TEST_TEACHING_Student_Account_StateChanged, p => p.GetInt32() == (int)FISStudentAccountState.Logon);
                var student = teaching.GetCurrentStudentInfo();
                Assert.Equal(name, student.StudentName);

                var capture = Path.Combine(host.Folder, "capture.vid");
                File.WriteAllBytes(capture, new byte[] { 1, 2, 3 });
                teaching.UploadCaptureData(capture, FISUploadStatus.NotStarted);

                WaitForCapture(host, FISUploadStatus.Uploaded);
                // A capture made by a logged-in student is stored under the student's Id.
                var stored = vCloudStandInServer.Instance.GetFiles(student.StudentId).Single();
                Assert.Equal("capture.vid", stored.FileName);
                Assert.Equal(new byte[] { 1, 2, 3 }, stored.Data);
            }
        }

        [Fact]
        public void RefusedStudentLoginLeavesNoStudent()
        {
            using (var host = new FisHost())
            {
                host.Connect(9096);
                var teaching = host.Service<ITeachingService>();

                // An empty password is refused, and no student Id is left set.
                Assert.Equal(FISStudentAccountState.LogonFailed, teaching.StudentLogin("student", ""));
                host.WaitForNotification(FISNotificationType.NOTIFY_TEST_TEACHING_Student_Account_StateChanged, p => p.GetInt32() == (int)FISStudentAccountState.LogonFailed);
                Assert.Null(teaching.GetCurrentStudentInfo().StudentId);
            }
        }

        [Fact]
        public void CaptureOfAMissingFileFailsAndUploadsWhenReUploadedOnceTheFileIsThere()
        {
            using (var host = new FisHost())
            {
                var status = host.Connect(9096);
                var teaching = host.Service<ITeachingService>();
                var capture = Path.Combine(host.Folder, "late.vid");

                // The file does not exist yet, so the first upload fails.
                teaching.UploadCaptureData(capture, FISUploadStatus.NotStarted);
                WaitForCapture(host, FISUploadStatus.Failed);

                File.WriteAllBytes(capture, new byte[] { 7 });
                // Re-upload goes by path, and with no student logged in the file is stored under
                // the connection's UniqueId.
                teaching.ReUploadCaptureData(new[] { capture });
                WaitForCapture(host, FISUploadStatus.Uploaded);
                Assert.Contains(vCloudStandInServer.Instance.GetFiles(status.UniqueId), f => f.FileName == "late.vid");
            }
        }

        [Fact]
        public void TwoLogFilesAreUploadedWithTheTimesOfTheirNames()
        {
            using (var host = new FisHost())
            {
                var status = host.Connect(9096, "log-" + Guid.NewGuid().ToString("N"));

                // Names are local times written as year, month, day, hour, minute and second
                // digits. The second name is one hour after the first, so ordering by
                // DeviceLogTime puts "first" first.
                Assert.True(host.Service<ILogService>().UploadLogFiles(new[] { WriteLog(host, "20261210101500", "first"), WriteLog(host, "20261210111500", "second") }));

                var logs = vCloudStandInServer.Instance.GetUploadedLogs(status.UniqueId).OrderBy(l => l.DeviceLogTime).ToList();
                Assert.Equal(new[] { "first", "second" }, logs.Select(l => l.LogContent));
                // The time parsed from the name is taken as local time and stored as UTC.
                Assert.Equal(new DateTime(2026, 12, 10, 10, 15, 0, DateTimeKind.Local).ToUniversalTime(), logs[0].DeviceLogTime);
            }
        }

        [Fact]
        public void BadlyNamedEmptyOrMissingLogFilesAreSkipped()
        {
            using (var host = new FisHost())
            {
                var status = host.Connect(9096, "log-" + Guid.NewGuid().ToString("N"));
                // Skipped are a name that is not a time stamp, one whose month digits are 13, an
                // empty file and a path never written. UploadLogFiles still returns true, and only
                // "good" reaches the server.
                var paths = new[]
                {
                    WriteLog(host, "today", "bad name"), WriteLog(host, "20261340101500", "no such month"), WriteLog(host, "20261210121500", ""),
                    Path.Combine(host.Folder, "20261210131500.log"), WriteLog(host, "20261210141500", "good")
                };

                Assert.True(host.Service<ILogService>().UploadLogFiles(paths));

                Assert.Equal(new[] { "good" }, vCloudStandInServer.Instance.GetUploadedLogs(status.UniqueId).Select(l => l.LogContent));
            }
        }

        [Fact]
        public void LogRuleChangedByTheServerReachesTheUltrasoundSoftware()
        {
            using (var host = new FisHost())
            {
                host.Connect(9096);
                var log = host.Service<ILogService>();
                var before = log.GetUploadLogRule();
                try
                {
                    vCloudStandInServer.Instance.ChangeUploadLogRule(new UploadLogRule(FISUploadLogStatus.Enabled, FISUploadLogRuleType.Automatic, new[] { FISDeviceLogCategory.Info }));

                    // The server's rule change reaches FIS as an IsLogRuleChanged notification,
                    // and the service then reports the new categories.
                    host.WaitForNotification(FISNotificationType.IsLogRuleChanged, p => p.GetProperty("RuleType").GetInt32() == (int)FISUploadLogRuleType.Automatic);
                    Assert.Equal(new[] { FISDeviceLogCategory.Info }, log.GetUploadLogRule().LogCategories);
                }
                finally
                {
                    vCloudStandInServer.Instance.ChangeUploadLogRule(new UploadLogRule(before.UploadLogStatus, before.RuleType, before.LogCategories));
                }
            }
        }

        private static void WaitForCapture(FisHost host, FISUploadStatus status)
        {
            // Matches on status only, not on which file the capture is.
            host.WaitForNotification(FISNotificationType.NOTIFY_TEST_Teaching_Capture_Data_Changed, p => p.GetProperty("VidData").GetProperty("Status").GetInt32() == (int)status);
        }

        private static string WriteLog(FisHost host, string name, string content)
        {
            var path = Path.Combine(host.Folder, name + ".log");
            File.WriteAllText(path, content);
            return path;
        }
    }
}
