/*
 * Tests the navigation elements against a web's top navigation bar and quick launch: adding links
 * and headings, placing links under a heading, and the several ways of deleting them. Assertions
 * read node titles in order through a helper, so each one fixes both which nodes remain and their
 * order.
 */
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Navigation;
using Xunit;

namespace SharePointSiteConfigurator.Tests
{
    public class NavigationTests
    {
        private static string Titles(SPNavigationNodeCollection nodes)
        {
            return string.Join(",", nodes.Cast<SPNavigationNode>().Select(n => n.Title));
        }

        [Fact]
        public void TopNavigationLinksAreAppendedAndExplicitLinksDeletedByExactUrl()
        {
            SPWeb web = Host.NewWeb();
            // A and D share /a exactly and both go, while B at /a/b stays. The delete therefore
            // compares the whole URL, not a prefix. C keeps its IsExternal flag and ends up at
            // index 1.
            Host.Activate(web, "<TopNavigationLink Title=\"A\" Link=\"/a\" IsExternal=\"false\" />"
                + "<TopNavigationLink Title=\"B\" Link=\"/a/b\" IsExternal=\"false\" />"
                + "<TopNavigationLink Title=\"C\" Link=\"http://example.org\" IsExternal=\"true\" />"
                + "<TopNavigationLink Title=\"D\" Link=\"/a\" IsExternal=\"false\" />"
                + "<DeleteExplicitTopNavigationLinks Link=\"/a\" />");
            Assert.Equal("B,C", Titles(web.Navigation.TopNavigationBar));
            Assert.True(web.Navigation.TopNavigationBar[1].IsExternal);
        }

        [Fact]
        public void TopNavigationToDeleteDeletesEveryNodeAtActivation()
        {
            SPWeb web = Host.NewWeb();
            // Nodes that existed before activation are removed too, not only ones the
            // configuration added.
            web.Navigation.TopNavigationBar.AddAsLast(new SPNavigationNode("Old", "/old", false));
            web.Navigation.TopNavigationBar.AddAsLast(new SPNavigationNode("Older", "/older", false));
            Host.Activate(web, "<TopNavigationToDelete />");
            Assert.Equal(0, web.Navigation.TopNavigationBar.Count);
        }

        [Fact]
        public void QuickLaunchHeadingsAndLinksAreAddedAndHeadingsDeletedByTitle()
        {
            SPWeb web = Host.NewWeb();
            // Both headings titled Old are deleted, whatever their links. The Tasks link goes
            // under the heading found by the title Lists.
            Host.Activate(web, "<QuickLaunchHeading Title=\"Old\" Link=\"/o\" IsExternal=\"false\" />"
                + "<QuickLaunchHeading Title=\"Lists\" Link=\"/l\" IsExternal=\"false\" />"
                + "<QuickLaunchHeading Title=\"Old\" Link=\"/o2\" IsExternal=\"false\" />"
                + "<QuickLaunchLink Title=\"Tasks\" Link=\"/l/t\" IsExternal=\"false\" Heading=\"Lists\" />"
                + "<DeleteQuickLaunchHeading Title=\"Old\" />");
            Assert.Equal("Lists", Titles(web.Navigation.QuickLaunch));
            Assert.Equal("Tasks", Titles(web.Navigation.QuickLaunch[0].Children));
        }

        [Fact]
        public void AQuickLaunchLinkUnderAMissingHeadingIsLoggedAndNotAdded()
        {
            SPWeb web = Host.NewWeb();
            string trace = Host.Activate(web, "<QuickLaunchHeading Title=\"Lists\" Link=\"/l\" IsExternal=\"false\" />"
                + "<QuickLaunchLink Title=\"Tasks\" Link=\"/l/t\" IsExternal=\"false\" Heading=\"lists\" />");
            Assert.Contains("Unable to add quick launch links", trace);
            Assert.Equal(0, web.Navigation.QuickLaunch[0].Children.Count);
        }

        [Fact]
        public void DeleteQuickLaunchLinksKeepsTheHeadings()
        {
            SPWeb web = Host.NewWeb();
            // The heading's two children are removed, but the heading itself is kept.
            Host.Activate(web, "<QuickLaunchHeading Title=\"H\" Link=\"/h\" IsExternal=\"false\" />"
                + "<QuickLaunchLink Title=\"L1\" Link=\"/1\" IsExternal=\"false\" Heading=\"H\" />"
                + "<QuickLaunchLink Title=\"L2\" Link=\"/2\" IsExternal=\"false\" Heading=\"H\" />"
                + "<DeleteQuickLaunchLinks />");
            Assert.Equal("H", Titles(web.Navigation.QuickLaunch));
            Assert.Equal(0, web.Navigation.QuickLaunch[0].Children.Count);
        }
    }
}
