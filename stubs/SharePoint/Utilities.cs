// Stand-in for SharePoint Server 2010, not SharePoint itself: the setup path, read from the
// SHAREPOINT_SETUP_PATH setting, and .thmx themes taken from a site's files.
using System;
using System.IO;

namespace Microsoft.SharePoint.Utilities
{
    public static class SPUtility
    {
        /// <summary>
        /// The folder named by the environment variable SHAREPOINT_SETUP_PATH (else the current
        /// folder), ending in a separator, with the subfolder appended.
        /// </summary>
        public static string GetGenericSetupPath(string strSubdir)
        {
            string root = Environment.GetEnvironmentVariable("SHAREPOINT_SETUP_PATH");
            string path = Path.Combine(string.IsNullOrEmpty(root) ? Environment.CurrentDirectory : root, strSubdir);
            return path.EndsWith(Path.DirectorySeparatorChar.ToString()) ? path : path + Path.DirectorySeparatorChar;
        }
    }

    public class ThmxTheme
    {
        private readonly string url;

        private ThmxTheme(string url)
        {
            this.url = url;
        }

        /// <summary>Opens the theme file at the URL in the site's root web; throws when it isn't there.</summary>
        public static ThmxTheme Open(SPSite site, string fileUrl)
        {
            SPFile file = site.Data.RootWeb.GetFile(fileUrl);
            if (!file.Exists)
                throw new FileNotFoundException("The theme " + fileUrl + " does not exist.");
            return new ThmxTheme(file.Url);
        }

        /// <summary>The URL of the theme applied to the web, or null.</summary>
        public static string GetThemeUrlForWeb(SPWeb web)
        {
            return web.ThemeUrl;
        }

        public void ApplyTo(SPWeb web, bool shareGenerated)
        {
            web.ThemeUrl = url;
        }
    }
}
