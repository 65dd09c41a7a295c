// Stand-in for SharePoint Server 2010, not SharePoint itself: a web's files and folders, kept in
// memory under their web-relative URLs.
using System.Collections;
using System.IO;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint.WebPartPages;

namespace Microsoft.SharePoint
{
    public class SPFile
    {
        private readonly SPWeb web;
        private readonly byte[] content;
        private SPLimitedWebPartManager manager;

        internal SPFile(SPWeb web, string url, byte[] content)
        {
            this.web = web;
            this.content = content;
            Url = url;
        }

        /// <summary>The URL relative to the web.</summary>
        public string Url { get; private set; }
        public bool Exists { get { return content != null; } }

        public byte[] OpenBinary()
        {
            if (!Exists)
                throw new FileNotFoundException("The file " + Url + " does not exist.");
            return (byte[])content.Clone();
        }

        /// <summary>The page's web part manager; one a page, holding its parts.</summary>
        public SPLimitedWebPartManager GetLimitedWebPartManager(PersonalizationScope scope)
        {
            if (!Exists)
                throw new FileNotFoundException("The file " + Url + " does not exist.");
            return manager ?? (manager = new SPLimitedWebPartManager(web));
        }
    }

    public class SPFileCollection
    {
        private readonly SPWeb web;

        internal SPFileCollection(SPWeb web)
        {
            this.web = web;
        }

        /// <summary>Stores the bytes; the folder must exist and the file must not.</summary>
        public SPFile Add(string urlOfFile, byte[] file)
        {
            return web.AddFile(urlOfFile, file);
        }

        public void Delete(string urlOfFile)
        {
            web.DeleteFile(urlOfFile);
        }
    }

    public class SPFolder
    {
        private readonly SPWeb web;

        internal SPFolder(SPWeb web, string url, bool exists)
        {
            this.web = web;
            Url = url;
            Exists = exists;
            Properties = new Hashtable();
            SubFolders = new SPFolderCollection(this);
        }

        public string Url { get; private set; }
        public bool Exists { get; private set; }
        public string WelcomePage { get; set; }
        public Hashtable Properties { get; private set; }
        public SPFolderCollection SubFolders { get; private set; }

        internal SPWeb Web { get { return web; } }

        public void Update()
        {
        }
    }

    public class SPFolderCollection
    {
        private readonly SPFolder folder;

        internal SPFolderCollection(SPFolder folder)
        {
            this.folder = folder;
        }

        /// <summary>The named folder below this one, made when it isn't there.</summary>
        public SPFolder Add(string strUrl)
        {
            return folder.Web.AddFolder(folder.Url.Length == 0 ? strUrl : folder.Url + "/" + strUrl);
        }
    }
}
