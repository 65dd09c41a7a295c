/*
 * Checks list provisioning: creating a list from a template name with its settings, associating
 * workflows, replacing content types, deleting lists, and the IRM settings written to a list and
 * its root folder. Each test activates elements on a fresh web and reads the list back by title,
 * or reads the trace. One test clears the farm's IRM settings and restores them in a finally
 * block, so later tests still find them.
 */
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using SharePointSiteConfigurator.Extensions;
using Xunit;

namespace SharePointSiteConfigurator.Tests
{
    public class ListTests
    {
        private static string ContentTypes(SPList list)
        {
            // Names in list order, so asserts fix the order too.
            return string.Join(",", list.ContentTypes.Cast<SPContentType>().Select(t => t.Name));
        }

        [Fact]
        public void ListInstanceCreatesTheListWithItsSettings()
        {
            SPWeb web = Host.NewWeb();
            // Type is a list template name, here a document library. No EnableMinorVersions
            // attribute is given, yet the list is expected to have minor versions enabled
            // alongside the two version limits.
            Host.Activate(web, "<ListInstance Title=\"Contracts\" Type=\"Document Library\" Description=\"Signed\" EnableAttachments=\"true\" EnableVersioning=\"true\""
                + " MajorVersionLimit=\"5\" MajorWithMinorVersionsLimit=\"3\" EnableFolderCreation=\"false\" />");
            SPList list = web.Lists["Contracts"];
            Assert.Equal(SPListTemplateType.DocumentLibrary, list.BaseTemplate);
            Assert.Equal("Signed", list.Description);
            Assert.True(list.EnableAttachments && list.EnableVersioning && list.EnableMinorVersions);
            Assert.Equal(5, list.MajorVersionLimit);
            Assert.Equal(3, list.MajorWithMinorVersionsLimit);
            Assert.False(list.EnableFolderCreation);
        }

        [Fact]
        public void WorkflowsAreAssociatedOnlyWhenTheTaskAndHistoryListsExist()
        {
            // The WorkFlow child names the template, and the association is expected to carry the
            // same name.
            string docs = "<ListInstance Title=\"Docs\" Type=\"Document Library\"><WorkFlow Title=\"Approval\" /></ListInstance>";
            SPWeb web = Host.NewWeb();
            // The task and history lists are created earlier in the same activation, so they exist
            // by the time Docs is processed.
            Host.Activate(web, "<ListInstance Title=\"Tasks\" Type=\"Tasks\" /><ListInstance Title=\"Workflow History\" Type=\"Workflow History\" />" + docs);
            Assert.Equal("Approval", web.Lists["Docs"].WorkflowAssociations.Cast<Microsoft.SharePoint.Workflow.SPWorkflowAssociation>().Single().Name);

            SPWeb bare = Host.NewWeb();
            // Without those lists Docs is still created, but its workflow is skipped with a trace.
            string trace = Host.Activate(bare, docs);
            Assert.Contains("There is no task list defined", trace);
            Assert.Equal(0, bare.Lists["Docs"].WorkflowAssociations.Count);
        }

        [Fact]
        public void ConfiguredContentTypesReplaceTheListsOwn()
        {
            SPWeb web = Host.NewWeb();
            // On Jobs, 0x0108 is expected to leave Task as the only content type. On Docs the two
            // ids that match replace the library's own set, and 0x0199 matches none, so it is
            // traced while the rest still apply.
            string trace = Host.Activate(web, "<ListInstance Title=\"Jobs\" Type=\"Custom List\"><ContentType Id=\"0x0108\" /></ListInstance>"
                + "<ListInstance Title=\"Docs\" Type=\"Document Library\"><ContentType Id=\"0x0101\" /><ContentType Id=\"0x0104\" /><ContentType Id=\"0x0199\" /></ListInstance>");
            Assert.Equal("Task", ContentTypes(web.Lists["Jobs"]));
            Assert.Equal("Document,Announcement", ContentTypes(web.Lists["Docs"]));
            Assert.Contains("Unable to add content type with id = 0x0199", trace);
        }

        [Fact]
        public void DisableDocumentCreationLeavesOnlyTheFolderContentType()
        {
            SPWeb web = Host.NewWeb();
            Host.Activate(web, "<ListInstance Title=\"Docs\" Type=\"Document Library\" DisableDocumentCreation=\"true\" />");
            // Everything but Folder is removed, and content type management is switched on.
            Assert.Equal("Folder", ContentTypes(web.Lists["Docs"]));
            Assert.True(web.Lists["Docs"].ContentTypesEnabled);
        }

        [Fact]
        public void AnUnknownListTypeIsLoggedAndNoListMade()
        {
            SPWeb web = Host.NewWeb();
            // An unknown template name is traced and no list is created.
            string trace = Host.Activate(web, "<ListInstance Title=\"Odd\" Type=\"No Such Template\" />");
            Assert.Contains("Unable to create list Odd", trace);
            Assert.False(web.ListExists("Odd"));
        }

        [Fact]
        public void DeleteListInstanceRemovesTheListAndLogsAMissingOne()
        {
            SPWeb web = Host.NewWeb();
            // Old is created and then deleted in the same activation, since elements run in
            // document order. Gone never existed, so it only yields a trace.
            string trace = Host.Activate(web, "<ListInstance Title=\"Old\" Type=\"Links\" /><DeleteListInstance Title=\"Old\" /><DeleteListInstance Title=\"Gone\" />");
            Assert.False(web.ListExists("Old"));
            Assert.Contains("Unable to delete list Gone", trace);
        }

        /// <summary>
        /// IRM element with {0} for the expiry date text; flags and day counts are given as
        /// attribute strings.
        /// </summary>
        private const string Irm = "<IrmSettings ListInstance=\"Docs\" IrmEnabled=\"true\" IrmTitle=\"Secret\" IrmDescription=\"Keep it\" IrmPrint=\"true\" IrmVBA=\"false\""
            + " IrmOffline=\"true\" IrmOfflineDays=\"7\" IrmReject=\"true\" IrmExpire=\"true\" IrmExpireDate=\"{0}\" />";

        [Fact]
        public void IrmSettingsSetTheListsFlagsAndFolderProperties()
        {
            SPWeb web = Host.NewWeb();
            Host.Activate(web, "<ListInstance Title=\"Docs\" Type=\"Document Library\" />" + string.Format(Irm, "2030-01-31"));
            SPList list = web.Lists["Docs"];
            Assert.True(list.IrmEnabled && list.IrmReject && list.IrmExpire);
            System.Collections.Hashtable p = list.RootFolder.Properties;
            // True for IrmPrint and IrmOffline is expected to be stored as 2 and false for IrmVBA
            // as 0. The day count is stored as a number, and the expiry date as RFC 1123 text at
            // midnight GMT.
            Assert.Equal(new object[] { 2, 0, 2, 7, "Secret", "Keep it", "Thu, 31 Jan 2030 00:00:00 GMT" },
                new[] { p["vti_irm_IrmPrint"], p["vti_irm_IrmVBA"], p["vti_irm_IrmOffline"], p["vti_irm_IrmOfflineDays"], p["vti_irm_IrmTitle"], p["vti_irm_IrmDescription"], p["vti_irm_IrmExpireDate"] });
        }

        [Fact]
        public void AnIrmExpireDateThatDoesNotParseIsSkipped()
        {
            SPWeb web = Host.NewWeb();
            // An expiry date that does not parse leaves out only that property, while the other
            // IRM values such as the title are still written.
            Host.Activate(web, "<ListInstance Title=\"Docs\" Type=\"Document Library\" />" + string.Format(Irm, "someday"));
            Assert.False(web.Lists["Docs"].RootFolder.Properties.ContainsKey("vti_irm_IrmExpireDate"));
            Assert.Equal("Secret", web.Lists["Docs"].RootFolder.Properties["vti_irm_IrmTitle"]);
        }

        [Fact]
        public void WithoutFarmIrmSettingsNothingChanges()
        {
            // Every test shares the IRM settings of the local farm's web service, so the original
            // is kept for restoring.
            SPWebService service = SPFarm.Local.Services.GetValue<SPWebService>();
            SPIrmSettings settings = service.IrmSettings;
            // With no farm settings, the element is expected to trace and leave the list's IRM
            // flag off.
            service.IrmSettings = null;
            try
            {
                SPWeb web = Host.NewWeb();
                string trace = Host.Activate(web, "<ListInstance Title=\"Docs\" Type=\"Document Library\" />" + string.Format(Irm, "2030-01-31"));
                Assert.Contains("Irm-settings not found for farm", trace);
                Assert.False(web.Lists["Docs"].IrmEnabled);
            }
            finally
            {
                service.IrmSettings = settings;
            }
        }
    }
}
