/*
 * Builds a list-view web part description from XML attributes by copying each attribute's value
 * onto the string property with the same name, using reflection. Attributes with no matching
 * property are traced and skipped, except FileName, which is skipped without a trace.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace SharePointSiteConfigurator
{
    public class ListViewWebPartItem
    {
        #region TraceLogger
        /// <summary>
        /// Static, so all instances share it; it is assigned only when a property cannot be set.
        /// </summary>
        private static TraceLogger2010 mtr;
        #endregion

        #region Properties
        public string Title { get; set; }
        public string TitleUrl { get; set; }
        public string ListName { get; set; }
        public string ViewName { get; set; }
        public string ZoneID { get; set; }
        public string ZoneIndex { get; set; }
        public string ToolbarType { get; set; }
        public string AllowMinimize { get; set; }
        public string AllowClose { get; set; }
        public string AllowHide { get; set; }
        public string AllowZoneChange { get; set; }
        public string AllowConnect { get; set; }
        public string AllowEdit { get; set; }
        #endregion

        /// <summary>
        /// Constructs the object with the properties an values defined in the IEnumerable<XAttribute>
        /// Example for a Document library: <WebPart Title="Shared Documents library,"" TitleUrl="/SharedDocuments/Forms/AllItems.aspx" ListName="{5E38B20B-52C1-4A42-B2D3-75A7A556249F}" ViewName="{3817FAD3-4DD1-4FB5-A24B-8C82452EB1BD}" ZoneID="BottomRightZone" ZoneIndex="4" ToolbarType="DocLibViewNoScript" AllowMinimize="false" AllowConnect="false" AllowEdit="false" />
        /// </summary>
        public ListViewWebPartItem(IEnumerable<XAttribute> attributes)
        {
            if (attributes == null)
                throw new ArgumentNullException("properties", "Cannot be null");

            foreach (XAttribute attrib in attributes)
            {
                try
                {
                    // GetProperty returns null for an unknown name, so SetValue throws and control
                    // moves to the catch. For example, ZoneIndex="4" sets ZoneIndex to the string
                    // "4", while Foo="x" is only traced.
                    GetType().GetProperty(attrib.Name.ToString()).SetValue(this, attrib.Value, null);
                }
                catch (Exception ex)
                {
                    if (attrib.Name.ToString() != "FileName")
                    {
                    // A new logger replaces the shared one on each failed attribute.
                    mtr = new TraceLogger2010();
                    mtr.TraceVerboseMessage(string.Format("ListViewWebpart unable to set property: {0} with value: {1} Error message: {2}", attrib.Name.ToString(), attrib.Value, ex.ToString()));
                    }
                }
            }
        }
    }
}
