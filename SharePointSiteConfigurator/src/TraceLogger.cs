/*
 * Writes timestamped trace messages to a text file in the SharePoint diagnostics log folder
 * through one process-wide TraceSource. The first read of Instance creates the single logger. Its
 * constructor runs GetCurrentLogFile under elevated privileges, which prunes old files and picks
 * or names the current file, then attaches a text listener to the static source. The level set
 * through SetTraceLevel decides whether either trace method writes.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections;
using System.Globalization;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
namespace SharePointSiteConfigurator
{
    public sealed class TraceLogger
    {
        public const string DefaultLogFile = "SiteConfigurator_Trace_Log";
        private const string LogExtention = ".log";

        private static TraceLogger _Instance = null;
        private static readonly object _Lock = new object();
        private static TraceSource trs = new TraceSource("SiteConfigurator", SourceLevels.Verbose);

        private TraceLogger()
        {
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                TextWriterTraceListener tr = new TextWriterTraceListener(GetCurrentLogFile(DefaultLogFile));
                trs.Listeners.Add(tr);
            });
        }

        public static TraceLogger Instance
        {
            get
            {
                // The lock makes the null check and the creation one step, so two threads cannot
                // each build a logger and add a second listener that would duplicate every line.
                lock (_Lock)
                {
                    if (_Instance == null)
                        _Instance = new TraceLogger();
                    return _Instance;
                }
            }
        }

        public SourceLevels SetTraceLevel
        {
            get
            {
                return trs.Switch.Level;
            }
            set
            {
                trs.Switch.Level = value;
            }
        }

        /// <summary>
        /// The caller must pass a non-null exception, because ex.ToString() runs after the message
        /// line has already been written.
        /// </summary>
        public void TraceError(string message, Exception ex)
        {
            // Switch.Level is a flag set, so the switch is asked whether it passes errors; All (-1)
            // passes every event.
            if (trs.Switch.ShouldTrace(TraceEventType.Error))
            {
                trs.TraceEvent(TraceEventType.Error, 0, string.Format("{0:yyyy-MM-dd HH:mm:ss} : {1}", DateTime.Now, message));
                trs.TraceEvent(TraceEventType.Error, 0, ex.ToString());
                // Flushing after each entry puts it on disk at once instead of leaving it in the
                // writer's buffer.
                trs.Flush();
            }
        }

        public void TraceVerboseMessage(string message)
        {
            if (trs.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                // The switch is checked for Verbose, so these Information-type events are written
                // only when the level includes Verbose.
                trs.TraceInformation(string.Format("{0:yyyy-MM-dd HH:mm:ss} : {1}", DateTime.Now, message));
                trs.Flush();
            }
        }

        private string GetCurrentLogFile(string logfile)
        {
            // With a LogCutInterval of 30 at 14:45, the cutoff stamp ends in -1415.
            string cutoff = DateTime.Now.AddMinutes(-SPDiagnosticsService.Local.LogCutInterval).ToString("yyyyMMdd-HHmm", CultureInfo.InvariantCulture);
            string logFilename = Path.Combine(SPDiagnosticsService.Local.LogLocation, logfile + "-" + cutoff + LogExtention);

            string[] allFiles = Directory.GetFiles(SPDiagnosticsService.Local.LogLocation, logfile + "*.log", SearchOption.TopDirectoryOnly);

            ArrayList siteConfigFiles = new ArrayList();
            siteConfigFiles.AddRange(allFiles);
            // The fixed-width yyyyMMdd-HHmm stamp makes sorted order match time order, so index 0
            // holds the oldest file.
            siteConfigFiles.Sort();
            if (siteConfigFiles.Count > SPDiagnosticsService.Local.LogsToKeep)
            {
                int number = siteConfigFiles.Count;
                while (number > SPDiagnosticsService.Local.LogsToKeep)
                {
                    File.Delete(siteConfigFiles[0] as string);
                    siteConfigFiles.RemoveAt(0);
                    number--;
                }
            }

            string currentLog = string.Empty;
            if (siteConfigFiles.Count > 0)
            {
                string lastFile = siteConfigFiles[siteConfigFiles.Count - 1] as string;
                // The newest file is reused only if its name sorts after the cutoff name. With a
                // cutoff of -1415, a newest file at -1420 is kept, while one at -1400 leads to a
                // new file stamped -1445.
                if (string.Compare(lastFile, logFilename, StringComparison.OrdinalIgnoreCase) > 0)
                    currentLog = lastFile;
            }

            if (string.IsNullOrEmpty(currentLog))
            {
                string now = DateTime.Now.ToString("yyyyMMdd-HHmm", CultureInfo.InvariantCulture);
                currentLog = Path.Combine(SPDiagnosticsService.Local.LogLocation, logfile + "-" + now + LogExtention);
            }

            return currentLog;
        }
    }
}
