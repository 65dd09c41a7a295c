/*
 * Activates list view and all-users web part elements on fresh webs, then opens the page through
 * its shared-scope web part manager to check what was added. It also calls SharePointUtilities
 * directly to delete parts and to wire connections. Part and Parts are shared helpers: Part builds
 * an AllUsersWebPart element for a title and a page, and Parts lists a page's parts in the order
 * the tests add them.
 */
using System;
using System.Linq;
using PersonalizationScope = System.Web.UI.WebControls.WebParts.PersonalizationScope;
using System.Xml.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using Xunit;

namespace SharePointSiteConfigurator.Tests
{
    public class WebPartTests
    {
        /// <summary>
        /// Common permission attributes are appended to each ListViewWebPart element, and
        /// AllowClose set to false is the one the tests check.
        /// </summary>
        private const string Flags = " AllowMinimize=\"true\" AllowClose=\"false\" AllowHide=\"true\" AllowZoneChange=\"false\" AllowConnect=\"true\" AllowEdit=\"true\"";

        internal static string Part(string title, string fileName)
        {
            // FileName fills the first placeholder and the title the second. Every part lands in
            // zone Main at order 1, and its v2 definition is kept as CDATA so it is passed on as
            // text.
            return string.Format("<AllUsersWebPart FileName=\"{0}\" WebPartZoneID=\"Main\" WebPartOrder=\"1\"><![CDATA[<WebPart xmlns=\"http://schemas.microsoft.com/WebPart/v2\">"
                + "<Title>{1}</Title></WebPart>]]></AllUsersWebPart>", fileName, title);
        }

        internal static WebPart[] Parts(SPWeb web, string page)
        {
            return web.GetFile(page).GetLimitedWebPartManager(PersonalizationScope.Shared).WebParts.Cast<WebPart>().ToArray();
        }

        [Fact]
        public void ListViewWebPartIsAddedToTheWelcomePageWithoutToolbar()
        {
            SPWeb web = Host.NewWeb();
            Host.Activate(web, "<ListInstance Title=\"Docs\" Type=\"Document Library\" />"
                + "<ListViewWebPart Title=\"Documents\" TitleUrl=\"/docs\" ListName=\"Docs\" ViewName=\"\" WebPartId=\"{5E38B20B-52C1-4A42-B2D3-75A7A556249F}\" ZoneID=\"Left\" ZoneIndex=\"2\" ToolbarType=\"NoToolbar\"" + Flags + " />");
            SPList list = web.Lists["Docs"];
            ListViewWebPart part = (ListViewWebPart)Parts(web, "default.aspx").Single();
            // ListName holds the list's id as a braced upper-case GUID, from the B format followed
            // by ToUpper. With no FileName given, the part goes on default.aspx.
            Assert.Equal(new object[] { "Documents", "/docs", "Left", 2, list.ID.ToString("B").ToUpper(), false },
                new object[] { part.Title, part.TitleUrl, part.ZoneID, part.PartOrder, part.ListName, part.AllowClose });
            // An empty ViewName falls back to the list's default view, and NoToolbar shows up
            // there as toolbar type None.
            Assert.Contains("<Toolbar Type=\"None\"", list.DefaultView.SchemaXml);
        }

        [Fact]
        public void ASummaryToolbarOnTheNamedPageOffersToAddTheListsItems()
        {
            SPWeb web = Host.NewWeb();
            web.Files.Add("team.aspx", new byte[0]);
            Host.Activate(web, "<ListInstance Title=\"Jobs\" Type=\"Tasks\" />"
                + "<ListViewWebPart Title=\"Jobs\" ListName=\"Jobs\" ViewName=\"All Items\" ZoneID=\"Right\" ZoneIndex=\"0\" ToolbarType=\"Summary Toolbar\" FileName=\"team.aspx\"" + Flags + " />");
            SPView view = web.Lists["Jobs"].Views["All Items"];
            // The named view is used, and its id is stored in the same braced upper-case form.
            Assert.Equal(view.ID.ToString("B").ToUpper(), ((ListViewWebPart)Parts(web, "team.aspx").Single()).ViewGuid);
            Assert.Contains("Type=\"FreeForm\"", view.SchemaXml);
            // A summary toolbar becomes a FreeForm toolbar that offers a link to add the list's
            // items, here tasks.
            Assert.Contains("Add a new task", view.SchemaXml);
        }

        [Fact]
        public void AllUsersWebPartIsImportedIntoItsPageOrTheWelcomePage()
        {
            SPWeb web = Host.NewWeb();
            web.Files.Add("team.aspx", new byte[0]);
            Host.Activate(web, Part("News", "team.aspx") + Part("Weather", "missing.aspx"));
            WebPart news = Parts(web, "team.aspx").Single();
            Assert.Equal(new object[] { "News", "Main", 1 }, new object[] { news.Title, news.ZoneID, news.PartOrder });
            // The page missing.aspx does not exist, so Weather is imported into the welcome page
            // instead.
            Assert.Equal("Weather", Parts(web, "default.aspx").Single().Title);
        }

        [Fact]
        public void DeleteWebPartsEmptiesThePage()
        {
            SPWeb web = Host.NewWeb();
            Host.Activate(web, Part("One", "default.aspx") + Part("Two", "default.aspx"));
            SharePointUtilities.DeleteWebParts(web, "default.aspx");
            Assert.Empty(Parts(web, "default.aspx"));
        }

        [Fact]
        public void AddWebPartConnectionsV2ConnectsTheConfiguredConsumerToItsProvider()
        {
            SPWeb web = Host.NewWeb();
            Host.Activate(web, Part("Filter", "default.aspx") + Part("Orders", "default.aspx") + Part("Other", "default.aspx"));
            XElement configurations = XElement.Parse("<SiteConfigurations><SiteConfiguration Name=\"Orders\">"
                + "<WebPartConnection2 Provider=\"Filter\" Consumer=\"Orders\" ConnectionID=\"c1\" /></SiteConfiguration>"
                + "<SiteConfiguration Name=\"Other\"><WebPartConnection2 Provider=\"Filter\" Consumer=\"Other\" ConnectionID=\"c2\" /></SiteConfiguration></SiteConfigurations>");
            // Only connections under the configuration named Orders are made, so Other stays
            // unconnected.
            SharePointUtilities.AddWebPartConnectionsV2(web, "default.aspx", "Orders", configurations);

            WebPart[] parts = Parts(web, "default.aspx");
            // The provider receives a non-empty ConnectionID.
            Assert.NotEqual(Guid.Empty, parts[0].ConnectionID);
            // The consumer's Connections is its own ConnectionID, then the provider's, then the
            // configured connection id, joined by commas. For example, Orders with id A and Filter
            // with id B gives A,B,c1.
            Assert.Equal(parts[1].ConnectionID + "," + parts[0].ConnectionID + ",c1", parts[1].Connections);
            Assert.Null(parts[2].Connections);
        }
    }
}
