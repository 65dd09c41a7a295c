// The host's part, as SharePoint plays it: opens a site, hands the feature receiver its
// properties, activates the feature and then deactivates it. Every trace line goes to the console.
using System;
using System.IO;
using Microsoft.SharePoint;
using SharePointSiteConfigurator;

namespace Example
{
    public static class Program
    {
        /// <summary>Arguments: [feature folder] [web URL].</summary>
        public static void Main(string[] args)
        {
            string featureFolder = args.Length > 0 ? args[0]
                : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "SharePointSiteConfigurator", "Feature");
            string url = args.Length > 1 ? args[1] : "http://localhost/sites/demo";

            using (SPSite site = new SPSite(url))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    web.WebTemplate = "STS";
                    web.Configuration = 0;
                    SPFeatureReceiverProperties properties = new SPFeatureReceiverProperties
                    {
                        Feature = new SPFeature { Parent = web },
                        Definition = new SPFeatureDefinition { RootDirectory = Path.GetFullPath(featureFolder) }
                    };
                    SiteConfigurator_FeatureEventReceiver receiver = new SiteConfigurator_FeatureEventReceiver();

                    Console.WriteLine("Activating the feature on " + web.Url);
                    receiver.FeatureActivated(properties);
                    Console.WriteLine("Deactivating the feature on " + web.Url);
                    receiver.FeatureDeactivating(properties);
                }
            }
        }
    }
}
