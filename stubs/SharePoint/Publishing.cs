// Stand-in for SharePoint Server 2010, not SharePoint itself: a web is a publishing web while the
// publishing web feature is active on it, and its default page is its root folder's welcome page.
using System;

namespace Microsoft.SharePoint.Publishing
{
    public class PublishingWeb
    {
        private static readonly Guid PublishingWebFeatureId = new Guid("94c94ca6-b32f-4da9-a9e3-1f3d343d7ecb");
        private readonly SPWeb web;
        private SPFile defaultPage;

        private PublishingWeb(SPWeb web)
        {
            this.web = web;
        }

        public static bool IsPublishingWeb(SPWeb web)
        {
            return web.Features[PublishingWebFeatureId] != null;
        }

        public static PublishingWeb GetPublishingWeb(SPWeb web)
        {
            if (!IsPublishingWeb(web))
                throw new ArgumentException("The web is not a publishing web.");
            return new PublishingWeb(web);
        }

        /// <summary>The home page; a new one takes effect on Update.</summary>
        public SPFile DefaultPage
        {
            get { return defaultPage ?? web.GetFile(web.RootFolder.WelcomePage); }
            set { defaultPage = value; }
        }

        public void Update()
        {
            if (defaultPage != null)
            {
                if (!defaultPage.Exists)
                    throw new ArgumentException("The default page " + defaultPage.Url + " does not exist.");
                web.RootFolder.WelcomePage = defaultPage.Url;
            }
        }
    }

    public class PublishingSite
    {
        public PublishingSite(SPSite site)
        {
        }
    }
}
