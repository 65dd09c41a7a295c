// Stand-in for SharePoint Server 2010, not SharePoint itself: workflow templates and their
// associations with lists, in memory.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Workflow
{
    public class SPWorkflowTemplate
    {
        internal SPWorkflowTemplate(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public class SPWorkflowTemplateCollection : IEnumerable
    {
        private readonly List<SPWorkflowTemplate> templates;

        internal SPWorkflowTemplateCollection(List<SPWorkflowTemplate> templates)
        {
            this.templates = templates;
        }

        public IEnumerator GetEnumerator()
        {
            return templates.ToArray().GetEnumerator();
        }
    }

    public class SPWorkflowAssociation
    {
        private SPWorkflowAssociation()
        {
        }

        public string Name { get; private set; }

        /// <summary>An association of the template under the name; the stand-in keeps no task or history list.</summary>
        public static SPWorkflowAssociation CreateListAssociation(SPWorkflowTemplate baseTemplate, string name, SPList taskList, SPList historyList)
        {
            return new SPWorkflowAssociation { Name = name };
        }
    }

    /// <summary>Enumerates a copy, so associations may be removed while it is walked.</summary>
    public class SPWorkflowAssociationCollection : IEnumerable
    {
        internal readonly List<SPWorkflowAssociation> Items = new List<SPWorkflowAssociation>();

        public int Count { get { return Items.Count; } }

        public IEnumerator GetEnumerator()
        {
            return Items.ToArray().GetEnumerator();
        }
    }
}
