/*
 * Starts the real FIS program through FisProgram and checks how it behaves at start-up. On Windows
 * it pairs with an ultrasound process named over a pipe, serves every listed service, and exits
 * when that process ends. On Android it answers without pairing until it is told to stop
 * transmission. A third test writes Flutter log lines and translations through the running program
 * and then finds them in its log.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using FISLib;
using FISLib.Connect;
using FISLib.Log;
using FISLib.Translator;
using Xunit;

namespace FIS.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Each of these thirteen services must answer a call to an unknown method with the
        /// not-found error that names that service.
        /// </summary>
        private static readonly string[] _services =
        {
            "IConnectionService", "IRemedicalService", "IVStationService", "IVidService", "ITranslatorService", "IUpgraderService", "ITeachingService",
            "ILiveVideoService", "ILogService", "ITestService", "IConsultationService", "IAfterSalesService", "IHardwareService"
        };

        [Fact]
        public void WindowsFisPairsServesEveryServiceAndClosesWhenTheUltrasoundSoftwareEnds()
        {
            // The paired "ultrasound software": a copy of sleep under a name of its own.
            var name = "usw" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var exe = Path.Combine(Path.GetTempPath(), name);
            // A uniquely named copy of /bin/sleep gives a process whose name no other process
            // shares, so the test needs a system that has /bin/sleep.
            File.Copy("/bin/sleep", exe, true);
            var ultrasound = Process.Start(exe, "60");
            using (var fis = new FisProgram("Windows"))
            using (var pairPipe = new PipeClient("PipeForFISExeBootUpCheck", false))
            {
                pairPipe.Start();
                // The process name goes over the pipe as UTF-16 bytes (Encoding.Unicode).
                Assert.True(pairPipe.SendBytes(Encoding.Unicode.GetBytes(name)));

                Assert.Equal("1.0.0.0", fis.Service<IConnectionService>().GetCurrentFISPackageVersion());
                foreach (var service in _services)
                {
                    var error = FisProgram.Post(service, "NoSuchMethod").GetProperty("error");
                    Assert.Equal($"Method NoSuchMethod not found in {service}", error.GetProperty("message").GetString());
                }

                ultrasound.Kill();
                // Killing the paired process must make FIS exit on its own within 15 seconds and
                // log the close event.
                Assert.True(fis.Process.WaitForExit(15000));
                Assert.Contains("CloseFISExeEvent Start to Invoke", fis.ReadLog());
            }

            File.Delete(exe);
        }

        [Fact]
        public void AndroidFisAnswersWithoutPairingUntilJsonRpcTransmissionStops()
        {
            using (var fis = new FisProgram("Android"))
            {
                var connection = fis.Service<IConnectionService>();
                Assert.Equal("1.0.0.0", connection.GetCurrentFISPackageVersion());

                connection.StopJsonRpcTransmission();

                // After StopJsonRpcTransmission no call gets a result, yet the process keeps
                // running.
                Assert.False(FisProgram.Answers());
                Assert.False(fis.Process.HasExited);
            }
        }

        [Fact]
        public void FlutterLogLinesAndTranslationsThroughTheRunningProgram()
        {
            using (var fis = new FisProgram("Android"))
            {
                var log = fis.Service<ILogService>();
                Assert.True(log.WriteLogFromFlutter(new FISLogEventArgs(FISDeviceLogCategory.Warning, "scan page opened")).IsSuccess);
                // A null argument is refused and logged as an error, as the log checks below
                // confirm.
                Assert.False(log.WriteLogFromFlutter(null).IsSuccess);

                var translator = fis.Service<ITranslatorService>();
                translator.AddTranslateResource("zh-CN", new System.Collections.Generic.Dictionary<string, string> { ["Connect"] = "连接" });
                // The resource is added before switching to its language; Translate then returns
                // the added text for the key.
                translator.SetCurrentLanguage("zh-CN");
                Assert.Equal("连接", translator.Translate("Connect"));

                var lines = fis.ReadLog();
                Assert.Contains("[Warn] Flutter WriteLog:scan page opened", lines);
                Assert.Contains("[Error] WriteLogFromFlutter Fail,Arg is null", lines);
            }
        }
    }
}
