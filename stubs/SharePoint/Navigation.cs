// Stand-in for SharePoint Server 2010, not SharePoint itself: a web's top navigation and quick
// launch as plain node lists in memory.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Navigation
{
    public class SPNavigation
    {
        public SPNavigation()
        {
            TopNavigationBar = new SPNavigationNodeCollection();
            QuickLaunch = new SPNavigationNodeCollection();
        }

        public SPNavigationNodeCollection TopNavigationBar { get; private set; }
        public SPNavigationNodeCollection QuickLaunch { get; private set; }
    }

    public class SPNavigationNode
    {
        internal SPNavigationNodeCollection Collection;

        public SPNavigationNode(string title, string url, bool isExternal)
        {
            Title = title;
            Url = url;
            IsExternal = isExternal;
            Children = new SPNavigationNodeCollection();
            Properties = new Hashtable();
        }

        public string Title { get; set; }
        public string Url { get; set; }
        public bool IsExternal { get; private set; }
        public SPNavigationNodeCollection Children { get; private set; }
        public Hashtable Properties { get; private set; }

        /// <summary>Removes the node from the collection that holds it.</summary>
        public void Delete()
        {
            if (Collection != null)
                Collection.Delete(this);
        }

        /// <summary>
        /// Changes here are live in memory as soon as they are made, so this stub's Update does
        /// nothing, unlike SharePoint, where a node's Update saves its changed title, URL or
        /// properties.
        /// </summary>
        public void Update()
        {
        }
    }

    /// <summary>Enumerates a copy, so nodes may be deleted while the collection is walked.</summary>
    public class SPNavigationNodeCollection : IEnumerable
    {
        private readonly List<SPNavigationNode> nodes = new List<SPNavigationNode>();

        public int Count { get { return nodes.Count; } }

        public SPNavigationNode this[int index] { get { return nodes[index]; } }

        public SPNavigationNode AddAsLast(SPNavigationNode node)
        {
            node.Collection = this;
            nodes.Add(node);
            return node;
        }

        public void Delete(SPNavigationNode node)
        {
            nodes.Remove(node);
            node.Collection = null;
        }

        public IEnumerator GetEnumerator()
        {
            return nodes.ToArray().GetEnumerator();
        }
    }
}
