// Stand-in for SharePoint Server 2010, not SharePoint itself: users, groups, role definitions and
// role assignments of a site collection, in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// Keeps a site collection's users, groups, role definitions and role assignments in memory.
    /// Groups and user collections work on lists held by SiteData, so removing a user from the
    /// site's users also takes it out of each group. Lookups by name or login ignore case.
    /// </summary>
    [Flags]
    public enum SPBasePermissions : ulong
    {
        EmptyMask = 0,
        ViewListItems = 0x1,
        AddListItems = 0x2,
        EditListItems = 0x4,
        DeleteListItems = 0x8,
        ApproveItems = 0x10,
        OpenItems = 0x20,
        ViewVersions = 0x40,
        DeleteVersions = 0x80,
        ManageLists = 0x800,
        ViewFormPages = 0x1000,
        Open = 0x10000,
        ViewPages = 0x20000,
        AddAndCustomizePages = 0x40000,
        ManageSubwebs = 0x800000,
        CreateGroups = 0x1000000,
        ManagePermissions = 0x2000000,
        BrowseUserInfo = 0x8000000,
        ManageWeb = 0x40000000,
        FullMask = 0x7FFFFFFFFFFFFFFF
    }

    public abstract class SPMember
    {
        protected SPMember(int id)
        {
            ID = id;
        }

        public int ID { get; private set; }
    }

    public abstract class SPPrincipal : SPMember
    {
        protected SPPrincipal(int id) : base(id)
        {
        }
    }

    public class SPUser : SPPrincipal
    {
        internal SPUser(int id, string loginName) : base(id)
        {
            LoginName = loginName;
        }

        public string LoginName { get; private set; }
        public bool IsSiteAdmin { get; set; }

        /// <summary>
        /// Empty here, whereas SharePoint's Update writes changed user properties such as
        /// IsSiteAdmin to the database; in this stub they take effect as soon as they are set.
        /// </summary>
        public void Update()
        {
        }
    }

    public class SPGroup : SPPrincipal
    {
        internal readonly List<SPUser> Members = new List<SPUser>();
        private readonly SiteData site;

        internal SPGroup(SiteData site, int id, string name) : base(id)
        {
            this.site = site;
            Name = name;
        }

        public string Name { get; set; }
        public SPMember Owner { get; set; }
        public string Description { get; set; }
        public bool AllowMembersEditMembership { get; set; }
        public bool OnlyAllowMembersViewMembership { get; set; }
        public SPUserCollection Users { get { return new SPUserCollection(null, Members, false); } }

        public void AddUser(SPUser user)
        {
            if (!Members.Contains(user))
                Members.Add(user);
        }

        /// <summary>Adds the principal of the login, ensured in the site collection.</summary>
        public void AddUser(string loginName, string email, string name, string notes)
        {
            // Email, display name and notes are ignored here; SharePoint stores them with the user
            // it adds.
            AddUser(site.EnsureUser(loginName));
        }

        /// <summary>
        /// Empty, unlike SharePoint, where changes to name, owner and description are kept only
        /// after Update; here they apply at once.
        /// </summary>
        public void Update()
        {
        }
    }

    /// <summary>
    /// The users of a site collection or a group; as the site collection administrators, those of
    /// the site's users who are administrators.
    /// </summary>
    public class SPUserCollection : IEnumerable
    {
        private readonly SiteData site;
        private readonly List<SPUser> users;
        private readonly bool administrators;

        internal SPUserCollection(SiteData site, List<SPUser> users, bool administrators)
        {
            this.site = site;
            this.users = users;
            this.administrators = administrators;
        }

        private IEnumerable<SPUser> Items { get { return users.Where(u => !administrators || u.IsSiteAdmin).ToList(); } }

        public int Count { get { return Items.Count(); } }

        /// <summary>Logins are matched without regard to case; a missing user throws ArgumentException.</summary>
        public SPUser this[string loginName]
        {
            get
            {
                SPUser user = Items.FirstOrDefault(u => string.Equals(u.LoginName, loginName, StringComparison.OrdinalIgnoreCase));
                if (user == null)
                    throw new ArgumentException("User cannot be found: " + loginName);
                return user;
            }
        }

        public void Add(string loginName, string email, string name, string notes)
        {
            // Email, display name and notes are dropped here, while SharePoint records them on the
            // user.
            SPUser user = site.EnsureUser(loginName);
            if (administrators)
                user.IsSiteAdmin = true;
        }

        /// <summary>Takes the user out of the site collection and its groups.</summary>
        public void Remove(string loginName)
        {
            SPUser user = this[loginName];
            users.Remove(user);
            foreach (SPGroup group in site.Groups)
                group.Members.Remove(user);
        }

        public IEnumerator GetEnumerator()
        {
            return Items.GetEnumerator();
        }
    }

    public class SPGroupCollection
    {
        private readonly SiteData site;

        internal SPGroupCollection(SiteData site)
        {
            this.site = site;
        }

        /// <summary>A missing group throws ArgumentException.</summary>
        public SPGroup this[string name]
        {
            get
            {
                SPGroup group = site.Groups.FirstOrDefault(g => string.Equals(g.Name, name, StringComparison.OrdinalIgnoreCase));
                if (group == null)
                    throw new ArgumentException("Group cannot be found: " + name);
                return group;
            }
        }

        /// <summary>Each group as an element whose Name attribute holds its XML-escaped name.</summary>
        public string Xml
        {
            get
            {
                StringBuilder xml = new StringBuilder("<Groups>");
                foreach (SPGroup group in site.Groups)
                    xml.AppendFormat("<Group ID=\"{0}\" Name=\"{1}\" />", group.ID, SecurityElement.Escape(group.Name));
                return xml.Append("</Groups>").ToString();
            }
        }

        public void Add(string name, SPMember owner, SPUser defaultUser, string description)
        {
            if (site.Groups.Any(g => string.Equals(g.Name, name, StringComparison.OrdinalIgnoreCase)))
                throw new ArgumentException("The group " + name + " already exists.");
            SPGroup group = new SPGroup(site, site.NextId(), name) { Owner = owner, Description = description };
            if (defaultUser != null)
                group.AddUser(defaultUser);
            site.Groups.Add(group);
        }
    }

    public class SPRoleDefinition
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public SPBasePermissions BasePermissions { get; set; }
    }

    public class SPRoleDefinitionCollection
    {
        private readonly List<SPRoleDefinition> definitions = new List<SPRoleDefinition>();

        /// <summary>A missing role definition throws ArgumentException.</summary>
        public SPRoleDefinition this[string name]
        {
            get
            {
                SPRoleDefinition definition = definitions.FirstOrDefault(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase));
                if (definition == null)
                    throw new ArgumentException("There is no role definition named " + name);
                return definition;
            }
        }

        public void Add(SPRoleDefinition role)
        {
            if (definitions.Any(d => string.Equals(d.Name, role.Name, StringComparison.OrdinalIgnoreCase)))
                throw new ArgumentException("A role definition named " + role.Name + " already exists.");
            definitions.Add(role);
        }

        public void Delete(string name)
        {
            definitions.Remove(this[name]);
        }
    }

    public class SPRoleDefinitionBindingCollection : IEnumerable
    {
        private readonly List<SPRoleDefinition> bindings = new List<SPRoleDefinition>();

        public void Add(SPRoleDefinition roleDefinition)
        {
            if (!bindings.Contains(roleDefinition))
                bindings.Add(roleDefinition);
        }

        public void RemoveAll()
        {
            bindings.Clear();
        }

        public IEnumerator GetEnumerator()
        {
            return bindings.ToArray().GetEnumerator();
        }
    }

    public class SPRoleAssignment
    {
        public SPRoleAssignment(SPPrincipal principal)
        {
            Member = principal;
            RoleDefinitionBindings = new SPRoleDefinitionBindingCollection();
        }

        public SPPrincipal Member { get; private set; }
        public SPRoleDefinitionBindingCollection RoleDefinitionBindings { get; private set; }

        /// <summary>
        /// Empty, while SharePoint saves changed bindings only on Update; here bindings count as
        /// soon as they are added.
        /// </summary>
        public void Update()
        {
        }
    }

    public class SPRoleAssignmentCollection : IEnumerable
    {
        private readonly List<SPRoleAssignment> assignments = new List<SPRoleAssignment>();

        /// <summary>Throws ArgumentException when the principal has no assignment.</summary>
        public SPRoleAssignment GetAssignmentByPrincipal(SPPrincipal principal)
        {
            SPRoleAssignment assignment = assignments.FirstOrDefault(a => a.Member == principal);
            if (assignment == null)
                throw new ArgumentException("The principal has no role assignment here.");
            return assignment;
        }

        /// <summary>An assignment for a principal that already has one adds its bindings to it.</summary>
        public void Add(SPRoleAssignment roleAssignment)
        {
            SPRoleAssignment existing = assignments.FirstOrDefault(a => a.Member == roleAssignment.Member);
            if (existing == null)
                assignments.Add(roleAssignment);
            else
                foreach (SPRoleDefinition definition in roleAssignment.RoleDefinitionBindings)
                    existing.RoleDefinitionBindings.Add(definition);
        }

        public IEnumerator GetEnumerator()
        {
            return assignments.ToArray().GetEnumerator();
        }
    }
}
