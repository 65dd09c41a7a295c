using System;
using System.Collections.Generic;
using Microsoft.SharePoint.Administration;

namespace SharePointSiteConfigurator
{
    /// <summary>
    /// Custom TraceLogger for SP2010
    /// </summary>
    public sealed class TraceLogger2010 : SPDiagnosticsServiceBase
    {
        #region "local variables"
        // specify a service name for the new trace logging service
        private const string LogServiceName = "SiteConfigurator";

        //use singleton pattern

        private static TraceLogger2010 _Instance = null;
        /// <summary>
        /// Guards the lazy creation in Instance so concurrent callers get one shared logger per
        /// process.
        /// </summary>
        private static readonly object _Lock = new object();


        //verbose
        private SPDiagnosticsCategory cat = new SPDiagnosticsCategory("SiteConfigurator", TraceSeverity.Verbose, EventSeverity.Information);

        //high
        private SPDiagnosticsCategory catHigh = new SPDiagnosticsCategory("SiteConfigurator", TraceSeverity.High, EventSeverity.Error);

        #endregion "local variables"

        //Default contructor
        public TraceLogger2010()
        {
        }

        // parameter constructor with logservicename and parent
        public TraceLogger2010(string name, SPFarm parent) : base(name, parent)
        {

        }

        /// <summary>
        /// Registers one area named after the service, holding the verbose and high categories;
        /// both categories share the same name and differ only in default severities.
        /// </summary>
        protected override IEnumerable<SPDiagnosticsArea> ProvideAreas()
        {
            List<SPDiagnosticsArea> areas = new List<SPDiagnosticsArea>();

            List<SPDiagnosticsCategory> categories = new List<SPDiagnosticsCategory>();
            categories.Add(cat);
            categories.Add(catHigh);

            SPDiagnosticsArea area = new SPDiagnosticsArea(LogServiceName, categories);

            areas.Add(area);

            return areas;
        }

        public static TraceLogger2010 Instance
        {
            get
            {
                // The lock is taken on every read, not just the first, which costs a little per
                // call but keeps creation simple.
                lock (_Lock)
                {
                    if (_Instance == null)
                        _Instance = new TraceLogger2010(LogServiceName, SPFarm.Local);
                    return _Instance;
                }
            }
        }

        #region "Error Tracing"

        /// <summary>
        /// Logs the given message with error Information.
        /// </summary>
        /// <param name="message"></param>
        public void TraceError(string message, Exception ex)
        {
            // Writes through the verbose category at High severity, so the entry's level comes
            // from this argument, not the category default.
            this.WriteTrace(0, cat, TraceSeverity.High, string.Format("Message: {0} Error: {1}", message, ex));
        }

        public void TraceError(string message, Exception ex, string categoryName)
        {
            
            // A new category object is built per call from the given name, and it is not part of
            // the areas this service provides.
            SPDiagnosticsCategory category = new SPDiagnosticsCategory(categoryName, TraceSeverity.Verbose, EventSeverity.Error);
            // Like the other error overloads, a message without an exception is logged with an
            // empty error part.
            this.WriteTrace(0, category, TraceSeverity.High, string.Format("Message: {0} Error: {1}", message, ex));
        }

        public void TraceError(TraceSeverity severity, string message, Exception ex)
        {

            // The caller chooses the severity, so this overload can record errors at any level.
            this.WriteTrace(0, cat, severity, string.Format("Message: {0} Error: {1}", message, ex));
        }

        #endregion "Error Tracing"


#region "Warning Tracing"
        /// <summary>
        /// Logs the given message with warning information.
        /// </summary>
        /// <param name="message"></param>
        public void TraceWarning(string message)
        {
            this.WriteTrace(0, cat, TraceSeverity.Medium, message);

        }

        /// <summary>
        /// Logs the given message with warning information.
        /// </summary>
        /// <param name="ex">The exception object</param>
        /// <param name="message">The message.</param>
        public void TraceWarning(string message, Exception ex)
        {
            // The exception must not be null here, because ToString is called on it directly and
            // would throw.
            this.WriteTrace(0, cat, TraceSeverity.Medium, message + ": " + ex.ToString());

        }

        /// <summary>
        /// Logs the given message with warning information.
        /// </summary>
        /// <param name="ex">The exception object</param>
        /// <param name="message">The message.</param>
        /// <param name="categoryName">The category assigned to the write trace</param>
        public void TraceWarning(string message, Exception ex, string categoryName)
        {
            SPDiagnosticsCategory category = new SPDiagnosticsCategory(categoryName, TraceSeverity.Verbose, EventSeverity.Error);
            // Like the two-argument overload, a null exception throws instead of being logged.
            this.WriteTrace(0, category, TraceSeverity.Medium, message + ": " + ex.ToString());

        }

        public void TraceWarning(string message, string categoryName)
        {
            SPDiagnosticsCategory category = new SPDiagnosticsCategory(categoryName, TraceSeverity.Verbose, EventSeverity.Error);
            this.WriteTrace(0, category, TraceSeverity.Medium, message);

        }

#endregion "warning tracing"


#region "Verbose Tracing"
        
        /// <summary>
        /// Logs the given information to the  log file.
        /// </summary>
        /// <param name="message"></param>
        public void TraceVerboseMessage(string message)
        {
            this.WriteTrace(0, cat, TraceSeverity.Verbose, message);
        }

        /// <summary>
        /// Logs the information into log file with the specified category
        /// </summary>
        /// <param name="message"></param>
        /// <param name="categoryName"></param>
        public void TraceVerboseMessage(string message, string categoryName)
        {
            SPDiagnosticsCategory category = new SPDiagnosticsCategory(categoryName, TraceSeverity.Verbose, EventSeverity.Verbose);

            this.WriteTrace(0, category, TraceSeverity.Verbose, message);
        }

        public void TraceVerboseMessage(TraceSeverity severity, string message, Exception ex)
        {
            // Despite its name it writes the exception with whatever severity the caller passes.
            this.WriteTrace(0, cat, severity, string.Format("Message: {0} Error: {1}", message, ex));

        }
#endregion Verbose Tracing


    }
}
