/*
 * The constructor's order matters. The notification server on 8091 is listening before FIS starts.
 * The log and FIS folders and the hardware detector are set before FISIMPL.Start. On Windows the
 * pairing thread is already retrying when Start is called. Only after Start does the client point
 * at FIS's JSON-RPC port 8090 and send the machine info. Every notification is kept in one list
 * that is never cleared, and WaitForNotification searches all of it, so a notification that
 * arrived before the wait still matches. Both ports are fixed, so only one FisHost can exist at a
 * time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using Alsaren.vCloud.FIS.CrossPlatform.Common;
using FISLib;
using FISLib.Connect;
using FISLib.Notification;
using JsonRpcLite.Network;
using JsonRpcLite.Rpc;

namespace FIS.Tests
{
    /// <summary>
    /// Starts FISIMPL in this process as the FIS program does (JSON-RPC mode, stand-in hardware detector), plays the
    /// ultrasound software (pairing on Windows, the notification service on 8091) and calls the services over JSON-RPC.
    /// The test itself plays the remote side through vCloudStandInServer.Instance.
    /// </summary>
    internal class FisHost : IDisposable, IFISNotificationService
    {
        private readonly JsonRpcServer _notificationServer = new JsonRpcServer();
        private readonly JsonRpcClient _client = new JsonRpcClient();
        /// <summary>
        /// All notifications received so far. The list is also the lock and the monitor object that
        /// SendNotification pulses and WaitForNotification waits on.
        /// </summary>
        private readonly List<FISNotificationArgs> _notifications = new List<FISNotificationArgs>();

        public FisHost(FISPlatform platform = FISPlatform.Android)
        {
            // A new GUID folder per host keeps logs, transfer folders and stores apart between
            // tests.
            Folder = Path.Combine(Path.GetTempPath(), "fis-host-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Folder, "logs"));
            _notificationServer.RegisterService<IFISNotificationService>(this);
            _notificationServer.UseEngine(new JsonRpcHttpServerEngine("http://127.0.0.1:8091/"));
            _notificationServer.Start();

            FISIMPL.FISIMPL.InitFISLogPath(Path.Combine(Folder, "logs"), platform, Folder);
            CrossPlatformHelper.Instance.HardwareDetector = new Devices.StandInHardwareDetector();
            if (platform == FISPlatform.Windows)
            {
                // Pairing runs on its own thread so the constructor can go on to FISIMPL.Start
                // while it retries. It tries up to 100 times, 200 ms apart (about 20 s), and stops
                // at the first SendBytes that returns true. It sends this process's name as UTF-16
                // bytes.
                new Thread(() =>
                {
                    using (var pairPipe = new PipeClient("PipeForFISExeBootUpCheck", false))
                    {
                        pairPipe.Start();
                        var processName = Encoding.Unicode.GetBytes(Process.GetCurrentProcess().ProcessName);
                        for (var i = 0; i < 100 && !pairPipe.SendBytes(processName); i++)
                        {
                            Thread.Sleep(200);
                        }
                    }
                }).Start();
            }

            FISIMPL.FISIMPL.Start("TestMachine", platform);
            _client.UseEngine(new JsonRpcHttpClientEngine("http://127.0.0.1:8090/"));
            // The language "en" and theme "Dark" given here show up at the end of the consultation
            // URL on the new server.
            Service<IConnectionService>().UpdateUltrasoundMachineInfo(new UltrasoundMachineInfo("US-1", "SN-1", false, "cpu", "os", "1.0", "Color", "en", 1920, 1080, "Dark") { Platform = platform });
        }

        /// <summary>
        /// The FIS folder (transfer folders, stores) of this run.
        /// </summary>
        public string Folder { get; }

        public T Service<T>()
        {
            // Each call makes a new proxy, and all proxies go through the one client pointed at
            // port 8090.
            return _client.CreateProxy<T>();
        }

        /// <summary>
        /// Connects to a server address where nothing answers, so FIS's own port rules choose old (9096) or new server.
        /// </summary>
        public FISDeviceStatusInfo Connect(int port, string account = "doctor", string password = "secret", bool remedical = true, bool teaching = true, bool afterSales = true, bool consultation = true)
        {
            var info = new FISConnectionInfo
            {
                Server = new FISServerInfo("127.0.0.1", port, true),
                Account = new FISAccountInfo { Name = account, Password = password, IsUserDefined = true },
                Organization = "Test Hospital",
                FISFeatureSettings = new FISFeatureSettings { RemedicalEnabled = remedical, TeachingEnabled = teaching, AfterSalesEnabled = afterSales, ConsultationEnabled = consultation }
            };
            return Service<IConnectionService>().Connect(info, false, null, null);
        }

        /// <summary>
        /// Called by the JSON-RPC server on its own thread for each notification FIS sends.
        /// PulseAll wakes every waiter, and each one then rescans the list for its own match.
        /// </summary>
        void IFISNotificationService.SendNotification(FISNotificationArgs notificationArgs)
        {
            lock (_notifications)
            {
                _notifications.Add(notificationArgs);
                Monitor.PulseAll(_notifications);
            }
        }

        /// <summary>
        /// Waits for a notification of the type whose params match, and returns its params.
        /// </summary>
        public JsonElement WaitForNotification(FISNotificationType type, Func<JsonElement, bool> match = null, int timeout = 10000)
        {
            // The deadline is fixed once. After each wake-up only the time left is waited: with a
            // 10000 ms timeout and an unrelated notification at 3 s, the next wait is about 7 s.
            var end = DateTime.Now.AddMilliseconds(timeout);
            lock (_notifications)
            {
                while (true)
                {
                    // Params are cast to JsonElement, so the predicate works on raw JSON; the
                    // unboxing cast throws if Params holds anything else.
                    var found = _notifications.FirstOrDefault(n => n.NotificationType == type && (match == null || match((JsonElement)n.Params)));
                    if (found != null)
                    {
                        return (JsonElement)found.Params;
                    }

                    var left = end - DateTime.Now;
                    if (left <= TimeSpan.Zero)
                    {
                        throw new TimeoutException($"No {type} notification arrived");
                    }

                    // Monitor.Wait releases the lock, so SendNotification can add while this
                    // waits. After a pulse or a timeout the loop scans again and checks the
                    // deadline.
                    Monitor.Wait(_notifications, left);
                }
            }
        }

        /// <summary>
        /// The client is disposed first, then FIS is stopped, and the notification server goes
        /// last, so it is still listening while FIS stops.
        /// </summary>
        public void Dispose()
        {
            _client.Dispose();
            FISIMPL.FISIMPL.Stop();
            _notificationServer.Stop();
        }
    }
}
