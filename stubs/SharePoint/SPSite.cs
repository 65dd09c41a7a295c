// Stand-in for SharePoint Server 2010, not SharePoint itself: site collections and webs kept in
// memory, with only the members that the configurator calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Workflow;

namespace Microsoft.SharePoint
{
    /// <summary>The state of one site collection, shared by every SPSite opened on it.</summary>
    internal class SiteData
    {
        internal static readonly List<SiteData> All = new List<SiteData>();

        internal readonly string Url;
        internal readonly SPWeb RootWeb;
        internal readonly Dictionary<string, SPWeb> Webs = new Dictionary<string, SPWeb>(StringComparer.OrdinalIgnoreCase);
        internal readonly SPFeatureCollection Features = new SPFeatureCollection();
        internal readonly List<SPUser> Users = new List<SPUser>();
        internal readonly List<SPGroup> Groups = new List<SPGroup>();
        internal readonly SPRoleDefinitionCollection RoleDefinitions = new SPRoleDefinitionCollection();
        internal readonly SPContentTypeCollection ContentTypes = new SPContentTypeCollection(null);
        internal readonly List<SPWebTemplate> WebTemplates = new List<SPWebTemplate>();
        internal readonly List<SPWorkflowTemplate> WorkflowTemplates = new List<SPWorkflowTemplate>();
        internal readonly Dictionary<string, Microsoft.Office.RecordsManagement.InformationPolicy.Policy> Policies =
            new Dictionary<string, Microsoft.Office.RecordsManagement.InformationPolicy.Policy>(StringComparer.OrdinalIgnoreCase);
        internal readonly SPUser Owner;
        private int lastId;

        internal SiteData(string url)
        {
            Url = url;
            // Every site collection here gets this same fixed owner login, and as the first user
            // made it takes id 1 from NextId; SharePoint uses the owner named when the site
            // collection is created.
            Owner = EnsureUser("LOCAL\\owner");
            Owner.IsSiteAdmin = true;
            // These five role definitions use trimmed permission masks, whereas SharePoint's own
            // permission levels grant more rights than these.
            RoleDefinitions.Add(new SPRoleDefinition { Name = "Full Control", BasePermissions = SPBasePermissions.FullMask });
            RoleDefinitions.Add(new SPRoleDefinition { Name = "Design", BasePermissions = SPBasePermissions.ViewListItems | SPBasePermissions.AddListItems | SPBasePermissions.EditListItems | SPBasePermissions.DeleteListItems | SPBasePermissions.ApproveItems | SPBasePermissions.ManageLists | SPBasePermissions.AddAndCustomizePages | SPBasePermissions.ViewPages | SPBasePermissions.Open });
            RoleDefinitions.Add(new SPRoleDefinition { Name = "Contribute", BasePermissions = SPBasePermissions.ViewListItems | SPBasePermissions.AddListItems | SPBasePermissions.EditListItems | SPBasePermissions.DeleteListItems | SPBasePermissions.ViewPages | SPBasePermissions.Open });
            RoleDefinitions.Add(new SPRoleDefinition { Name = "Read", BasePermissions = SPBasePermissions.ViewListItems | SPBasePermissions.OpenItems | SPBasePermissions.ViewPages | SPBasePermissions.Open });
            RoleDefinitions.Add(new SPRoleDefinition { Name = "Limited Access", BasePermissions = SPBasePermissions.Open });
            string[,] types = { { "0x01", "Item" }, { "0x0101", "Document" }, { "0x0120", "Folder" }, { "0x0104", "Announcement" },
                                { "0x0105", "Link" }, { "0x0107", "Message" }, { "0x0108", "Task" }, { "0x0109", "Workflow History" }, { "0x012002", "Discussion" } };
            for (int i = 0; i < types.GetLength(0); i++)
                ContentTypes.Add(new SPContentType(new SPContentTypeId(types[i, 0]), types[i, 1]));
            // These five web templates, all with language 1033, and the nine content types and
            // three workflow templates are the whole catalog here; SharePoint offers what its
            // installed features and language packs provide.
            foreach (string name in new[] { "STS#0", "STS#1", "STS#2", "MPS#0", "BLOG#0" })
                WebTemplates.Add(new SPWebTemplate(name, 1033));
            foreach (string name in new[] { "Approval", "Collect Feedback", "Three-state" })
                WorkflowTemplates.Add(new SPWorkflowTemplate(name));
            RootWeb = new SPWeb(this, null, url);
            Webs[url] = RootWeb;
            RootWeb.AddFile("default.aspx", new byte[0]);
        }

        internal int NextId()
        {
            return ++lastId;
        }

        internal SPUser EnsureUser(string loginName)
        {
            // Any login is accepted and made a user, whereas SharePoint resolves it against its
            // user directory and throws for one it can't find.
            SPUser user = Users.FirstOrDefault(u => string.Equals(u.LoginName, loginName, StringComparison.OrdinalIgnoreCase));
            if (user == null)
            {
                user = new SPUser(NextId(), loginName);
                Users.Add(user);
            }
            return user;
        }

        internal SPRoleDefinition Role(string name)
        {
            return RoleDefinitions[name];
        }
    }

    public class SPSite : IDisposable
    {
        private readonly SiteData data;
        private readonly string url;

        /// <summary>
        /// Opens the site collection that holds the URL; a URL that no site collection holds gets a
        /// new one there.
        /// </summary>
        public SPSite(string requestUrl)
        {
            url = SPWeb.Normalize(requestUrl);
            data = SiteData.All.Where(s => SPWeb.IsUnder(url, s.Url)).OrderByDescending(s => s.Url.Length).FirstOrDefault();
            // A URL that no site collection holds gets a new site collection here, whereas
            // SharePoint throws FileNotFoundException.
            if (data == null)
            {
                data = new SiteData(url);
                SiteData.All.Add(data);
            }
        }

        internal SPSite(SiteData data, string url)
        {
            this.data = data;
            this.url = url;
        }

        internal SiteData Data { get { return data; } }

        public SPFeatureCollection Features { get { return data.Features; } }

        public SPUser Owner { get { return data.Owner; } }

        /// <summary>
        /// The web of the URL the site was opened with. A URL whose last segment names a file gives
        /// the deepest web that holds it; any other URL makes the webs on its path that are missing.
        /// </summary>
        public SPWeb OpenWeb()
        {
            string[] segments = url.Length > data.Url.Length ? url.Substring(data.Url.Length + 1).Split('/') : new string[0];
            bool fileUrl = segments.Length > 0 && segments[segments.Length - 1].Contains(".");
            SPWeb web = data.RootWeb;
            foreach (string segment in segments)
            {
                SPWeb child;
                string childUrl = web.Url + "/" + segment;
                if (!data.Webs.TryGetValue(childUrl, out child))
                {
                    // Missing webs on the path are created here; SharePoint never creates a web
                    // when opening one.
                    if (fileUrl)
                        break;
                    child = new SPWeb(data, web, childUrl);
                    data.Webs[childUrl] = child;
                }
                web = child;
            }
            return web;
        }

        public SPWebTemplateCollection GetWebTemplates(uint lcid)
        {
            return new SPWebTemplateCollection(data.WebTemplates.Where(t => t.Lcid == lcid));
        }

        public void Dispose()
        {
        }
    }

    public class SPWeb : IDisposable
    {
        private readonly SiteData site;
        private readonly SPWeb parent;
        private readonly Dictionary<string, SPFile> files = new Dictionary<string, SPFile>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, SPFolder> folders = new Dictionary<string, SPFolder>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<uint, Collection<SPWebTemplate>> availableWebTemplates = new Dictionary<uint, Collection<SPWebTemplate>>();
        private SPRoleAssignmentCollection roleAssignments;
        internal string ThemeUrl;

        internal SPWeb(SiteData site, SPWeb parent, string url)
        {
            this.site = site;
            this.parent = parent;
            Url = url;
            Title = url.Substring(url.LastIndexOf('/') + 1);
            WebTemplate = parent == null ? "STS" : parent.WebTemplate;
            // Every web here has language 1033, whereas SharePoint keeps the language chosen when
            // the web was created.
            Language = 1033;
            Properties = new SPPropertyBag();
            RegionalSettings = new SPRegionalSettings();
            Navigation = new SPNavigation();
            Features = new SPFeatureCollection();
            Lists = new SPListCollection(this);
            ListTemplates = new SPListTemplateCollection();
            RootFolder = new SPFolder(this, "", true);
            RootFolder.WelcomePage = "default.aspx";
            folders[""] = RootFolder;
            if (parent == null)
            {
                roleAssignments = new SPRoleAssignmentCollection();
                SPRoleAssignment ownerAssignment = new SPRoleAssignment(site.Owner);
                ownerAssignment.RoleDefinitionBindings.Add(site.Role("Full Control"));
                roleAssignments.Add(ownerAssignment);
            }
        }

        public string Url { get; private set; }
        public string Title { get; set; }
        /// <summary>The host's part may set the template and the configuration number.</summary>
        public string WebTemplate { get; set; }
        public int Configuration { get; set; }
        public bool AllowUnsafeUpdates { get; set; }
        public uint Language { get; private set; }
        public bool IsRootWeb { get { return parent == null; } }
        public SPSite Site { get { return new SPSite(site, Url); } }
        public SPPropertyBag Properties { get; private set; }
        public SPRegionalSettings RegionalSettings { get; private set; }
        public SPNavigation Navigation { get; private set; }
        public SPFeatureCollection Features { get; private set; }
        public SPListCollection Lists { get; private set; }
        public SPListTemplateCollection ListTemplates { get; private set; }
        public SPWorkflowTemplateCollection WorkflowTemplates { get { return new SPWorkflowTemplateCollection(site.WorkflowTemplates); } }
        /// <summary>
        /// Every web shares the site collection's content types here, whereas in SharePoint a
        /// subweb's ContentTypes holds only the types defined on that web.
        /// </summary>
        public SPContentTypeCollection ContentTypes { get { return site.ContentTypes; } }
        public SPFolder RootFolder { get; private set; }
        public SPFileCollection Files { get { return new SPFileCollection(this); } }
        /// <summary>The name of the theme that ApplyTheme gave the web.</summary>
        public string Theme { get; private set; }

        public SPRoleDefinitionCollection RoleDefinitions { get { return site.RoleDefinitions; } }
        public SPUserCollection SiteAdministrators { get { return new SPUserCollection(site, site.Users, true); } }
        public SPUserCollection AllUsers { get { return new SPUserCollection(site, site.Users, false); } }
        /// <summary>
        /// AllUsers and SiteUsers give the same list, every user of the site collection, whereas
        /// SharePoint keeps them as two different sets.
        /// </summary>
        public SPUserCollection SiteUsers { get { return new SPUserCollection(site, site.Users, false); } }
        public SPGroupCollection SiteGroups { get { return new SPGroupCollection(site); } }
        /// <summary>
        /// Groups gives every group of the site collection, as SiteGroups does, whereas
        /// SharePoint's Groups holds only the groups with permissions on this web.
        /// </summary>
        public SPGroupCollection Groups { get { return new SPGroupCollection(site); } }

        public bool HasUniqueRoleAssignments { get { return roleAssignments != null; } }

        public SPRoleAssignmentCollection RoleAssignments
        {
            // An inheriting web hands back its parent's collection, so an assignment added through
            // it lands on the parent; SharePoint refuses such changes until inheritance is broken.
            get { return roleAssignments ?? parent.RoleAssignments; }
        }

        public void BreakRoleInheritance(bool copyRoleAssignments)
        {
            SPRoleAssignmentCollection inherited = RoleAssignments;
            roleAssignments = new SPRoleAssignmentCollection();
            if (copyRoleAssignments)
            {
                foreach (SPRoleAssignment assignment in inherited)
                {
                    SPRoleAssignment copy = new SPRoleAssignment(assignment.Member);
                    foreach (SPRoleDefinition definition in assignment.RoleDefinitionBindings)
                        copy.RoleDefinitionBindings.Add(definition);
                    roleAssignments.Add(copy);
                }
            }
        }

        public void ResetRoleInheritance()
        {
            if (parent != null)
                roleAssignments = null;
        }

        public SPUser EnsureUser(string logonName)
        {
            return site.EnsureUser(logonName);
        }

        /// <summary>Makes the owners, members and visitors groups of the web, named from the seed (the web's title when empty).</summary>
        public void CreateDefaultAssociatedGroups(string userLogin, string userLogin2, string groupNameSeed)
        {
            // The three groups are not recorded as the web's associated owner, member and visitor
            // groups, as SharePoint records them.
            string seed = string.IsNullOrEmpty(groupNameSeed) ? Title : groupNameSeed;
            SPGroup owners = DefaultGroup(seed + " Owners", "Full Control", null);
            foreach (string login in new[] { userLogin, userLogin2 })
                if (!string.IsNullOrEmpty(login))
                    owners.AddUser(EnsureUser(login));
            owners.Owner = owners;
            DefaultGroup(seed + " Members", "Contribute", owners);
            DefaultGroup(seed + " Visitors", "Read", owners);
        }

        private SPGroup DefaultGroup(string name, string role, SPGroup owner)
        {
            SPGroup group = site.Groups.FirstOrDefault(g => g.Name == name);
            if (group == null)
            {
                SiteGroups.Add(name, (SPMember)owner ?? site.Owner, null, "");
                group = SiteGroups[name];
            }
            SPRoleAssignment assignment = new SPRoleAssignment(group);
            assignment.RoleDefinitionBindings.Add(site.Role(role));
            RoleAssignments.Add(assignment);
            return group;
        }

        public void ApplyTheme(string newTheme)
        {
            // Only the name is kept; SharePoint applies the theme to the web's pages.
            Theme = newTheme;
        }

        public void SetAvailableWebTemplates(Collection<SPWebTemplate> newWebTemplates, uint lcid)
        {
            availableWebTemplates[lcid] = new Collection<SPWebTemplate>(newWebTemplates.ToList());
        }

        /// <summary>The templates that SetAvailableWebTemplates left for the language; all of the site's when none were set.</summary>
        public SPWebTemplateCollection GetAvailableWebTemplates(uint lcid)
        {
            Collection<SPWebTemplate> templates;
            return availableWebTemplates.TryGetValue(lcid, out templates) ? new SPWebTemplateCollection(templates) : Site.GetWebTemplates(lcid);
        }

        /// <summary>Takes an absolute, server-relative or web-relative URL.</summary>
        public SPFile GetFile(string strUrl)
        {
            string url = WebRelative(strUrl);
            SPFile file;
            return files.TryGetValue(url, out file) ? file : new SPFile(this, url, null);
        }

        public SPFolder GetFolder(string strUrl)
        {
            string url = WebRelative(strUrl);
            SPFolder folder;
            return folders.TryGetValue(url, out folder) ? folder : new SPFolder(this, url, false);
        }

        public SPLimitedWebPartManager GetLimitedWebPartManager(string fullOrRelativeUrl, PersonalizationScope scope)
        {
            return GetFile(fullOrRelativeUrl).GetLimitedWebPartManager(scope);
        }

        /// <summary>
        /// Web changes hold in memory at once here, so Update has nothing to save; in SharePoint
        /// they persist only on Update.
        /// </summary>
        public void Update()
        {
        }

        public void Dispose()
        {
        }

        internal SPFile AddFile(string strUrl, byte[] content)
        {
            string url = WebRelative(strUrl);
            int slash = url.LastIndexOf('/');
            if (slash > -1 && !folders.ContainsKey(url.Substring(0, slash)))
                throw new System.IO.DirectoryNotFoundException("The folder of " + url + " does not exist.");
            if (files.ContainsKey(url))
                throw new InvalidOperationException("A file with the name " + url + " already exists.");
            SPFile file = new SPFile(this, url, content);
            files[url] = file;
            return file;
        }

        internal void DeleteFile(string strUrl)
        {
            if (!files.Remove(WebRelative(strUrl)))
                throw new System.IO.FileNotFoundException("The file " + strUrl + " does not exist.");
        }

        internal SPFolder AddFolder(string url)
        {
            SPFolder folder;
            if (!folders.TryGetValue(url, out folder))
            {
                folder = new SPFolder(this, url, true);
                folders[url] = folder;
            }
            return folder;
        }

        internal string WebRelative(string url)
        {
            url = url ?? "";
            if (url.StartsWith(Url + "/", StringComparison.OrdinalIgnoreCase) || string.Equals(url, Url, StringComparison.OrdinalIgnoreCase))
                url = url.Substring(Url.Length);
            else if (url.StartsWith("/"))
            {
                string serverRelative = new Uri(Url).AbsolutePath.TrimEnd('/');
                if (url.StartsWith(serverRelative + "/", StringComparison.OrdinalIgnoreCase))
                    url = url.Substring(serverRelative.Length);
            }
            return url.Trim('/');
        }

        internal static string Normalize(string url)
        {
            return url.TrimEnd('/');
        }

        internal static bool IsUnder(string url, string baseUrl)
        {
            return string.Equals(url, baseUrl, StringComparison.OrdinalIgnoreCase) || url.StartsWith(baseUrl + "/", StringComparison.OrdinalIgnoreCase);
        }
    }

    public class SPPropertyBag : System.Collections.Specialized.StringDictionary
    {
        public void Update()
        {
        }
    }

    public static class SPSecurity
    {
        public delegate void CodeToRunElevated();

        public static void RunWithElevatedPrivileges(CodeToRunElevated secureCode)
        {
            // The delegate runs under the caller's own identity, whereas SharePoint runs it as the
            // application pool account.
            secureCode();
        }
    }

    public class SPFeature
    {
        /// <summary>The web or site the feature is activated on; the host's part sets it.</summary>
        public object Parent { get; set; }
    }

    public class SPFeatureDefinition
    {
        /// <summary>The feature's folder, which holds its files.</summary>
        public string RootDirectory { get; set; }
    }

    /// <summary>What the host hands a feature receiver; the host's part fills it in.</summary>
    public class SPFeatureReceiverProperties
    {
        public SPFeature Feature { get; set; }
        public SPFeatureDefinition Definition { get; set; }
    }

    public abstract class SPFeatureReceiver
    {
        public virtual void FeatureActivated(SPFeatureReceiverProperties properties)
        {
        }

        public virtual void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
        }

        public virtual void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
        }

        public virtual void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
        }
    }

    public class SPFeatureCollection
    {
        private readonly Dictionary<Guid, SPFeature> features = new Dictionary<Guid, SPFeature>();

        /// <summary>The active feature, or null.</summary>
        public SPFeature this[Guid featureId]
        {
            get
            {
                SPFeature feature;
                return features.TryGetValue(featureId, out feature) ? feature : null;
            }
        }

        public SPFeature Add(Guid featureId, bool force)
        {
            if (features.ContainsKey(featureId) && !force)
                throw new InvalidOperationException("Feature " + featureId + " is already activated.");
            // Only the id is recorded; SharePoint's activation also runs the feature's receiver
            // and provisions its elements.
            return features[featureId] = new SPFeature();
        }

        public void Remove(Guid featureId, bool force)
        {
            if (!features.Remove(featureId) && !force)
                throw new InvalidOperationException("Feature " + featureId + " is not active.");
        }
    }

    public class SPWebTemplate
    {
        internal SPWebTemplate(string name, uint lcid)
        {
            Name = name;
            Lcid = lcid;
        }

        public string Name { get; private set; }
        public uint Lcid { get; private set; }
    }

    public class SPWebTemplateCollection : IEnumerable<SPWebTemplate>
    {
        private readonly List<SPWebTemplate> templates;

        internal SPWebTemplateCollection(IEnumerable<SPWebTemplate> templates)
        {
            this.templates = templates.ToList();
        }

        public IEnumerator<SPWebTemplate> GetEnumerator()
        {
            return templates.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class SPTimeZone
    {
        public ushort ID { get; set; }
    }

    public class SPRegionalSettings
    {
        public SPRegionalSettings()
        {
            LocaleId = 1033;
            TimeZone = new SPTimeZone { ID = 13 };
            CalendarType = 1;
            Collation = 25;
            WorkDays = 62;
            WorkDayStartHour = 480;
            WorkDayEndHour = 1020;
        }

        public uint LocaleId { get; set; }
        public SPTimeZone TimeZone { get; private set; }
        public short CalendarType { get; set; }
        public bool ShowWeeks { get; set; }
        public bool Time24 { get; set; }
        public short Collation { get; set; }
        public uint FirstDayOfWeek { get; set; }
        public short FirstWeekOfYear { get; set; }
        public short WorkDays { get; set; }
        public short WorkDayStartHour { get; set; }
        public short WorkDayEndHour { get; set; }
    }
}
