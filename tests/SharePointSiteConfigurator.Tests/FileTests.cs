/*
 * Tests provisioning of files from the setup folder into a web, along with the helpers around it.
 * The constructor builds a temporary setup tree whose team site folder holds home.aspx, root.aspx
 * and a nested deep.aspx, and points SHAREPOINT_SETUP_PATH at it. Tests then activate
 * FileToProvision elements and read the stored bytes back as text. They check the welcome page,
 * folders built from backslashed paths, that an existing file is kept, the publishing default
 * page, unprovisioning, and parent folder creation.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Publishing;
using Xunit;

namespace SharePointSiteConfigurator.Tests
{
    public class FileTests
    {
        /// <summary>
        /// NavBarHome true marks this file as the one the web should open on.
        /// </summary>
        private const string Home = "<FileToProvision FileName=\"home.aspx\" Folder=\"Pages\" NavBarHome=\"true\" />";

        /// <summary>A setup folder holding the team site's template\SiteTemplates\STS files.</summary>
        public FileTests()
        {
            // Each test instance gets a new folder, so files from one test never appear in
            // another. The environment variable is shared by the whole process, which the serial
            // test run set up in Host keeps from clashing.
            string root = Path.Combine(Path.GetTempPath(), "setup-" + Guid.NewGuid().ToString("N"));
            string sts = Path.Combine(root, "template", "SiteTemplates", "STS");
            Directory.CreateDirectory(Path.Combine(sts, "Pages"));
            File.WriteAllText(Path.Combine(sts, "Pages", "home.aspx"), "home");
            File.WriteAllText(Path.Combine(sts, "root.aspx"), "root");
            Directory.CreateDirectory(Path.Combine(sts, "Docs", "Sub"));
            File.WriteAllText(Path.Combine(sts, "Docs", "Sub", "deep.aspx"), "deep");
            Environment.SetEnvironmentVariable("SHAREPOINT_SETUP_PATH", root);
        }

        private static string Content(SPWeb web, string url)
        {
            // Decoded as UTF-8 so asserts can compare against the text the constructor wrote.
            return Encoding.UTF8.GetString(web.GetFile(url).OpenBinary());
        }

        [Fact]
        public void FileToProvisionStoresTheTemplatesFileAndMakesItTheWelcomePage()
        {
            SPWeb web = Host.NewWeb();
            // root.aspx has no Folder, so it lands at the web root and is read back by a relative
            // URL, while home.aspx is read by its full URL.
            Host.Activate(web, Home + "<FileToProvision FileName=\"root.aspx\" />");
            Assert.Equal("home", Content(web, web.Url + "/Pages/home.aspx"));
            Assert.Equal("root", Content(web, "root.aspx"));
            // WelcomePage is relative to the root folder and does not include the web URL.
            Assert.Equal("Pages/home.aspx", web.RootFolder.WelcomePage);
        }

        [Fact]
        public void AFolderWithBackslashesBecomesAUrlWithSlashes()
        {
            SPWeb web = Host.NewWeb();
            // Folder uses a Windows separator, and the trace shows the destination rebuilt with
            // forward slashes under the web URL.
            string trace = Host.Activate(web, "<FileToProvision FileName=\"deep.aspx\" Folder=\"Docs\\Sub\" />");
            Assert.Contains("to destination :'" + web.Url + "/Docs/Sub/deep.aspx'", trace);
            // Both levels of the folder path must be created, not only the last one.
            Assert.True(web.GetFolder("Docs").Exists && web.GetFolder("Docs/Sub").Exists);
            Assert.Equal("deep", Content(web, "Docs/Sub/deep.aspx"));
        }

        [Fact]
        public void AFileAlreadyThereIsKept()
        {
            SPWeb web = Host.NewWeb();
            // The existing root.aspx holds different text, which must survive activation
            // unchanged.
            web.Files.Add("root.aspx", Encoding.UTF8.GetBytes("mine"));
            Host.Activate(web, "<FileToProvision FileName=\"root.aspx\" />");
            Assert.Equal("mine", Content(web, "root.aspx"));
        }

        [Fact]
        public void OnAPublishingWebTheFileBecomesTheDefaultPage()
        {
            SPWeb web = Host.NewWeb();
            // The web gets this feature before activation. The test then expects no High trace
            // line and the file to become the default page read through PublishingWeb.
            web.Features.Add(new Guid("94c94ca6-b32f-4da9-a9e3-1f3d343d7ecb"), false);
            string trace = Host.Activate(web, Home);
            Assert.DoesNotContain("High", trace);
            Assert.Equal("Pages/home.aspx", PublishingWeb.GetPublishingWeb(web).DefaultPage.Url);
        }

        [Fact]
        public void AMissingSourceIsLogged()
        {
            SPWeb web = Host.NewWeb();
            // The setup tree has no absent.aspx, so the upload fails with a trace and nothing is
            // stored under that name.
            string trace = Host.Activate(web, "<FileToProvision FileName=\"absent.aspx\" />");
            Assert.Contains("Unable to UploadFile()", trace);
            Assert.False(web.GetFile("absent.aspx").Exists);
        }

        [Fact]
        public void UnprovisionFilesDeletesTheFileAndNamesAHomePage()
        {
            SPWeb web = Host.NewWeb();
            web.Files.Add("a.aspx", new byte[0]);
            web.Files.Add("b.aspx", new byte[0]);
            // UnprovisionFiles returns the file name when NavBarHome is true and an empty string
            // when it is false; both files are deleted in either case.
            Assert.Equal("a.aspx", SharePointUtilities.UnprovisionFiles(web, XElement.Parse("<F FileName=\"a.aspx\" NavBarHome=\"true\" />")));
            Assert.Equal("", SharePointUtilities.UnprovisionFiles(web, XElement.Parse("<F FileName=\"b.aspx\" NavBarHome=\"false\" />")));
            Assert.False(web.GetFile("a.aspx").Exists || web.GetFile("b.aspx").Exists);
        }

        [Fact]
        public void UploadFileCreatesTheParentFolders()
        {
            SPWeb web = Host.NewWeb();
            string source = Path.GetTempFileName();
            File.WriteAllText(source, "report");
            // UploadFile gets only an absolute URL and no web object, and neither parent folder
            // exists beforehand.
            SharePointUtilities.UploadFile(source, web.Url + "/Reports/2026/q4.txt");
            Assert.Equal("report", Content(web, "Reports/2026/q4.txt"));

            // EnsureParentFolder returns the folder path relative to the web, with no slash at
            // either end, and returns an empty string for a file at the web root.
            Assert.Equal("x/y", SharePointUtilities.EnsureParentFolder(web, web.Url + "/x/y/z.aspx"));
            Assert.True(web.GetFolder("x/y").Exists);
            Assert.Equal("", SharePointUtilities.EnsureParentFolder(web, "top.aspx"));
        }
    }
}
