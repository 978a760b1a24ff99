/*
 * Derives every on-disk location the service uses from one base folder under the machine-wide
 * application data directory, along with fixed service names and a job-id format. The path
 * properties are rebuilt from DIRECTORY on each read. ApplicationPaths rescans that folder on
 * every access. Nothing here creates the folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TelsaNex
{
    public static class ConfigHelper
    {
        public static string VERSION { get; } = "2.0.34";
        public static string SERVICE_NAME = "BELSAVELSmtpEmailRelayService";
        public static string SERVICE_EXE = "SmtpEmailService.exe";

        /// <summary>
        /// Composite format template: string.Format with an id puts that id in angle brackets after
        /// "JobId:".
        /// </summary>
        public static string JOBIDSTR = "JobId:<{0}>";
        public static string DIRECTORY { get; } = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Northwind\SmtpEmailService";
        public static string CONFIG => DIRECTORY + @"\.config";
        /// <summary>
        /// Matches both spellings against the full path of each file directly in DIRECTORY. The
        /// result is empty when nothing matches, and Directory.GetFiles throws if DIRECTORY does
        /// not exist.
        /// </summary>
        public static string[] ApplicationPaths
        {
            get
            {
                List<string> list = new List<string>();
                foreach( var file in Directory.GetFiles(DIRECTORY))
                {
                    if (file.Contains("AzureAplication") || file.Contains("AzureApplication"))
                        list.Add(file);
                }
                return list.ToArray();
            }
        }
        public static string CACHEFILE => DIRECTORY + @"\.msalcache.bin3";
        public static string LOGPATH => DIRECTORY + @"\logs";
        public static string ERRDIR => DIRECTORY + @"\err";

        public static string SENDDIR => DIRECTORY + @"\send";

        /// <summary>
        /// Yields SENDDIR\fileName, but a rooted fileName makes Path.Combine return fileName alone.
        /// </summary>
        public static string GetBuffPath(string fileName) => Path.Combine(SENDDIR,fileName);

        /// <summary>
        /// The dots are literal, giving day, month and four-digit year, so all entries from one
        /// calendar day share one file.
        /// </summary>
        public static string GetLogFileName(DateTime dateTime) => Path.Combine(LOGPATH, "log." + dateTime.ToString("dd.MM.yyyy") + ".txt");
        public static string INSTALLDIR { get; } = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\Northwind\BELSAVELSmtpViaGraphAPI";

        /// <summary>
        /// Joins hour, minute, second and millisecond of one read of DateTime.Now, padded, so
        /// 09:05:07.042 gives "090507042".
        /// </summary>
        public static string CreteJobid() => DateTime.Now.ToString("HHmmssfff");
    }
}
