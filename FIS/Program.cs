using System;
using System.Threading;
using FISLib;
using Alsaren.vCloud.FIS.CrossPlatform.Common;

namespace FIS
{
    /// <summary>
    /// The FIS program that the ultrasound software starts: FIS [Windows|Android] [machineId] [logDirectory]
    /// </summary>
    internal class Program
    {
        private static readonly ManualResetEventSlim _exit = new ManualResetEventSlim();

        private static int Main(string[] args)
        {
            var platform = args.Length > 0 ? Enum.Parse<FISPlatform>(args[0], true) : FISPlatform.Windows;
            var machineId = args.Length > 1 ? args[1] : Environment.MachineName;
            var logDirectory = args.Length > 2 ? args[2] : AppContext.BaseDirectory;

            FISIMPL.FISIMPL.InitFISLogPath(logDirectory, platform);
            FISIMPL.FISIMPL.CloseFISExeEvent += (sender, e) => _exit.Set();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                _exit.Set();
            };

            // What the platform host hands in: its hardware detector (here the device stand-in).
            CrossPlatformHelper.Instance.HardwareDetector = new Devices.StandInHardwareDetector();

            FISIMPL.FISIMPL.Start(machineId, platform);
            _exit.Wait();
            FISIMPL.FISIMPL.Stop();
            return 0;
        }
    }
}
