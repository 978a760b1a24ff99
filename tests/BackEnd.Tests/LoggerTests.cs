/*
 * Checks that Logger.WriteToLog raises OnLoggerText with the entry type and text for each
 * overload: the call without a type logs as Information, and the format overload fills
 * placeholders by string.Format rules.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using LoggerLibrary;
using Xunit;

namespace BackEnd.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void WriteToLogRaisesTextAndType()
        {
            var logger = new Logger();
            var seen = new List<string>();
            logger.OnLoggerText += (sender, e) => seen.Add(e.LogType + ":" + e.Text);

            logger.WriteToLog("plain");
            logger.WriteToLog(EventLogEntryType.Warning, "warned");
            logger.WriteToLog(EventLogEntryType.Error, "{0} of {1}", 1, 2);
            // Index 1 with only one argument throws FormatException before any event, so the list
            // ends with three entries.
            Assert.Throws<FormatException>(() => logger.WriteToLog(EventLogEntryType.Error, "{1}", 1));

            Assert.Equal(new[] { "Information:plain", "Warning:warned", "Error:1 of 2" }, seen);
        }
    }
}
