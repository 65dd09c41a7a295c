// Stand-in for SharePoint Server 2010, not SharePoint itself: web parts and the web part manager
// of a page, in memory. The parts themselves are System.Web's.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using System.Xml.Linq;

namespace Microsoft.SharePoint.WebPartPages
{
    /// <summary>
    /// Keeps a page's web parts in a list. The manager stamps each added part with its zone, index
    /// and web, and gives it an ID of g_ plus a GUID when it has none. It finds connection points
    /// by reflection over methods marked with the connection attributes.
    /// </summary>
    public class WebPart : System.Web.UI.WebControls.WebParts.WebPart
    {
        internal SPWeb Web;

        public Guid ConnectionID { get; set; }
        public string Connections { get; set; }
        /// <summary>The zone and the index the manager placed the part at.</summary>
        public string ZoneID { get; internal set; }
        public int PartOrder { get; internal set; }
    }

    public sealed class ListViewWebPart : WebPart
    {
        /// <summary>The list's id, braced.</summary>
        public string ListName { get; set; }
        /// <summary>The view's id, braced; empty for the list's default view.</summary>
        public string ViewGuid { get; set; }

        private SPView View
        {
            get
            {
                SPList list = Web.Lists[new Guid(ListName)];
                return string.IsNullOrEmpty(ViewGuid) ? list.DefaultView : list.Views[new Guid(ViewGuid)];
            }
        }
    }

    public class SPLimitedWebPartCollection : IEnumerable
    {
        private readonly List<WebPart> parts;

        internal SPLimitedWebPartCollection(List<WebPart> parts)
        {
            this.parts = parts;
        }

        /// <summary>The part with the ID, or null.</summary>
        public System.Web.UI.WebControls.WebParts.WebPart this[string id]
        {
            get { return parts.FirstOrDefault(p => p.ID == id); }
        }

        public IEnumerator GetEnumerator()
        {
            return parts.ToArray().GetEnumerator();
        }
    }

    public class SPLimitedWebPartManager
    {
        private readonly List<WebPart> parts = new List<WebPart>();
        private readonly List<object[]> connections = new List<object[]>();

        internal SPLimitedWebPartManager(SPWeb web)
        {
            Web = web;
        }

        /// <summary>The page's web.</summary>
        public SPWeb Web { get; private set; }

        public SPLimitedWebPartCollection WebParts { get { return new SPLimitedWebPartCollection(parts); } }

        public void AddWebPart(System.Web.UI.WebControls.WebParts.WebPart webPart, string zoneId, int zoneIndex)
        {
            WebPart part = (WebPart)webPart;
            part.ZoneID = zoneId;
            part.PartOrder = zoneIndex;
            part.Web = Web;
            if (string.IsNullOrEmpty(part.ID))
                part.ID = "g_" + Guid.NewGuid().ToString().Replace('-', '_');
            parts.Add(part);
        }

        public void DeleteWebPart(System.Web.UI.WebControls.WebParts.WebPart webPart)
        {
            parts.Remove(webPart as WebPart);
        }

        /// <summary>The parts are kept as they are changed, so there is nothing more to save.</summary>
        public void SaveChanges(System.Web.UI.WebControls.WebParts.WebPart webPart)
        {
        }

        /// <summary>Reads web part XML (v2 Title element or v3 Title property) into a part with that title.</summary>
        public System.Web.UI.WebControls.WebParts.WebPart ImportWebPart(XmlReader reader, out string errorMessage)
        {
            // Unlike SharePoint, which builds the part type named in the XML with all its
            // properties, this stub always returns a plain WebPart and always sets errorMessage to
            // null.
            XElement root = XElement.Load(reader);
            XElement title = root.Elements().FirstOrDefault(e => e.Name.LocalName == "Title")
                ?? root.Descendants().FirstOrDefault(e => e.Name.LocalName == "property" && (string)e.Attribute("name") == "Title");
            errorMessage = null;
            return new WebPart { Title = title == null ? "" : title.Value };
        }

        public ProviderConnectionPointCollection GetProviderConnectionPoints(System.Web.UI.WebControls.WebParts.WebPart webPart)
        {
            List<ProviderConnectionPoint> points = new List<ProviderConnectionPoint>();
            foreach (MethodInfo method in webPart.GetType().GetMethods())
                foreach (ConnectionProviderAttribute a in method.GetCustomAttributes(typeof(ConnectionProviderAttribute), true))
                    points.Add(new ProviderConnectionPoint(method, method.ReturnType, webPart.GetType(), a.DisplayName, a.ID, a.AllowsMultipleConnections));
            return new ProviderConnectionPointCollection(points);
        }

        public ConsumerConnectionPointCollection GetConsumerConnectionPoints(System.Web.UI.WebControls.WebParts.WebPart webPart)
        {
            List<ConsumerConnectionPoint> points = new List<ConsumerConnectionPoint>();
            foreach (MethodInfo method in webPart.GetType().GetMethods())
                foreach (ConnectionConsumerAttribute a in method.GetCustomAttributes(typeof(ConnectionConsumerAttribute), true))
                    points.Add(new ConsumerConnectionPoint(method, method.GetParameters()[0].ParameterType, webPart.GetType(), a.DisplayName, a.ID, a.AllowsMultipleConnections));
            return new ConsumerConnectionPointCollection(points);
        }

        public void SPConnectWebParts(System.Web.UI.WebControls.WebParts.WebPart provider, ProviderConnectionPoint providerConnectionPoint,
            System.Web.UI.WebControls.WebParts.WebPart consumer, ConsumerConnectionPoint consumerConnectionPoint)
        {
            connections.Add(new object[] { provider, providerConnectionPoint, consumer, consumerConnectionPoint });
        }
    }
}
