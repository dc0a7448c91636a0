/*
 * Sends every log call through one shared ILogSanitizer and then on to a single NLog logger named
 * after this class. SetUp stores the sanitizer in a static field that all level methods read, so
 * SetUp must run before the first log call. Until then the field is null, and any of these methods
 * throws when it calls the sanitizer.
 */
using System;
using System.Diagnostics;
using NLog;

namespace NORRIRA.Desktop.XamarinForms
{
    public static class LogHelper
    {
        private static readonly ILogger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Set only by SetUp, and shared by every method here, so swapping it changes how all later
        /// messages are masked.
        /// </summary>
        private static ILogSanitizer LogSanitizer;

        public static void SetUp(ILogSanitizer logSanitizer)
        {
            LogSanitizer = logSanitizer;
        }



        /// <summary>
        /// DebuggerStepThrough makes the debugger step over these thin wrappers and land back in
        /// the caller.
        /// </summary>
        [DebuggerStepThrough]
        public static void Trace(string rawMessage)
        {
            rawMessage = LogSanitizer.GetSanitizedLogMessage(rawMessage);
            logger.Trace(rawMessage);
        }

        [DebuggerStepThrough]
        public static void Debug(string rawMessage)
        {
            rawMessage = LogSanitizer.GetSanitizedLogMessage(rawMessage);
            logger.Debug(rawMessage);
        }

        [DebuggerStepThrough]
        public static void Info(string rawMessage)
        {
            rawMessage = LogSanitizer.GetSanitizedLogMessage(rawMessage);
            logger.Info(rawMessage);
        }

        [DebuggerStepThrough]
        public static void Warn(string rawMessage)
        {
            rawMessage = LogSanitizer.GetSanitizedLogMessage(rawMessage);
            logger.Warn(rawMessage);
        }

        [DebuggerStepThrough]
        public static void Error(Exception rawException)
        {
            // Only the exception's Message is sanitized for the log text; the exception object
            // itself is passed to NLog unchanged.
            var rawMessage = LogSanitizer.GetSanitizedLogMessage(rawException.Message);
            logger.Error(rawException, rawMessage);
        }

        public static void Error(Exception rawException, string rawMessage)
        {
            rawMessage = LogSanitizer.GetSanitizedLogMessage(rawMessage);
            logger.Error(rawException, rawMessage);
        }

        [DebuggerStepThrough]
        public static void Error(string rawMessage)
        {
            rawMessage = LogSanitizer.GetSanitizedLogMessage(rawMessage);
            logger.Error(rawMessage);
        }

        [DebuggerStepThrough]
        public static void Fatal(string rawMessage)
        {
            rawMessage = LogSanitizer.GetSanitizedLogMessage(rawMessage);
            logger.Fatal(rawMessage);
        }
    }
}
