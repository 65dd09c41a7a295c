// Stand-in for SharePoint Server 2010, not SharePoint itself: the farm, its web service with the
// IRM settings, and the diagnostics service, which prints each trace line to standard output.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.SharePoint.Administration
{
    public class SPFarm
    {
        private static readonly SPFarm local = new SPFarm();

        private SPFarm()
        {
            Services = new SPServiceCollection();
        }

        public static SPFarm Local { get { return local; } }

        public SPServiceCollection Services { get; private set; }
    }

    public class SPServiceCollection
    {
        private readonly List<object> services = new List<object> { new SPWebService() };

        public T GetValue<T>() where T : class
        {
            return services.OfType<T>().FirstOrDefault();
        }
    }

    public class SPWebService
    {
        internal SPWebService()
        {
            IrmSettings = new SPIrmSettings();
        }

        /// <summary>The farm's IRM settings; the host's part may clear them.</summary>
        public SPIrmSettings IrmSettings { get; set; }
    }

    public class SPIrmSettings
    {
    }

    public enum TraceSeverity
    {
        None,
        Unexpected,
        Monitorable,
        High,
        Medium,
        Verbose,
        VerboseEx
    }

    public enum EventSeverity
    {
        None,
        ErrorCritical,
        Error,
        Warning,
        Information,
        Verbose
    }

    public class SPDiagnosticsCategory
    {
        public SPDiagnosticsCategory(string name, TraceSeverity traceDefault, EventSeverity eventDefault)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public class SPDiagnosticsArea
    {
        public SPDiagnosticsArea(string name, IEnumerable<SPDiagnosticsCategory> categories)
        {
        }
    }

    public abstract class SPDiagnosticsServiceBase
    {
        protected SPDiagnosticsServiceBase()
        {
        }

        protected SPDiagnosticsServiceBase(string name, SPFarm farm)
        {
        }

        protected virtual IEnumerable<SPDiagnosticsArea> ProvideAreas()
        {
            return new SPDiagnosticsArea[0];
        }

        /// <summary>Prints one line: time, category, severity and message.</summary>
        public void WriteTrace(uint id, SPDiagnosticsCategory category, TraceSeverity severity, string output)
        {
            Console.Out.WriteLine("{0:yyyy-MM-dd HH:mm:ss} {1} {2}: {3}", DateTime.Now, category.Name, severity, output);
        }
    }

    /// <summary>Where the diagnostic logs go; the log folder is this machine's temporary folder unless set.</summary>
    public class SPDiagnosticsService
    {
        private static readonly SPDiagnosticsService local = new SPDiagnosticsService
        {
            LogLocation = Path.GetTempPath(),
            LogCutInterval = 30,
            LogsToKeep = 96
        };

        public static SPDiagnosticsService Local { get { return local; } }

        public string LogLocation { get; set; }
        public int LogCutInterval { get; set; }
        public int LogsToKeep { get; set; }
    }
}
