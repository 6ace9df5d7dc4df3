using System;
using System.IO;

namespace AimoFX
{
    /// <summary>
    /// Appends messages to one log file, one line each with its time and level. A message is
    /// written when its level is at or below the level given to Init, so NOTHING writes nothing.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Log levels, from the most quiet to the most verbose.
        /// </summary>
        public enum Level
        {
            NOTHING,
            ERROR,
            INFO,
            DEBUG
        }

        private static readonly object fileLock = new object();
        private static string logFile;
        /// <summary>
        /// NOTHING until Init, so nothing is written before it.
        /// </summary>
        private static Level logLevel = Level.NOTHING;

        /// <summary>
        /// True once Init has run.
        /// </summary>
        public static bool Initialized { get; private set; }

        /// <summary>
        /// Sets the file that messages are appended to and the most verbose level written.
        /// </summary>
        public static void Init(string fileName, Level level)
        {
            logFile = fileName;
            logLevel = level;
            Initialized = true;
        }

        /// <summary>
        /// Formats the message with string.Format and writes it.
        /// </summary>
        public static void Write(Level level, string format, params object[] args)
        {
            Write(level, (object)String.Format(format, args));
        }

        /// <summary>
        /// Writes the message, e.g. an exception, as its ToString.
        /// </summary>
        public static void Write(Level level, object message)
        {
            if (logLevel == Level.NOTHING || level > logLevel)
                return;
            lock (fileLock)
            {
                File.AppendAllText(logFile, String.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}{3}", DateTime.Now, level, message, Environment.NewLine));
            }
        }
    }
}
