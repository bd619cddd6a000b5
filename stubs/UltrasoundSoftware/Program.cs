// Stand-in for the ultrasound software: starts the FIS program as the ultrasound software does, pairs with it over
// PipeForFISExeBootUpCheck (Windows), serves IFISNotificationService on 127.0.0.1:8091 printing each notification
// as a JSON line, and runs until stopped (Ctrl+C or SIGTERM). When it ends, FIS's watchdog closes FIS.
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using FISLib;
using FISLib.Notification;
using JsonRpcLite.Network;
using JsonRpcLite.Rpc;

namespace UltrasoundSoftware
{
    internal class PrintingNotificationService : IFISNotificationService
    {
        private static readonly JsonSerializerOptions _options = new JsonSerializerOptions { Converters = { new JsonStringEnumConverter() } };

        public void SendNotification(FISNotificationArgs notificationArgs)
        {
            Console.WriteLine(JsonSerializer.Serialize(notificationArgs, _options));
        }
    }

    internal class Program
    {
        private static int Main(string[] args)
        {
            var platform = args.Length > 0 ? Enum.Parse<FISPlatform>(args[0], true) : FISPlatform.Windows;

            var notificationServer = new JsonRpcServer();
            notificationServer.RegisterService<IFISNotificationService>(new PrintingNotificationService());
            notificationServer.UseEngine(new JsonRpcHttpServerEngine("http://127.0.0.1:8091/"));
            notificationServer.Start();

            var fisDll = Path.Combine(AppContext.BaseDirectory, "FIS.dll");
            var logDirectory = Path.Combine(AppContext.BaseDirectory, "FISData");
            var fis = Process.Start("dotnet", new[] { fisDll, platform.ToString(), "UltrasoundStandIn", logDirectory });
            Console.WriteLine($"Started FIS ({platform}), process {fis.Id}, logs under {Path.Combine(logDirectory, "FISLogs")}");

            if (platform == FISPlatform.Windows)
            {
                using (var pairPipe = new PipeClient("PipeForFISExeBootUpCheck", false))
                {
                    pairPipe.Start();
                    var processName = Encoding.Unicode.GetBytes(Process.GetCurrentProcess().ProcessName);
                    var paired = false;
                    for (var i = 0; i < 120 && !paired && !fis.HasExited; i++)
                    {
                        paired = pairPipe.SendBytes(processName);
                        if (!paired)
                        {
                            Thread.Sleep(500);
                        }
                    }

                    Console.WriteLine(paired ? "Paired with FIS" : "Pairing with FIS failed");
                }
            }

            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, c =>
            {
                c.Cancel = true;
                stop.Set();
            }))
            {
                fis.EnableRaisingEvents = true;
                fis.Exited += (sender, e) => stop.Set();
                stop.Wait();
            }

            // On Windows FIS's watchdog closes FIS once this process has ended.
            if (!fis.HasExited && platform != FISPlatform.Windows)
            {
                fis.Kill();
                fis.WaitForExit();
            }

            notificationServer.Stop();
            Console.WriteLine("Ultrasound software stand-in stopped");
            return 0;
        }
    }
}
