using System.Collections.Generic;
using Alsaren.IUS.Common.Log;

namespace FIS.Tests
{
    /// <summary>
    /// Collects the log lines written while a test runs.
    /// </summary>
    internal class TestLogEngine : LogEngine
    {
        public List<string> Lines { get; } = new List<string>();

        public override void Write(LogLevel level, string message)
        {
            // Write may be called from several threads, so adding to the list is locked.
            lock (Lines)
            {
                Lines.Add($"{level}: {message}");
            }
        }
    }
}
