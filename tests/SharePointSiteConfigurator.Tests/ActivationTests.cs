/*
 * Runs the feature receiver end to end. Each test gets a fresh web from Host, writes one site
 * configuration holding the given elements, and calls FeatureActivated, sometimes followed by
 * FeatureDeactivating, with console output captured as the trace. The tests fix how the
 * configuration is chosen for a web and that elements apply in document order. They also check
 * that a failing element only leaves a trace line, and that deactivation runs the clean-up
 * elements of the same configuration again.
 */
using Microsoft.SharePoint;
using SharePointSiteConfigurator.Extensions;
using Xunit;

namespace SharePointSiteConfigurator.Tests
{
    public class ActivationTests
    {
        /// <summary>
        /// One top navigation link. The tests read it back as the first top bar node, with the
        /// title Docs.
        /// </summary>
        private const string Link = "<TopNavigationLink Title=\"Docs\" Link=\"/docs\" IsExternal=\"false\" />";

        [Fact]
        public void ActivationAppliesTheConfigurationOfTheWebsTemplateKey()
        {
            SPWeb web = Host.NewWeb();
            // The template name is set in lower case while Host names the configuration STS#0. The
            // test therefore expects the name to be matched without regard to case.
            web.WebTemplate = "sts";
            Host.Activate(web, Link);
            Assert.Equal("Docs", web.Navigation.TopNavigationBar[0].Title);
        }

        [Fact]
        public void AConfigurationWithoutTheNamespaceStillAppliesAndIsCleanedUp()
        {
            SPWeb web = Host.NewWeb();
            // With xmlns null the file has no namespace, so the receiver must find its elements
            // without Host.Ns. At activation the Notes list does not exist yet, so
            // DeleteListInstance has nothing to remove. The Tasks and Workflow History lists come
            // before Docs so that its workflow can be associated.
            SPFeatureReceiverProperties feature = Host.Feature(web, "<DeleteListInstance Title=\"Notes\" />" + Link
                + "<ListInstance Title=\"Tasks\" Type=\"Tasks\" /><ListInstance Title=\"Workflow History\" Type=\"Workflow History\" />"
                + "<ListInstance Title=\"Docs\" Type=\"Document Library\"><WorkFlow Title=\"Approval\" /><ContentType Id=\"0x0104\" /></ListInstance>"
                + "<RoleDefinition Name=\"Reviewer\"><Permission Name=\"ViewListItems\">true</Permission></RoleDefinition>", xmlns: null);
            SiteConfigurator_FeatureEventReceiver receiver = new SiteConfigurator_FeatureEventReceiver();
            Host.Trace(() => receiver.FeatureActivated(feature));
            Assert.Equal(1, web.Navigation.TopNavigationBar.Count);
            SPList docs = web.Lists["Docs"];
            // Docs must end with one workflow association and with its content types replaced by
            // the single configured id, which the list reports under the name Announcement.
            Assert.Equal(new object[] { 1, 1, "Announcement" }, new object[] { docs.WorkflowAssociations.Count, docs.ContentTypes.Count, docs.ContentTypes[0].Name });
            // A Permission child whose text is true adds the SPBasePermissions member of that name
            // to the role, so the mask here holds ViewListItems alone.
            Assert.Equal(SPBasePermissions.ViewListItems, web.RoleDefinitions["Reviewer"].BasePermissions);

            // Notes is created only after activation, so only the deactivation below can be what
            // removes it.
            web.Lists.Add("Notes", "", web.ListTemplates["Custom List"]);
            Host.Trace(() => receiver.FeatureDeactivating(feature));
            Assert.False(web.ListExists("Notes"));
        }

        [Fact]
        public void AConfigurationNamedForAnotherTemplateIsNotApplied()
        {
            SPWeb web = Host.NewWeb();
            // The web's configuration number no longer matches the 0 in the STS#0 name that Host
            // writes, so none of that configuration's elements may apply.
            web.Configuration = 1;
            new SiteConfigurator_FeatureEventReceiver().FeatureActivated(Host.Feature(web, Link));
            Assert.Equal(0, web.Navigation.TopNavigationBar.Count);
        }

        [Fact]
        public void AFailingElementIsLoggedAndTheNextStillApplies()
        {
            SPWeb web = Host.NewWeb();
            // The first link has no Link attribute. The receiver is expected to trace that failure
            // and still add the second link, which then sits at index 0.
            string trace = Host.Activate(web, "<TopNavigationLink Title=\"Broken\" IsExternal=\"false\" />" + Link);
            Assert.Contains("Unable to add top navigation links", trace);
            Assert.Equal("Docs", web.Navigation.TopNavigationBar[0].Title);
        }

        [Fact]
        public void DeactivationRunsTheCleanUpElements()
        {
            SPWeb web = Host.NewWeb();
            // Each clean-up element comes before the thing it removes, so at activation it runs on
            // nothing, and the link, the heading with its child, and the Notes list all get
            // created. Only the second pass at deactivation finds them.
            SPFeatureReceiverProperties feature = Host.Feature(web, "<TopNavigationToDelete /><DeleteQuickLaunchLinks /><DeleteListInstance Title=\"Notes\" />" + Link
                + "<ListInstance Title=\"Notes\" Type=\"Custom List\" /><QuickLaunchHeading Title=\"H\" Link=\"/h\" IsExternal=\"false\" />"
                + "<QuickLaunchLink Title=\"L\" Link=\"/l\" IsExternal=\"false\" Heading=\"H\" />");
            SiteConfigurator_FeatureEventReceiver receiver = new SiteConfigurator_FeatureEventReceiver();
            Host.Trace(() => receiver.FeatureActivated(feature));
            Assert.True(web.ListExists("Notes"));

            Host.Trace(() => receiver.FeatureDeactivating(feature));
            Assert.Equal(0, web.Navigation.TopNavigationBar.Count);
            // Index 0 still resolves, so the heading itself survives deactivation and only its
            // children are gone.
            Assert.Equal(0, web.Navigation.QuickLaunch[0].Children.Count);
            Assert.False(web.ListExists("Notes"));
        }
    }
}
