/*
 * Appends log lines to one file per local day in a logs folder under the application base
 * directory. Callers get an ILogger from GetCurrentClassLogger, which names the logger after the
 * calling class. Each Info or Error call formats its text and passes it to Write. Write builds a
 * timestamped line and appends it under a single lock. Failures to write the file are swallowed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

namespace PellaRa.BridaRa.Commons.Log
{
    public interface ILogger
    {
        bool IsInfoEnabled { get; }

        void Info(string format, params object[] args);

        void Error(string format, params object[] args);

        void Error(Exception ex);
    }

    /// <summary>
    /// Hands out loggers that append timestamped lines to logs/yyyy-MM-dd.log beside the exe.
    /// </summary>
    public static class LogManager
    {
        /// <summary>
        /// One lock for all loggers, so lines from different threads are appended one at a time
        /// within this process.
        /// </summary>
        private static readonly object sync = new object();

        private static readonly string LogDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs");

        /// <summary>
        /// Evaluated on every write, so logging moves to a new file when the local date changes.
        /// </summary>
        internal static string CurrentFile
        {
            get { return Path.Combine(LogDirectory, DateTime.Now.ToString("yyyy-MM-dd") + ".log"); }
        }

        /// <summary>A logger named after the class that calls this.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ILogger GetCurrentClassLogger()
        {
            // Frame 1 is the caller of this method. NoInlining keeps this method's own frame on
            // the stack so that the index holds. When no declaring type is found, the name "App"
            // is used.
            var type = new StackFrame(1, false).GetMethod()?.DeclaringType;
            return new Logger(type == null ? "App" : type.FullName);
        }

        internal static void Write(string level, string name, string text)
        {
            // Example: "2024-05-01 09:30:00.123 [INFO] Ns.Cls text", followed by a newline.
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2} {3}{4}", DateTime.Now, level, name, text, Environment.NewLine);
            lock (sync)
            {
                try
                {
                    // The folder is created again on each write, so logging recovers if the folder
                    // is deleted while the program runs.
                    Directory.CreateDirectory(LogDirectory);
                    // Appends UTF-8 text without a byte order mark.
                    File.AppendAllText(CurrentFile, line, new UTF8Encoding(false));
                }
                catch (IOException)
                {
                    // A log that cannot be written must not stop the program.
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }

        private class Logger : ILogger
        {
            private readonly string name;

            public Logger(string name)
            {
                this.name = name;
            }

            public bool IsInfoEnabled
            {
                // There is no level filtering: every Info call is written.
                get { return true; }
            }

            public void Info(string format, params object[] args)
            {
                Write("INFO", name, Format(format, args));
            }

            public void Error(string format, params object[] args)
            {
                Write("ERROR", name, Format(format, args));
            }

            public void Error(Exception ex)
            {
                // Writes the exception's full ToString text, including the stack trace. A null
                // exception gives an empty text.
                Write("ERROR", name, Convert.ToString(ex));
            }

            /// <summary>Callers pass some texts that are no format strings; those are kept as they are.</summary>
            private static string Format(string format, object[] args)
            {
                // With no arguments, the text is not parsed at all, so braces in plain messages
                // are safe.
                if (args == null || args.Length == 0)
                {
                    return format;
                }
                try
                {
                    return string.Format(format, args);
                }
                catch (FormatException)
                {
                    // Example: the format "a {1}" with the single argument 5 throws. The line then
                    // reads "a {1} 5".
                    return format + " " + string.Join(", ", args);
                }
            }
        }
    }
}
