/*
 * Checks two things end to end: elements marked AllowWebConfigOverride take web.config values when
 * a section exists and keep their own values when it does not, and the trace logger's file
 * handling. The first test runs the Example program as a separate process and inspects its console
 * output. The second activates elements on a fresh web through Host. The third prepares a log
 * folder, points the diagnostics service at it and writes through the shared TraceLogger instance.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Xunit;

namespace SharePointSiteConfigurator.Tests
{
    public class OverrideAndLogTests
    {
        [Fact]
        public void TheExampleRunsTheShippedFeatureWithTheWebConfigOverrides()
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            // Five levels up from the test output directory is the folder that holds the
            // SharePointSiteConfigurator project, and its Feature folder is passed to the example
            // as its only argument.
            string feature = Path.Combine(bin, "..", "..", "..", "..", "..", "SharePointSiteConfigurator", "Feature");
            ProcessStartInfo start = new ProcessStartInfo("mono", string.Format("\"{0}\" \"{1}\"", Path.Combine(bin, "Example.exe"), feature))
            {
                // Redirecting standard output requires UseShellExecute to be false.
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            string output;
            using (Process example = Process.Start(start))
            {
                // Output is read to the end before WaitForExit, so a full pipe buffer cannot block
                // the child process while the test waits on it.
                output = example.StandardOutput.ReadToEnd();
                example.WaitForExit();
            }
            Assert.Contains("value: 1.0 (from web.config)", output);
            Assert.Contains("Adding webpart Welcome (from web.config)", output);
            Assert.Contains("Added user local\\admin to the Site Collection Administrators group", output);
            Assert.Contains("Deleting topNavigationBar item", output);
            Assert.DoesNotContain(" High: ", output);
        }

        [Fact]
        public void WithoutAWebConfigSectionTheElementsKeepTheirOwnValues()
        {
            SPWeb web = Host.NewWeb();
            Host.Activate(web, "<PropertyBag Name=\"Version\" Value=\"own\" AllowWebConfigOverride=\"true\" />"
                + "<SetSiteCollectionAdministrators Users=\"CONTOSO\\ann\" AllowWebConfigOverride=\"true\" />");
            Assert.Equal("own", web.Properties["Version"]);
            // The lookup uses the upper-case login, but the stored LoginName is lower-cased.
            Assert.Equal("contoso\\ann", web.SiteAdministrators[@"CONTOSO\ann"].LoginName);
        }

        [Fact]
        public void TheFileLogReusesTheRecentFileKeepsTheNewestAndHonoursTheLevel()
        {
            string folder = Path.Combine(Path.GetTempPath(), "logs-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // This file is stamped five minutes ago, inside the 30-minute cut interval set below,
            // so the logger should append to it instead of starting a new file.
            string recent = Path.Combine(folder, "SiteConfigurator_Trace_Log-" + DateTime.Now.AddMinutes(-5).ToString("yyyyMMdd-HHmm", CultureInfo.InvariantCulture) + ".log");
            foreach (string stamp in new[] { "20000103-0000", "20000101-0000", "20000102-0000" })
                File.WriteAllText(Path.Combine(folder, "SiteConfigurator_Trace_Log-" + stamp + ".log"), "");
            File.WriteAllText(recent, "");
            SPDiagnosticsService.Local.LogLocation = folder;
            SPDiagnosticsService.Local.LogCutInterval = 30;
            // The three old files plus the recent one make four, so keeping three removes only the
            // oldest, 20000101.
            SPDiagnosticsService.Local.LogsToKeep = 3;

            TraceLogger log = TraceLogger.Instance;
            log.TraceError("failed", new InvalidOperationException("written"));
            // Turning the level off must suppress the second error.
            log.SetTraceLevel = SourceLevels.Off;
            log.TraceError("failed", new InvalidOperationException("silenced"));

            Assert.Equal(new[] { "20000102-0000", "20000103-0000" }, new[] { "20000101-0000", "20000102-0000", "20000103-0000" }
                .Where(s => File.Exists(Path.Combine(folder, "SiteConfigurator_Trace_Log-" + s + ".log"))));
            string text;
            // FileShare.ReadWrite lets the test read the file while the logger may still have it
            // open for writing.
            using (StreamReader reader = new StreamReader(new FileStream(recent, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                text = reader.ReadToEnd();
            Assert.Contains("written", text);
            Assert.DoesNotContain("silenced", text);
        }
    }
}
