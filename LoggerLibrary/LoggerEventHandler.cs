/*
 * Event signature and payload carrying each logged message's text and entry type to subscribers.
 */
using System;
using System.Diagnostics;

namespace LoggerLibrary
{
    public delegate void LoggerEventHandler(object sender, EventLoggerEventArgs e);

    public class EventLoggerEventArgs : EventArgs
    {
        public string Text { get; set; }

        public EventLogEntryType LogType { get; set; }
    }
}
