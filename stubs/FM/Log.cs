// Stand-in for the FM core library's log: writes to the trace listeners.
using System;
using System.Diagnostics;

namespace FM
{
    public static class Log
    {
        public static void Warn(string message, Exception ex = null) => Write("WARN", message, ex);

        public static void Error(string message, Exception ex = null) => Write("ERROR", message, ex);

        private static void Write(string level, string message, Exception ex)
        {
            Trace.WriteLine($"{DateTime.Now:O} {level} {message}{(ex == null ? "" : " " + ex)}");
        }
    }
}
