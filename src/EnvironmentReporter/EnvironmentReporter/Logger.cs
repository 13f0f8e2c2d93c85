using System;
using System.IO;

namespace EnvironmentReporter
{
    /// <summary>
    ///     Logging to file.
    /// </summary>
    internal class Logger
    {
        private static StreamWriter sw;

        /// <summary>
        ///     Creates a stream to this month's log.
        /// </summary>
        public static void Initialize()
        {
            // MMM is the culture's abbreviated month name, so all runs within one month share a
            // file.
            string logPath = Path.Combine(Directory.GetCurrentDirectory(), string.Format("log_{0:yyyy}_{0:MMM}_.txt",
                DateTime.Today));
            // Append creates the file if it is missing and writes at its end.
            sw = new StreamWriter(File.Open(logPath, FileMode.Append));
        }

        /// <summary>
        ///     Writes a line to log.
        /// </summary>
        /// <param name="message">Line to write in log.</param>
        public static void Write(string message)
        {
            sw.WriteLine("{0:yyyy.MM.dd HH:mm:ss:ffff} {1}", DateTime.Now, message);
            // Flush after every line so entries reach disk even though the stream is never closed.
            sw.Flush();
        }

        /// <summary>
        ///     Writes a line to log in <see cref="String.Format(string,object[])" /> format.
        /// </summary>
        /// <param name="format">Line format.</param>
        /// <param name="args">Argument values.</param>
        public static void Write(string format, params object[] args)
        {
            // Placeholders in format must have matching args, or string.Format throws.
            Write(string.Format(format, args));
        }
    }
}
