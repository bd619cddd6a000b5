/*
 * Looks up processes by a name that is trimmed and stripped of a trailing .exe. It then either
 * reports whether any exist or kills each one with its child processes. Every Process object
 * obtained is disposed, and a failed kill is logged before the loop moves on.
 */
using System;
using System.Diagnostics;

namespace Alsaren.vCloud.FIS.CrossPlatform.Common.Helper
{
    public static class ProcessHelper
    {
        /// <summary>
        /// Whether a process with this name (without ".exe") is running.
        /// </summary>
        public static bool IsProcessExistByName(string processName)
        {
            // Only the count is needed, so each handle is freed at once; the array's Length is
            // still readable after disposal.
            var processes = GetProcesses(processName);
            foreach (var process in processes)
            {
                process.Dispose();
            }

            return processes.Length > 0;
        }

        /// <summary>
        /// Kills every process with this name (without ".exe").
        /// </summary>
        public static void FinishProcessByName(string processName)
        {
            foreach (var process in GetProcesses(processName))
            {
                try
                {
                    // Kill(true) also ends child processes, and the wait is capped at 3000 ms so
                    // one stuck process cannot hold up the rest.
                    process.Kill(true);
                    process.WaitForExit(3000);
                    CrossPlatformHelper.Instance.LogWriter?.WriteLineInfo($"ProcessHelper finished process {processName} ({process.Id})");
                }
                catch (Exception ex)
                {
                    CrossPlatformHelper.Instance.LogWriter?.WriteLineError($"ProcessHelper FinishProcessByName {processName} Error:{ex}");
                }
                finally
                {
                    process.Dispose();
                }
            }
        }

        private static Process[] GetProcesses(string processName)
        {
            if (string.IsNullOrWhiteSpace(processName))
            {
                return new Process[0];
            }

            processName = processName.Trim();
            // GetProcessesByName takes names without the extension, so " Foo.EXE " becomes "Foo";
            // a blank name already returned an empty array.
            if (processName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
            {
                processName = processName.Substring(0, processName.Length - 4);
            }

            return Process.GetProcessesByName(processName);
        }
    }
}
