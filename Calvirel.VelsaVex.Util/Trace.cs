/*
 * Writes timestamped trace lines of the form "yyyy-MM-dd HH:mm:ss Level: text" through
 * System.Diagnostics.Trace. A line is written only if its level is at or below the shared static
 * level, which starts at Info. For example, with the level at Info, Verbose (4) is above Info (3)
 * and is skipped, while Error (1) is written. Setting the level to Off skips everything.
 */
using System;
using System.Diagnostics;

namespace Calvirel.VelsaVex.Util
{
    /// <summary>
    /// Writes the programs' trace lines with their level through System.Diagnostics.Trace; the
    /// listeners are chosen by the program's .config file. Lines above TraceLevel are skipped.
    /// </summary>
    public static class Trace
    {
        private static TraceLevel s_level = TraceLevel.Info;

        public static TraceLevel TraceLevel
        {
            get { return s_level; }
            set { s_level = value; }
        }

        public static void Error(string message, params object[] args)
        {
            Write(TraceLevel.Error, message, args);
        }

        public static void Error(string message, Exception e)
        {
            // Writes the whole exception text, including its stack trace, while the Information
            // overload writes only e.Message.
            Write(TraceLevel.Error, message + ": " + e, null);
        }

        public static void Warning(string message, params object[] args)
        {
            Write(TraceLevel.Warning, message, args);
        }

        public static void Information(string message, params object[] args)
        {
            Write(TraceLevel.Info, message, args);
        }

        public static void Information(string message, Exception e)
        {
            Write(TraceLevel.Info, message + ": " + e.Message, null);
        }

        public static void Verbose(string message, params object[] args)
        {
            Write(TraceLevel.Verbose, message, args);
        }

        public static void UnexpectedError(Exception e)
        {
            Error("Unexpected error", e);
        }

        private static void Write(TraceLevel level, string message, object[] args)
        {
            if (level > s_level)
            {
                return;
            }
            // The message is passed to string.Format only when arguments are given, so braces in a
            // message without arguments are written as they stand.
            string text = (args != null && args.Length > 0) ? string.Format(message, args) : message;
            System.Diagnostics.Trace.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}: {2}", DateTime.Now, level, text));
        }
    }
}
