/*
 * Covers the elements that turn features on and off and change a web's look. These are feature
 * activation by GUID at site collection and web scope, the helpers that deactivate those features,
 * both theme elements, and the set of web templates a web offers. Each test activates one
 * configuration on a fresh web, then reads the web's state or the captured trace.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Xunit;

namespace SharePointSiteConfigurator.Tests
{
    public class FeatureAndLookTests
    {
        /// <summary>
        /// These ids are only looked up in the feature collections, to see whether an entry exists
        /// under each after activation and after deactivation.
        /// </summary>
        private static readonly Guid SiteFeature = new Guid("f6924d36-2fa8-4f0b-b16d-06b7250180fa");
        private static readonly Guid WebFeature = new Guid("22a9ef51-737b-4ff2-9346-694633fe4416");

        private static string Features()
        {
            // One element of each scope, so a single activation covers both.
            return string.Format("<SiteCollectionFeature Guid=\"{0}\" /><WebFeature Guid=\"{1}\" />", SiteFeature, WebFeature);
        }

        [Fact]
        public void FeaturesAreActivatedAndDeactivated()
        {
            SPWeb web = Host.NewWeb();
            Host.Activate(web, Features());
            Assert.NotNull(web.Site.Features[SiteFeature]);
            Assert.NotNull(web.Features[WebFeature]);

            // The element passed in carries only a Guid attribute, so that attribute alone drives
            // these helpers.
            SharePointUtilities.DeactivateSiteCollectionFeatures(web, XElement.Parse(string.Format("<F Guid=\"{0}\" />", SiteFeature)));
            SharePointUtilities.DeactivateWebFeatures(web, XElement.Parse(string.Format("<F Guid=\"{0}\" />", WebFeature)));
            Assert.Null(web.Site.Features[SiteFeature]);
            Assert.Null(web.Features[WebFeature]);
        }

        [Fact]
        public void ASiteCollectionFeatureIsNotActivatedFromASubweb()
        {
            // A subweb shares the site collection that Host created for the root web first. The
            // site collection feature must stay off here, while the web feature still activates.
            SPWeb web = Host.NewWeb("sub");
            Host.Activate(web, Features());
            Assert.Null(web.Site.Features[SiteFeature]);
            Assert.NotNull(web.Features[WebFeature]);
        }

        [Fact]
        public void AFeatureGuidThatDoesNotParseIsLogged()
        {
            // The raw attribute text appears in the trace line, so the failing value can be found
            // in the log.
            string trace = Host.Activate(Host.NewWeb(), "<WebFeature Guid=\"not-a-guid\" />");
            Assert.Contains("Unable to activate webFeature with GUID: not-a-guid", trace);
        }

        [Fact]
        public void ApplyThemeAppliesTheIdAndSkipsAnEmptyOne()
        {
            SPWeb web = Host.NewWeb();
            Host.Activate(web, "<ApplyTheme Id=\"Citrus\" />");
            // The second activation with an empty Id must only write a trace line and leave Citrus
            // applied.
            string trace = Host.Activate(web, "<ApplyTheme Id=\"\" />");
            Assert.Contains("Theme name is null or empty.", trace);
            Assert.Equal("Citrus", web.Theme);
        }

        [Fact]
        public void ApplyTheme2010AppliesTheGallerysThemeAndLogsAMissingOne()
        {
            SPWeb web = Host.NewWeb();
            // ApplyTheme2010 is expected to find Id plus .thmx under _catalogs/theme, so both
            // folders and the file are created first; one byte of content is enough.
            web.RootFolder.SubFolders.Add("_catalogs").SubFolders.Add("theme");
            web.Files.Add("_catalogs/theme/Azure.thmx", new byte[] { 1 });
            string trace = Host.Activate(web, "<ApplyTheme2010 Id=\"Azure\" /><ApplyTheme2010 Id=\"Missing\" />");
            // The theme URL is relative to the web. The Missing id after Azure has no file, is
            // traced, and does not undo the theme applied before it.
            Assert.Equal("_catalogs/theme/Azure.thmx", ThmxTheme.GetThemeUrlForWeb(web));
            Assert.Contains("Unable to ApplyTheme(web, Missing)", trace);
        }

        [Fact]
        public void AvailableWebTemplatesKeepsTheListedTemplatesOfTheWebsLanguage()
        {
            SPWeb web = Host.NewWeb();
            // NOPE#0 is not among the language 1033 templates and is dropped. The two kept
            // templates are expected as STS#1 then BLOG#0, which is not the order of the
            // attribute.
            Host.Activate(web, "<AvailableWebTemplates TemplateList=\"BLOG#0;NOPE#0;STS#1\" />");
            Assert.Equal(new[] { "STS#1", "BLOG#0" }, web.GetAvailableWebTemplates(1033).Select(t => t.Name));
        }
    }
}
