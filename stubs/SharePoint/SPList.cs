// Stand-in for SharePoint Server 2010, not SharePoint itself: lists, their templates, views and
// content types, in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using Microsoft.SharePoint.Workflow;

namespace Microsoft.SharePoint
{
    public enum SPListTemplateType
    {
        GenericList = 100,
        DocumentLibrary = 101,
        Links = 103,
        Announcements = 104,
        Tasks = 107,
        DiscussionBoard = 108,
        WorkflowHistory = 140
    }

    public class SPListTemplate
    {
        internal SPListTemplate(string name, SPListTemplateType type, params string[] contentTypeIds)
        {
            Name = name;
            Type = type;
            ContentTypeIds = contentTypeIds;
        }

        public string Name { get; private set; }
        public SPListTemplateType Type { get; private set; }
        internal string[] ContentTypeIds { get; private set; }
    }

    public class SPListTemplateCollection
    {
        /// <summary>
        /// These seven templates with English names are fixed, whereas SharePoint's list templates
        /// depend on the web's active features and language.
        /// </summary>
        private readonly List<SPListTemplate> templates = new List<SPListTemplate>
        {
            new SPListTemplate("Custom List", SPListTemplateType.GenericList, "0x01"),
            new SPListTemplate("Document Library", SPListTemplateType.DocumentLibrary, "0x0101"),
            new SPListTemplate("Links", SPListTemplateType.Links, "0x0105"),
            new SPListTemplate("Announcements", SPListTemplateType.Announcements, "0x0104"),
            new SPListTemplate("Tasks", SPListTemplateType.Tasks, "0x0108"),
            new SPListTemplate("Discussion Board", SPListTemplateType.DiscussionBoard, "0x012002", "0x0107"),
            new SPListTemplate("Workflow History", SPListTemplateType.WorkflowHistory, "0x0109")
        };

        /// <summary>Throws ArgumentException when no template has the name.</summary>
        public SPListTemplate this[string name]
        {
            get
            {
                SPListTemplate template = templates.FirstOrDefault(t => t.Name == name);
                if (template == null)
                    throw new ArgumentException("There is no list template named '" + name + "'.");
                return template;
            }
        }
    }

    public class SPListCollection : IEnumerable
    {
        private readonly SPWeb web;
        private readonly List<SPList> lists = new List<SPList>();

        internal SPListCollection(SPWeb web)
        {
            this.web = web;
        }

        /// <summary>Titles are matched without regard to case; a missing list throws ArgumentException.</summary>
        public SPList this[string title]
        {
            get
            {
                SPList list = lists.FirstOrDefault(l => string.Equals(l.Title, title, StringComparison.OrdinalIgnoreCase));
                if (list == null)
                    throw new ArgumentException("List '" + title + "' does not exist at site with URL '" + web.Url + "'.");
                return list;
            }
        }

        public SPList this[Guid id]
        {
            get
            {
                SPList list = lists.FirstOrDefault(l => l.ID == id);
                if (list == null)
                    throw new ArgumentException("There is no list with the id " + id + ".");
                return list;
            }
        }

        public Guid Add(string title, string description, SPListTemplate template)
        {
            if (lists.Any(l => string.Equals(l.Title, title, StringComparison.OrdinalIgnoreCase)))
                throw new ArgumentException("A list with the title '" + title + "' already exists.");
            SPList list = new SPList(web, title, description, template);
            lists.Add(list);
            return list.ID;
        }

        public void Delete(Guid id)
        {
            lists.Remove(this[id]);
        }

        public IEnumerator GetEnumerator()
        {
            return lists.ToArray().GetEnumerator();
        }
    }

    public class SPList
    {
        internal SPList(SPWeb web, string title, string description, SPListTemplate template)
        {
            ID = Guid.NewGuid();
            Title = title;
            Description = description;
            BaseTemplate = template.Type;
            ContentTypes = new SPContentTypeCollection(this);
            foreach (string id in template.ContentTypeIds.Concat(new[] { "0x0120" }))
                ContentTypes.Add(web.ContentTypes[new SPContentTypeId(id)]);
            RootFolder = new SPFolder(web, template.Type == SPListTemplateType.DocumentLibrary ? title : "Lists/" + title, true);
            Views = new SPViewCollection();
            // Only one view is made whatever the template, whereas SharePoint's list templates
            // bring their own sets of views.
            Views.Add(new SPView(this, template.Type == SPListTemplateType.DocumentLibrary ? "All Documents" : "All Items"));
            WorkflowAssociations = new SPWorkflowAssociationCollection();
        }

        public Guid ID { get; private set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public SPListTemplateType BaseTemplate { get; private set; }
        public bool EnableAttachments { get; set; }
        public bool EnableVersioning { get; set; }
        public int MajorVersionLimit { get; set; }
        public bool EnableMinorVersions { get; set; }
        public int MajorWithMinorVersionsLimit { get; set; }
        public bool EnableFolderCreation { get; set; }
        public bool ContentTypesEnabled { get; set; }
        public bool IrmEnabled { get; set; }
        public bool IrmReject { get; set; }
        public bool IrmExpire { get; set; }
        public SPContentTypeCollection ContentTypes { get; private set; }
        public SPFolder RootFolder { get; private set; }
        public SPViewCollection Views { get; private set; }
        public SPView DefaultView { get { return Views.First; } }
        public SPWorkflowAssociationCollection WorkflowAssociations { get; private set; }

        public SPWorkflowAssociation AddWorkflowAssociation(SPWorkflowAssociation workflowAssociation)
        {
            WorkflowAssociations.Items.Add(workflowAssociation);
            return workflowAssociation;
        }

        public void RemoveWorkflowAssociation(SPWorkflowAssociation workflowAssociation)
        {
            WorkflowAssociations.Items.Remove(workflowAssociation);
        }

        /// <summary>
        /// Does nothing, because list changes hold in memory at once; SharePoint saves list
        /// settings only on Update.
        /// </summary>
        public void Update()
        {
        }
    }

    public class SPViewCollection
    {
        private readonly List<SPView> views = new List<SPView>();

        internal SPView First { get { return views[0]; } }

        /// <summary>A missing view throws ArgumentException.</summary>
        public SPView this[string title]
        {
            get
            {
                SPView view = views.FirstOrDefault(v => v.Title == title);
                if (view == null)
                    throw new ArgumentException("There is no view named '" + title + "'.");
                return view;
            }
        }

        public SPView this[Guid id]
        {
            get
            {
                SPView view = views.FirstOrDefault(v => v.ID == id);
                if (view == null)
                    throw new ArgumentException("There is no view with the id " + id + ".");
                return view;
            }
        }

        internal void Add(SPView view)
        {
            views.Add(view);
        }
    }

    public class SPView
    {
        private string schemaXml;
        private XmlNode node;

        internal SPView(SPList list, string title)
        {
            ID = Guid.NewGuid();
            Title = title;
            ParentList = list;
            // The schema carries no ViewFields, Query or RowLimit elements, which a SharePoint
            // view's schema holds.
            schemaXml = new XElement("View", new XAttribute("Name", ID.ToString("B").ToUpper()), new XAttribute("DisplayName", title),
                new XElement("Toolbar", new XAttribute("Type", "Standard"))).ToString(SaveOptions.DisableFormatting);
        }

        public Guid ID { get; private set; }
        public string Title { get; private set; }
        public SPList ParentList { get; private set; }
        public string SchemaXml { get { return schemaXml; } }

        /// <summary>The schema as a node that may be changed; Update keeps the changes.</summary>
        internal XmlNode Node
        {
            get
            {
                if (node == null)
                {
                    XmlDocument document = new XmlDocument();
                    document.LoadXml(schemaXml);
                    node = document.DocumentElement;
                }
                return node;
            }
        }

        public void Update()
        {
            if (node != null)
                schemaXml = node.OuterXml;
        }
    }

    public struct SPContentTypeId
    {
        public static readonly SPContentTypeId Empty = new SPContentTypeId("0x");

        private readonly string id;

        public SPContentTypeId(string id)
        {
            if (id == null || !Regex.IsMatch(id, "^0x[0-9A-Fa-f]*$"))
                throw new ArgumentException("'" + id + "' is not a content type id.");
            this.id = "0x" + id.Substring(2).ToUpperInvariant();
        }

        /// <summary>True when the id is this one or descends from it.</summary>
        public bool IsParentOf(SPContentTypeId id)
        {
            return id.ToString().StartsWith(ToString(), StringComparison.Ordinal);
        }

        public override string ToString()
        {
            return id ?? "0x";
        }

        public override bool Equals(object obj)
        {
            return obj is SPContentTypeId && ((SPContentTypeId)obj).ToString() == ToString();
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        public static bool operator ==(SPContentTypeId a, SPContentTypeId b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(SPContentTypeId a, SPContentTypeId b)
        {
            return !a.Equals(b);
        }
    }

    public class SPContentType
    {
        internal Microsoft.Office.RecordsManagement.InformationPolicy.Policy Policy;

        internal SPContentType(SPContentTypeId id, string name)
        {
            Id = id;
            Name = name;
        }

        public SPContentTypeId Id { get; private set; }
        public string Name { get; private set; }
    }

    /// <summary>
    /// The content types of a site collection, or of a list: a type added to a list is a copy whose
    /// id descends from the site's type.
    /// </summary>
    public class SPContentTypeCollection : IEnumerable
    {
        private readonly SPList list;
        private readonly List<SPContentType> types = new List<SPContentType>();

        internal SPContentTypeCollection(SPList list)
        {
            this.list = list;
        }

        public int Count { get { return types.Count; } }

        public SPContentType this[int index] { get { return types[index]; } }

        /// <summary>Null when no content type has the id.</summary>
        public SPContentType this[SPContentTypeId id]
        {
            get { return types.FirstOrDefault(t => t.Id == id); }
        }

        public SPContentType Add(SPContentType contentType)
        {
            // No duplicate check is made, so adding the same type twice gives two entries here,
            // whereas SharePoint throws for a duplicate content type.
            if (list != null)
                contentType = new SPContentType(new SPContentTypeId(contentType.Id + "00" + Guid.NewGuid().ToString("N")), contentType.Name);
            types.Add(contentType);
            return contentType;
        }

        public void Delete(SPContentTypeId id)
        {
            types.Remove(this[id]);
        }

        public IEnumerator GetEnumerator()
        {
            return types.ToArray().GetEnumerator();
        }
    }
}
