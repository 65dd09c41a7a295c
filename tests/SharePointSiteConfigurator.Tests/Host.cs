using System;
using System.IO;
using System.Threading;
using Microsoft.SharePoint;
using Xunit;

// The tests redirect the console to read the trace, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SharePointSiteConfigurator.Tests
{
    /// <summary>Does the host's part: a new web, a feature folder with the configuration, the receiver's calls.</summary>
    internal static class Host
    {
        internal const string Ns = "http://tempuri.org/siteconfigurator.xsd";
        private static int sites;

        /// <summary>The root web of a new site collection, or a subweb of it.</summary>
        internal static SPWeb NewWeb(string subweb = null)
        {
            string url = "http://localhost/sites/test" + Interlocked.Increment(ref sites);
            new SPSite(url).OpenWeb();
            return new SPSite(subweb == null ? url : url + "/" + subweb).OpenWeb();
        }

        internal static SPFeatureReceiverProperties Feature(SPWeb web, string elements, string name = "STS#0", string xmlns = Ns)
        {
            string folder = Path.Combine(Path.GetTempPath(), "feature-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "siteconfigurations.xml"), string.Format(
                "<SiteConfigurations{0}><SiteConfiguration Name=\"{1}\">{2}</SiteConfiguration></SiteConfigurations>",
                xmlns == null ? "" : " xmlns=\"" + xmlns + "\"", name, elements));
            return new SPFeatureReceiverProperties
            {
                Feature = new SPFeature { Parent = web },
                Definition = new SPFeatureDefinition { RootDirectory = folder }
            };
        }

        /// <summary>Activates the feature with the elements; returns the trace.</summary>
        internal static string Activate(SPWeb web, string elements)
        {
            SPFeatureReceiverProperties properties = Feature(web, elements);
            return Trace(() => new SiteConfigurator_FeatureEventReceiver().FeatureActivated(properties));
        }

        internal static string Trace(Action action)
        {
            TextWriter console = Console.Out;
            StringWriter trace = new StringWriter();
            Console.SetOut(trace);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return trace.ToString();
        }
    }
}
