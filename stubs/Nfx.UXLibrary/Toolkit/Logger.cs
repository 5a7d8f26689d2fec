// Stand-in for the maker's general toolkit (logging); not the real library.
using System;
using System.Diagnostics;
using System.Globalization;

namespace Ellemex.Framework.Toolkit
{
    /// <summary>
    /// Writes the program's log lines through System.Diagnostics.Trace, one category per level.
    /// A message is used as a format string only when arguments are given.
    /// </summary>
    public static class Logger
    {
        public static void Debug(string message, params object[] args)
        {
            Write("Debug", message, args);
        }

        public static void Warn(string message, params object[] args)
        {
            Write("Warn", message, args);
        }

        public static void Error(string message, params object[] args)
        {
            Write("Error", message, args);
        }

        private static void Write(string level, string message, object[] args)
        {
            string text = args != null && args.Length > 0 ? string.Format(CultureInfo.InvariantCulture, message ?? string.Empty, args) : message;
            Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + " " + text, level);
        }
    }
}
