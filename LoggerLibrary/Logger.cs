/*
 * Logs text by first raising OnLoggerText with the text and entry type, then echoing it to the
 * console, all under one lock so writes from different threads do not interleave.
 */
using System;
using System.Diagnostics;

namespace LoggerLibrary
{
    public sealed class Logger : ILogger
    {
        /// <summary>
        /// Created once by the static constructor; every Instance call returns this same object.
        /// </summary>
        private static readonly Logger _instance;

        static Logger()
        {
            _instance = new Logger();
        }

        public ILogger Instance
        {
            get
            {
                return _instance;
            }
        }

        public event LoggerEventHandler OnLoggerText;

        private object lockObj = new object();

        /// <summary>
        /// Plain text is reported with the Information entry type.
        /// </summary>
        public void WriteToLog(string text)
        {
            lock (lockObj)
            {
                WriteTextToLogCheckFilter(text, EventLogEntryType.Information);
                Console.WriteLine(text);
            }
        }

        public void WriteToLog(EventLogEntryType eType, string text)
        {
            lock (lockObj)
            {
                WriteTextToLogCheckFilter(text, eType);
                Console.WriteLine(text);
            }
        }

        public void WriteToLog(EventLogEntryType eType, string format, params object[] arg)
        {
            lock (lockObj)
            {
                // Formatting runs before anything is raised or printed, so a bad format string
                // throws without producing any output.
                string text = String.Format(format, arg);
                WriteTextToLogCheckFilter(text, eType);
                Console.WriteLine(text);
            }
        }

        private void WriteTextToLogCheckFilter(string text, EventLogEntryType eType)
        {
            if (OnLoggerText != null)
            {
                EventLoggerEventArgs ea = new EventLoggerEventArgs();
                ea.Text = text;
                ea.LogType = eType;
                // Handlers run while the lock is held and receive a null sender.
                OnLoggerText?.Invoke(null, ea);
            }
        }
    }
}
