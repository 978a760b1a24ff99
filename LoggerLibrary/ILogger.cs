/*
 * Defines logging calls that take text, an optional event-log entry type and format arguments,
 * plus a text event.
 */
using System.Diagnostics;

namespace LoggerLibrary
{
    public interface ILogger
    {
        event LoggerEventHandler OnLoggerText;

        ILogger Instance { get; }

        void WriteToLog(string text);

        void WriteToLog(EventLogEntryType eType, string text);

        void WriteToLog(EventLogEntryType eType, string format, params object[] arg);
    }
}
