// Stand-in for the Alsaren.IUS.Common logging library: Logger hands each line to the registered engines.
using System;
using System.Collections.Generic;

namespace Alsaren.IUS.Common.Log
{
    /// <summary>
    /// Log line levels.
    /// </summary>
    public enum LogLevel
    {
        Verbose,
        Debug,
        Info,
        Warn,
        Error
    }

    /// <summary>
    /// Where log lines are written; an engine registered with Logger receives every line until it is disposed.
    /// </summary>
    public abstract class LogEngine : IDisposable
    {
        public abstract void Write(LogLevel level, string message);

        public virtual void Dispose()
        {
            Logger.UnregisterEngine(this);
        }
    }

    /// <summary>
    /// Static logger used by all FIS code.
    /// </summary>
    public static class Logger
    {
        private static readonly List<LogEngine> _engines = new List<LogEngine>();

        public static void RegisterEngine(LogEngine engine)
        {
            lock (_engines)
            {
                if (!_engines.Contains(engine))
                {
                    _engines.Add(engine);
                }
            }
        }

        internal static void UnregisterEngine(LogEngine engine)
        {
            lock (_engines)
            {
                _engines.Remove(engine);
            }
        }

        public static void WriteLineVerbose(string msg)
        {
            Write(LogLevel.Verbose, msg);
        }

        public static void WriteLineDebug(string msg)
        {
            Write(LogLevel.Debug, msg);
        }

        public static void WriteLineInfo(string msg)
        {
            Write(LogLevel.Info, msg);
        }

        public static void WriteLineWarn(string msg)
        {
            Write(LogLevel.Warn, msg);
        }

        public static void WriteLineError(string msg)
        {
            Write(LogLevel.Error, msg);
        }

        private static void Write(LogLevel level, string msg)
        {
            lock (_engines)
            {
                foreach (var engine in _engines)
                {
                    try
                    {
                        engine.Write(level, msg);
                    }
                    catch (Exception)
                    {
                        // A failing engine must not break the caller.
                    }
                }
            }
        }
    }
}
