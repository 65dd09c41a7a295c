using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Workflow;
using System.Collections.ObjectModel;
using System.Xml.Linq;
using System.Linq;
using System.Xml.XPath;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Publishing;
using System.Reflection;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.WebPartPages;
using System.Web.UI.WebControls.WebParts;
using System.Globalization;
using System.Web;
using SharePointSiteConfigurator.Extensions;
using Microsoft.SharePoint.Utilities;
using Microsoft.Office.RecordsManagement.InformationPolicy;
using System.Diagnostics;

namespace SharePointSiteConfigurator
{
    /// <summary>
    /// Groups every configuration step as a public static method that takes the target SPWeb or
    /// SPSite plus the XElement describing the step, with a few private and protected static
    /// helpers serving them. The class keeps no instance state, and its only field is the logger
    /// below, so calls affect each other only through the SharePoint objects they change.
    /// </summary>
    public class SharePointUtilities
    {
        /// <summary>
        /// One logger instance shared by all methods. TraceVerboseMessage marks where each step
        /// starts and what it is about to change, and TraceError records the exception a step
        /// caught. Because the methods swallow their failures, the trace is most often the only
        /// place where those failures become visible.
        /// </summary>
        private static TraceLogger2010 mtr = new TraceLogger2010();

        /// <summary>
        /// Writes one SPWeb property chosen at run time. The Name attribute is looked up as a
        /// public property of SPWeb by reflection, the Value text is converted to that property's
        /// type, and the web is saved. A Name that matches no property makes GetProperty return
        /// null, and the null dereference that follows is logged; so are a missing Value attribute
        /// and text that does not parse. Nothing is returned, so callers learn of a failure only
        /// from the trace.
        /// </summary>
        public static void SetWebProperty(SPWeb web, XElement item)
        {
            mtr.TraceVerboseMessage("Starting SetWebProperties()");

            try
            {
                // Without a Name attribute, the method only writes its start and end traces;
                // nothing is set and Update is not called.
                if (item.Attribute("Name") != null)
                {
                    mtr.TraceVerboseMessage("Setting webproperty: " + item.Attribute("Name"));

                    string name = item.Attribute("Name").Value;
                    // Value is read before the property lookup, so an element with a Name but no
                    // Value fails here even when the Name would be valid.
                    string value = item.Attribute("Value").Value;
                    // The Name must be a public SPWeb property whose type is string, bool, Int16
                    // or Int32. Any other type throws, and the error is logged.
                    PropertyInfo prop = typeof(SPWeb).GetProperty(name);
                    // The switch keys on the property type's full name. For example, Name 'Title'
                    // resolves to a System.String property and the raw text is assigned unchanged.
                    // A Boolean property goes through Boolean.Parse, which accepts 'true' or
                    // 'false' in any case, with surrounding whitespace.
                    string type = prop.PropertyType.ToString();

                    switch (type)
                    {
                        case "System.String":
                            prop.SetValue(web, value, null);
                            break;
                        case "System.Boolean":
                            prop.SetValue(web, Boolean.Parse(value), null);
                            break;
                        case "System.Int16":
                            // Int16.Parse and Int32.Parse use the current culture and throw
                            // OverflowException outside their ranges. For example, '40000' for an
                            // Int16 property throws, and the exception lands in the catch below.
                            prop.SetValue(web, Int16.Parse(value), null);
                            break;
                        case "System.Int32":
                            prop.SetValue(web, Int32.Parse(value), null);
                            break;
                        // Any other property type, such as an enum or a Guid, reaches this throw,
                        // so nothing is assigned and the web is not updated.
                        default:
                            throw new InvalidCastException();
                    }

                    // Update is reached only after an assignment succeeded, so one element saves
                    // exactly one property.
                    web.Update();
                }
            }
            catch (Exception e)
            {
                mtr.TraceError("Could not set a web property.", e);
            }
            mtr.TraceVerboseMessage("Completed SetWebProperties()");
        }

        /// <summary>
        /// Applies a single regional setting to web.RegionalSettings, chosen by the element's Name
        /// attribute, with the Value text converted to the numeric or boolean type that setting
        /// takes. A null web throws ArgumentNullException to the caller before any work, and a null
        /// item returns false at once without touching the web. Each call sets one value, so a
        /// configuration that changes several settings passes one element per setting.
        /// </summary>
        public static bool SetRegionalSetting(SPWeb web, XElement item)
        {
            bool ok = false;

            mtr.TraceVerboseMessage("Starting SetRegionalSettings()");

            if (web == null) { throw new System.ArgumentNullException("web", "Cannot be null"); }
            if (item == null) { return ok; }

            try
            {
                // Names are matched exactly, including case, so 'localeid' falls to the default
                // branch and changes nothing. A missing Name attribute throws
                // NullReferenceException here, which is caught and logged.
                switch (item.Attribute("Name").Value)
                {
                    case "LocaleId":
                        mtr.TraceVerboseMessage("Setting LocaleId...");
                        // Every value must parse into the target numeric type, or the conversion
                        // throws and the error is logged. For example, a TimeZoneId above 65535
                        // overflows UInt16.
                        web.RegionalSettings.LocaleId = Convert.ToUInt32(item.Attribute("Value").Value);
                        break;
                    case "TimeZoneId":
                        mtr.TraceVerboseMessage("Setting TimeZoneId...");
                        // Convert.ToUInt16 parses the text with the current culture: '13' stores
                        // 13, while a negative number or a non-numeric value throws and leaves the
                        // time zone as it was.
                        web.RegionalSettings.TimeZone.ID = Convert.ToUInt16(item.Attribute("Value").Value);
                        break;
                    case "CalendarType":
                        mtr.TraceVerboseMessage("Setting CalendarType...");
                        web.RegionalSettings.CalendarType = Convert.ToInt16(item.Attribute("Value").Value);
                        break;
                    case "ShowWeeks":
                        mtr.TraceVerboseMessage("Setting ShowWeeks...");
                        // Convert.ToBoolean on a string accepts only 'True' or 'False', ignoring
                        // case and surrounding whitespace. '1' or 'yes' throws FormatException,
                        // which is logged.
                        web.RegionalSettings.ShowWeeks = Convert.ToBoolean(item.Attribute("Value").Value);
                        break;
                    case "Time24":
                        mtr.TraceVerboseMessage("Setting Time24...");
                        web.RegionalSettings.Time24 = Convert.ToBoolean(item.Attribute("Value").Value);
                        break;
                    case "Collation":
                        mtr.TraceVerboseMessage("Setting Collation...");
                        web.RegionalSettings.Collation = Convert.ToInt16(item.Attribute("Value").Value);
                        break;
                    case "FirstDayOfWeek":
                        mtr.TraceVerboseMessage("Setting FirstDayOfWeek...");
                        // FirstDayOfWeek, like LocaleId, is converted to an unsigned 32-bit value,
                        // so a negative number throws OverflowException instead of wrapping
                        // around.
                        web.RegionalSettings.FirstDayOfWeek = Convert.ToUInt32(item.Attribute("Value").Value);
                        break;
                    case "FirstWeekOfYear":
                        mtr.TraceVerboseMessage("Setting FirstWeekOfYear...");
                        web.RegionalSettings.FirstWeekOfYear = Convert.ToInt16(item.Attribute("Value").Value);
                        break;
                    case "WorkDays":
                        mtr.TraceVerboseMessage("Setting WorkDays...");
                        // WorkDays and the other Int16 settings must be decimal text between
                        // -32768 and 32767; anything outside that range throws and is logged.
                        web.RegionalSettings.WorkDays = Convert.ToInt16(item.Attribute("Value").Value);
                        break;
                    case "WorkDayStartHour":
                        mtr.TraceVerboseMessage("Setting WorkDayStartHour...");
                        // Start and end hours come from separate elements, so changing both takes
                        // two calls, and each call also updates the web.
                        web.RegionalSettings.WorkDayStartHour = Convert.ToInt16(item.Attribute("Value").Value);
                        break;
                    case "WorkDayEndHour":
                        mtr.TraceVerboseMessage("Setting WorkDayEndHour...");
                        web.RegionalSettings.WorkDayEndHour = Convert.ToInt16(item.Attribute("Value").Value);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                mtr.TraceError("Unable to set regional settings", e);
            }
            finally
            {
                // The web is updated even after a failure, so any settings applied before the
                // exception are still saved. The method always returns false.
                web.Update();
            }

            return ok;
        }
        /// <summary>
        /// Sets whether the web inherits its permissions from its parent, according to the Value
        /// attribute. BreakCopy and BreakNoCopy give the web its own permissions, and Inherit
        /// restores inheritance. A null web throws to the caller and a null item returns false. The
        /// method returns true when a recognised value was handled, even if nothing had to change.
        /// It returns false for a missing Value attribute, an unrecognised value or a failed call.
        /// </summary>
        public static bool SetRoleInheritance(SPWeb web, XElement item)
        {
            bool ok = false;
            mtr.TraceVerboseMessage("Starting SetRoleInheritance()");

            if (web == null) { throw new System.ArgumentNullException("web", "Cannot be null"); }
            if (item == null) { return ok; }

            try
            {
                if (item != null)
                {
                    if (item.Attribute("Value") != null)
                    {

                        string role = item.Attribute("Value").Value.ToLower();

                        switch (role)
                        {
                            case "breakcopy":
                                // Each branch acts only when the web is not already in the
                                // requested state, so running the same configuration again is
                                // harmless and still reports success.
                                if (!web.HasUniqueRoleAssignments)
                                {
                                    mtr.TraceVerboseMessage("Breaking inheritance, copying role assignments"); 
                                    // Passing true copies the parent's role assignments onto the
                                    // web, so everyone who had access keeps it after the break.
                                    web.BreakRoleInheritance(true);
                                }
                                ok = true;
                                break;
                            case "breaknocopy":
                                if (!web.HasUniqueRoleAssignments)
                                {
                                    mtr.TraceVerboseMessage("Breaking inheritance, NOT copying role assignments"); 
                                    // Passing false breaks inheritance without copying the
                                    // parent's role assignments onto the web.
                                    web.BreakRoleInheritance(false);
                                }
                                ok = true;
                                break;
                            case "inherit":
                                if (web.HasUniqueRoleAssignments)
                                {
                                    mtr.TraceVerboseMessage("Resetting role inheritance"); 
                                    // ResetRoleInheritance drops the web's own role assignments
                                    // and makes it inherit them from its parent again.
                                    web.ResetRoleInheritance();
                                }
                                ok = true;
                                break;
                            default:
                                // The value is matched case-insensitively. The exception is caught
                                // below, and the method returns false.
                                throw new ArgumentException("Invalid role inheritance property: " + role + " Valid values: BreakCopy, BreakNoCopy, Inherit");
                        }
                    }
                }
            }
            catch (Exception e) { mtr.TraceError("Unable to set role inheritance", e); }
            return ok;
        }

        /// <summary>
        /// Appends one link, built from the Title, Link and IsExternal attributes, to the end of
        /// the web's top navigation bar and saves the web. A null web throws to the caller and a
        /// null item returns false. The method returns true once the update has succeeded. Nothing
        /// checks for an existing node, so running the same element twice adds two identical links.
        /// </summary>
        public static bool AddTopNavigationLink(SPWeb web, XElement item)
        {
            bool ok = false;

            if (web == null) { throw new System.ArgumentNullException("web", "Cannot be null"); }
            if (item == null) { return ok; }

            try
            {
                mtr.TraceVerboseMessage("Starting AddTopNavigationLinks()");
                mtr.TraceVerboseMessage("Adding topnavigationbaritem with title = '" + item.Attribute("Title").Value + "'");
                // All three attributes are required. A missing one throws NullReferenceException,
                // and an IsExternal other than 'true' or 'false' throws from Boolean.Parse. Either
                // way, no node is added and the method returns false.
                SPNavigationNode topNavHeading = new SPNavigationNode(item.Attribute("Title").Value, item.Attribute("Link").Value, Boolean.Parse(item.Attribute("IsExternal").Value));
                // AddAsLast puts the node after every existing node, so the order of the
                // configuration elements becomes the order on the bar.
                web.Navigation.TopNavigationBar.AddAsLast(topNavHeading);
                web.Update();
                ok = true;
            }
            catch (Exception e) { mtr.TraceError("Unable to add top navigation links", e); }
            return ok;
        }

        /// <summary>
        /// Removes every node from the web's top navigation bar and saves the web, returning true
        /// when all deletions and the update succeeded. A null web throws to the caller. An empty
        /// bar skips the loop and still returns true.
        /// </summary>
        public static bool DeleteTopNavigationLinks(SPWeb web)
        {
            bool ok = false;

            if (web == null) { throw new System.ArgumentNullException("web", "Cannot be null"); }

            try
            {
                mtr.TraceVerboseMessage("Starting DeleteTopNavigationLinks()");
                SPNavigationNodeCollection topnNodes = web.Navigation.TopNavigationBar;
                // Nodes are deleted from the last index down, so the indexes of the nodes still to
                // be deleted do not shift.
                for (int i = topnNodes.Count - 1; i >= 0; i--)
                {
                    mtr.TraceVerboseMessage("Deleting topNavigationBar item = '" + i + "'");
                    topnNodes[i].Delete();
                }
                // The web is saved once, after the whole bar has been cleared. A failed delete
                // skips this update, and the method returns false.
                web.Update();
                ok = true;
            }
            catch (Exception e) { mtr.TraceError("Unable to delete top navigation links", e); }
            return ok;
        }

        /// <summary>
        /// Removes each top navigation node whose Url equals the item's Link attribute, then saves
        /// the web. A null web or item, or a missing Link attribute, throws inside the try, so it
        /// is logged and the method returns false. When no node matches, the web is still updated
        /// and true is returned.
        /// </summary>
        public static bool DeleteExplicitTopNavigationLinks(SPWeb web, XElement item)
        {
            bool ok = false;
            try
            {
                mtr.TraceVerboseMessage("Starting DeleteExplicitTopNavigationLinks()");
                SPNavigationNodeCollection topnNodes = web.Navigation.TopNavigationBar;
                // The URL is compared exactly and case-sensitively, and every matching node is
                // removed.
                for (int i = topnNodes.Count - 1; i >= 0; i--)
                {
                    // Url is the address the node stores, so the configured Link must be written
                    // in the same form, relative or absolute, to match.
                    if (topnNodes[i].Url.Equals(item.Attribute("Link").Value))
                    {
                        mtr.TraceVerboseMessage("Deleting topnavigation heading with name: " + item.Attribute("Link").Value);
                        topnNodes[i].Delete();
                    }
                }
                web.Update();
                ok = true;
            }
            catch (Exception e) { mtr.TraceError("Unable to explicit delete top navigation links", e); }
            return ok;
        }

        /// <summary>
        /// Appends a top-level quick launch heading built from Title, Link and IsExternal and saves
        /// the web, returning true on success. The QuickLaunch collection is read before the try,
        /// so a null web throws NullReferenceException to the caller instead of being logged.
        /// </summary>
        public static bool AddQuickLaunchHeading(SPWeb web, XElement item)
        {
            bool ok = false;

            SPNavigationNodeCollection qNodes = web.Navigation.QuickLaunch;
            mtr.TraceVerboseMessage("Starting AddQuickLaunchHeadings()");

            try
            {
                mtr.TraceVerboseMessage("Adding quick launch heading. Title: " + item.Attribute("Title").Value + " Link: " + item.Attribute("Link").Value);
                SPNavigationNode quickLaunchNode = new SPNavigationNode(item.Attribute("Title").Value, item.Attribute("Link").Value, Boolean.Parse(item.Attribute("IsExternal").Value));
                // Headings are added after every existing top-level node. AddQuickLaunchLink later
                // finds a heading by this same Title.
                qNodes.AddAsLast(quickLaunchNode);
                web.Update();
                ok = true;
            }
            catch (Exception e) { mtr.TraceError("Unable to add quick launch heading", e); }
            return ok;
        }

        /// <summary>
        /// Deletes quick launch headings by title, not by index, and then saves the web. It returns
        /// nothing, so a failure, such as a missing Title attribute, is visible only in the trace.
        /// </summary>
        public static void DeleteQuickLaunchHeading(SPWeb web, XElement item)
        {
            mtr.TraceVerboseMessage("Starting DeleteQuickLaunchHeadings()");
            try
            {
                bool searching = true;
                while (searching)
                {
                    // Looks the heading up again after each delete, so every top-level heading
                    // with this exact title is removed until none is left.
                    SPNavigationNode node = GetNodeByTitle(web.Navigation.QuickLaunch, item.Attribute("Title").Value);
                    // GetNodeByTitle returns null once no heading with the title remains, which
                    // ends the loop. With three headings of the same title, the lookup runs four
                    // times: three deletes, then the null that stops it.
                    if (node == null)
                    {
                        searching = false;
                    }
                    else
                    {
                        mtr.TraceVerboseMessage("Deleting " + node.Title);
                        web.Navigation.QuickLaunch.Delete(node);
                    }
                }
                // The web is saved once, after the loop. An exception inside the loop skips this
                // update.
                web.Update();
            }
            catch (Exception e)
            {
                mtr.TraceError("Delete quick launch headings failed", e);
            }
        }

        /// <summary>
        /// Adds a link under an existing quick launch heading named by the Heading attribute, built
        /// from the Title, Link and IsExternal attributes. The link is added through the heading's
        /// Children collection, and the method makes no web.Update call of its own. It returns
        /// nothing, so callers see a missing heading or attribute only in the trace.
        /// </summary>
        public static void AddQuickLaunchLink(SPWeb web, XElement item)
        {
            try
            {
                // The node is built before the heading is looked up, so a missing or malformed
                // IsExternal fails first and the heading search never runs.
                SPNavigationNode quickLaunchNode = new SPNavigationNode(item.Attribute("Title").Value, item.Attribute("Link").Value, Boolean.Parse(item.Attribute("IsExternal").Value));
                SPNavigationNode parentNode = GetNodeByTitle(web.Navigation.QuickLaunch, item.Attribute("Heading").Value);
                // The link is added under the first top-level quick launch heading whose title
                // matches exactly. If no heading matches, the resulting null reference is caught
                // and logged.
                parentNode.Children.AddAsLast(quickLaunchNode);
            }
            catch (Exception e)
            {
                mtr.TraceError("Unable to add quick launch links", e);
            }
        }

        /// <summary>
        /// Clears the child links under every top-level quick launch node, returning true when no
        /// exception occurred. A null web throws to the caller. No web.Update follows the deletes
        /// here. A failure partway through leaves the links that had not yet been reached.
        /// </summary>
        public static bool DeleteQuickLaunchLinks(SPWeb web)
        {
            mtr.TraceVerboseMessage("Starting DeleteQuickLaunchLinks()");

            bool ok = false;

            if (web == null) { throw new System.ArgumentNullException("web", "Cannot be null"); }

            try
            {
                foreach (SPNavigationNode node in web.Navigation.QuickLaunch)
                {
                    // Only child links are removed; the top-level headings stay.
                    for (int i = node.Children.Count - 1; i >= 0; i--)
                    {
                        // Each heading's children are walked from the last index down, so deleting
                        // one does not shift the indexes still to be visited.
                        mtr.TraceVerboseMessage("Deleting quick launch node " + node.Children[i].Title);
                        node.Children[i].Delete();
                    }
                }
                ok = true;
            }
            catch (Exception e) { mtr.TraceError("Unable to delete quick launch links", e); }
            return ok;
        }

        /// <summary>
        /// Imports a web part from XML text held inside the element and adds it to a zone of a page
        /// in this web. Before the import, values in that XML can be replaced from a
        /// WebPartOverride in overrideSection that carries the same identifier. The page comes from
        /// FileName, falling back to the web's welcome page, and the WebPartZoneID and WebPartOrder
        /// attributes place the part. Every failure is logged and swallowed; nothing is returned.
        /// </summary>
        public static void AddWebPart(SPWeb web, XElement item, XElement overrideSection)
        {
            mtr.TraceVerboseMessage("Starting AddWebPart()");
            try
            {
                // An absent FileName leaves the name empty, and the existence check below then
                // decides whether the welcome page is used instead.
                string fileName = string.Empty;
                if (item.Attribute("FileName") != null)
                {
                    fileName = item.Attribute("FileName").Value;
                }
                // When the given file does not exist, the web's welcome page is used instead. If
                // that does not exist either, this is only logged, and the import below then fails
                // and is caught.
                if (!web.GetFile(fileName).Exists)
                {
                    fileName = web.RootFolder.WelcomePage;
                    if (!web.GetFile(fileName).Exists) 
                    {
                        mtr.TraceVerboseMessage(string.Format("Unable to AddWebPart(). There is no file present or provided to add the webparts to.", fileName));
                    }
                }
                // WebPartOrder is parsed before any XML work, so a missing or non-numeric order
                // ends the step before any override or import happens.
                int webPartOrder = Convert.ToInt32(item.Attribute("WebPartOrder").Value);
                // XElement.Value concatenates all text inside the element. The web part XML must
                // therefore be stored as text, such as a CDATA section or escaped markup. Child
                // elements would lose their tags here.
                string webpartContent = item.Value;

                // Overrides are considered only when both attributes are present and
                // AllowConfigOverride parses as true. A value that is not 'true' or 'false' throws
                // to the outer catch, and nothing is added.
                if (item.Attribute("AllowConfigOverride") != null && item.Attribute("AllowConfigOverrideIdentifier") != null)
                {
                    if (Boolean.Parse(item.Attribute("AllowConfigOverride").Value))
                    {
                        try
                        {
                            // Identifiers are compared case-insensitively. Each child of a
                            // matching WebPartOverride replaces the text of the top-level web part
                            // XML node with the same name, also compared case-insensitively, using
                            // its Value attribute.
                            var newxmlnodes = overrideSection.Elements("WebPartOverride").Where(s => s.Attribute("AllowConfigOverrideIdentifier").Value.ToLower() == item.Attribute("AllowConfigOverrideIdentifier").Value.ToLower());

                            XmlDocument newxml = new XmlDocument();
                            // With no XmlResolver, loading does not fetch external DTDs or
                            // entities referenced by the web part XML.
                            newxml.XmlResolver = null;
                            newxml.LoadXml(webpartContent);

                            // Elements() flattens the children of every matching WebPartOverride
                            // in document order. If two overrides match and both set the same
                            // node, the later one's value is what remains.
                            foreach (var webpartItem in newxmlnodes.Elements())
                            {
                                try
                                {
                                    // Override children without a Value attribute are skipped.
                                    if (webpartItem.Attribute("Value") != null)
                                    {
                                        // Only direct children of the root element are compared,
                                        // so a property nested deeper in the web part XML cannot
                                        // be overridden this way.
                                        XmlNodeList xmlnodes = newxml.DocumentElement.ChildNodes;

                                        foreach (XmlNode node in xmlnodes)
                                        {
                                            try
                                            {
                                                // XName.ToString puts a namespace in braces before
                                                // the local name, so an override child in a
                                                // namespace never matches. An un-namespaced child
                                                // named Title with Value News sets the text of a
                                                // root-level node named Title or title to News.
                                                if (node.Name.ToLower().Equals(webpartItem.Name.ToString().ToLower()))
                                                    node.InnerText = webpartItem.Attribute("Value").Value;
                                            }
                                            catch (Exception e)
                                            {
                                                mtr.TraceError("Error reading or setting node value from web.config", e);
                                            }
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    mtr.TraceError("Error reading or setting override value from web.config", e);
                                }
                            }
                            StringWriter sw = new StringWriter();
                            XmlTextWriter xw = new XmlTextWriter(sw);
                            newxml.WriteTo(xw);
                            // Only here does the patched text replace webpartContent. If anything
                            // in this block throws before this line, the original XML is imported
                            // unchanged.
                            webpartContent = sw.ToString();
                        }
                        catch (Exception e)
                        {
                            mtr.TraceError("Could not find override key in web.config", e);
                        }
                    }
                }

                // Newlines are removed, and whitespace-only nodes are ignored by the reader,
                // before the import.
                webpartContent = webpartContent.Replace("\n", "");
                XmlTextReader reader = new XmlTextReader(new StringReader(webpartContent));
                reader.WhitespaceHandling = WhitespaceHandling.None;
                reader.XmlResolver = null;

                // This is the file chosen above, which may already be the welcome page fallback.
                string webpartPageName = fileName;

                // Get Web Part Manager for web part to import
                SPFile webpartPage = web.GetFile(webpartPageName);
                // The Shared scope edits the version of the page every user sees, not a personal
                // view.
                SPLimitedWebPartManager webPartManager = webpartPage.GetLimitedWebPartManager(PersonalizationScope.Shared);

                // Import web part
                System.Web.UI.WebControls.WebParts.WebPart webPart = webPartManager.ImportWebPart(reader, out webpartContent);

                // ImportWebPart writes its error message into webpartContent through the out
                // parameter, replacing the XML text, which is not read again after this point.
                mtr.TraceVerboseMessage(string.Format("Adding webpart {0} to file {1}", webPart.Title, webpartPageName));
                // The part goes into the zone named by WebPartZoneID, at position WebPartOrder. A
                // missing WebPartZoneID attribute throws here, after the import, and nothing is
                // added.
                webPartManager.AddWebPart(webPart, item.Attribute("WebPartZoneID").Value, webPartOrder);
                // The limited web part manager holds its own SPWeb, which is disposed here after
                // the part is added.
                webPartManager.Web.Dispose();
            }
            catch (Exception e)
            {
                mtr.TraceError("Unable to add web parts", e);
            }
        }

        /// <summary>
        /// Removes every web part in the shared scope of the named page and then saves the web. A
        /// null web throws to the caller, while a null fileName returns without doing anything.
        /// Other failures, such as a page that does not exist, are logged and swallowed.
        /// </summary>
        public static void DeleteWebParts(SPWeb web, string fileName)
        {
            mtr.TraceVerboseMessage("Starting DeleteWebParts()");

            if (web == null) { throw new System.ArgumentNullException("web", "Cannot be null"); }
            if (fileName == null) { return; }
            
            try
            {
                SPFile f = web.GetFile(fileName);
                SPLimitedWebPartManager webPartManager = f.GetLimitedWebPartManager(PersonalizationScope.Shared);
                List<System.Web.UI.WebControls.WebParts.WebPart> wps = new List<System.Web.UI.WebControls.WebParts.WebPart>();
                System.Web.UI.WebControls.WebParts.WebPart wp;

                // The parts are copied to a separate list first, so that deleting them does not
                // change the collection while it is being enumerated.
                foreach (object o in webPartManager.WebParts)
                {
                    // The cast assumes each entry is an ASP.NET WebPart. Any other object throws
                    // InvalidCastException into the catch before deletion starts, so every part
                    // stays on the page.
                    wp = (System.Web.UI.WebControls.WebParts.WebPart)o;
                    wps.Add(wp);
                }

                foreach (System.Web.UI.WebControls.WebParts.WebPart v in wps)
                {
                    webPartManager.DeleteWebPart(v);
                }

                web.Update();
                webPartManager.Web.Dispose();
            }
            catch (Exception e)
            {
                mtr.TraceError("Unable to delete web parts", e);
            }
        }

        /// <summary>
        /// Adds a list view web part described by the element's attributes to a page, then
        /// optionally changes its toolbar. The attributes are wrapped in a ListViewWebPartItem,
        /// whose values arrive here as strings. The Allow flags are parsed with Boolean.Parse and
        /// the zone index later with Int32.Parse. A null web throws and a null item returns.
        /// Binding to the list and placement on the page happen in the private overload below.
        /// </summary>
        public static void AddListViewWebPart(SPWeb web, XElement item)
        {
            mtr.TraceVerboseMessage("Starting AddListViewWebParts()");

            if (web == null) { throw new System.ArgumentNullException("web", "Cannot be null"); }
            if (item == null) { return; }

            // The item is built outside the try, so any exception from its constructor reaches the
            // caller instead of the log.
            ListViewWebPartItem webpartItem = new ListViewWebPartItem(item.Attributes());
            string fileName = string.Empty;
            //Default webpart page if none is specified: RootFolder.WelcomePage = default.aspx
            if (item.Attribute("FileName") != null)
            {
                if (web.GetFile(item.Attribute("FileName").Value).Exists)
                {
                    fileName = item.Attribute("FileName").Value;
                }
            }
            else if (web.GetFile(web.RootFolder.WelcomePage).Exists)
            {
                fileName = web.RootFolder.WelcomePage;
            }
            else
            {
                mtr.TraceVerboseMessage(string.Format("Unable to AddListViewWebParts(). There is no file present or provided to add the webparts to.", fileName));
                return;
            }

            try
            {
                mtr.TraceVerboseMessage(string.Format("Setting up ListViewWebPart : '{0}'", webpartItem.Title));
                ListViewWebPart listViewWebPart = new ListViewWebPart();
                listViewWebPart.Title = webpartItem.Title;

                // TitleUrl is set only when it has a value, so an empty attribute leaves the
                // part's default title link.
                if (!String.IsNullOrEmpty(webpartItem.TitleUrl)) listViewWebPart.TitleUrl = webpartItem.TitleUrl;

                // Each Allow flag must be 'true' or 'false' in any case. Anything else throws from
                // Boolean.Parse and is logged, and the part is never added.
                listViewWebPart.AllowMinimize = Boolean.Parse(webpartItem.AllowMinimize);
                listViewWebPart.AllowClose = Boolean.Parse(webpartItem.AllowClose);
                listViewWebPart.AllowHide = Boolean.Parse(webpartItem.AllowHide);
                listViewWebPart.AllowZoneChange = Boolean.Parse(webpartItem.AllowZoneChange);
                listViewWebPart.AllowConnect = Boolean.Parse(webpartItem.AllowConnect);
                listViewWebPart.AllowEdit = Boolean.Parse(webpartItem.AllowEdit);

                string listName = webpartItem.ListName;
                string viewName = webpartItem.ViewName;
                string zoneID = webpartItem.ZoneID;
                string zoneIndex = webpartItem.ZoneIndex;

                mtr.TraceVerboseMessage(string.Format("Calling AddListViewWebPart with : '{0}'", webpartItem.Title));
                // The overload logs its own failures inside its try, so the toolbar step below
                // still runs when adding the part failed there.
                AddListViewWebPart(web, fileName, listViewWebPart, listName, viewName, zoneID, zoneIndex);

                /*Enable or disable toolbar*/
                if (webpartItem.ToolbarType == "NoToolbar")
                {
                    // 'NoToolbar' maps to the None toolbar and 'Summary Toolbar' to the FreeForm
                    // one. Any other ToolbarType, including none at all, leaves the view's toolbar
                    // untouched.
                    DisableToolbar(listViewWebPart, "None");
                }
                else if (webpartItem.ToolbarType == "Summary Toolbar")
                {
                    DisableToolbar(listViewWebPart, "FreeForm");
                }
            }
            catch (Exception e) { mtr.TraceError("Unable to AddListViewWebParts()", e); }
        }

        /// <summary>
        /// Binds a configured list view web part to a list and an optional view, then adds it to
        /// the page's shared scope at the given zone and index. Every argument is checked for null
        /// first, and those checks throw to the caller. Errors in the lookups and the add are
        /// logged instead.
        /// </summary>
        private static void AddListViewWebPart(SPWeb web, string fileName, ListViewWebPart webPart, string listName, string viewName, string zoneID, string zoneIndex)
        {
            mtr.TraceVerboseMessage(string.Format("Starting AddListViewWebPart() with parameters - fileName:{0}, listName:{1}, viewName:{2}.", fileName, listName, viewName));

            if (web == null) { throw new System.ArgumentNullException("web", "Cannot be null"); }
            if (fileName == null) { throw new System.ArgumentNullException("webpart", "Cannot be null or no default root page found"); }
            if (webPart == null) { throw new System.ArgumentNullException("webpart", "Cannot be null"); }
            if (listName == null) { throw new System.ArgumentNullException("listname", "Cannot be null"); }
            if (viewName == null) { throw new System.ArgumentNullException("viewname", "Cannot be null"); }
            if (zoneID == null) { throw new System.ArgumentNullException("zoneid", "Cannot be null"); }
            if (zoneIndex == null) { throw new System.ArgumentNullException("zoneindex", "Cannot be null"); }

            try
            {
                // Indexing web.Lists with a string looks the list up by its title, so listName is
                // the display title. An unknown title throws and is logged below.
                SPList list = web.Lists[listName];
                // List view web parts reference their list and view by braced, uppercase Guid
                // strings.
                webPart.ListName = list.ID.ToString("B").ToUpper();
                // An empty view name leaves the part on the list's default view.
                if (!string.IsNullOrEmpty(viewName)) webPart.ViewGuid = list.Views[viewName].ID.ToString("B").ToUpper();
                
                mtr.TraceVerboseMessage(string.Format("Getting the webpartmanager and adding webpart : '{0}'", webPart.Title));
                SPFile webpage = web.GetFile(fileName);
                SPLimitedWebPartManager webPartManager = webpage.GetLimitedWebPartManager(PersonalizationScope.Shared);
                // zoneIndex arrives as text and is parsed here; a non-numeric value throws before
                // the part is added.
                webPartManager.AddWebPart(webPart, zoneID, Int32.Parse(zoneIndex));
                //SaveChanges didn't work. We need to close the webpartmanager = SPWeb
                webPartManager.Web.Dispose();

            }
            catch (Exception e) { mtr.TraceError(string.Format("Unable to add web part {0}", webPart.Title), e); }
        }

        /// <summary>
        /// Connects two web parts on a page, found by the fixed titles 'Documents 1' and 'Documents
        /// 2', through the connection points with the ids ListViewRowProvider_WPQ_ and
        /// ListViewFilterConsumer_WPQ_. A null web throws to the caller and a null fileName returns
        /// quietly. Any failure, such as a missing part or connection point, is logged, and no
        /// connection is made.
        /// </summary>
        public static void AddWebPartConnectionsV3(SPWeb web, string fileName)
        {
            if (web == null) { throw new System.ArgumentNullException("web", "Cannot be null"); }
            if (fileName == null) { return; }

            try
            {
                SPLimitedWebPartManager manager = web.GetLimitedWebPartManager(fileName, PersonalizationScope.Shared);
                System.Web.UI.WebControls.WebParts.WebPart fileProvWebPart = manager.WebParts["Documents 1"];
                System.Web.UI.WebControls.WebParts.WebPart listViewConsumerWebPart = manager.WebParts["Documents 2"];

                // find the web parts by display title.
                foreach (System.Web.UI.WebControls.WebParts.WebPart wp in manager.WebParts)
                {
                    // Matching on display titles overrides the lookups above when a part with that
                    // exact title exists.
                    if (wp.Title == "Documents 1")
                        fileProvWebPart = wp;
                    else if (wp.Title == "Documents 2")
                        listViewConsumerWebPart = wp;
                }

                // get a collection of dynamic connection (meta data) between these web parts
                ProviderConnectionPointCollection providerCollection = manager.GetProviderConnectionPoints(listViewConsumerWebPart);
                ConsumerConnectionPointCollection consumerCollection = manager.GetConsumerConnectionPoints(fileProvWebPart);

                // get the specific source and target connection point
                ProviderConnectionPoint providerPoint = manager.GetProviderConnectionPoints(listViewConsumerWebPart)["ListViewRowProvider_WPQ_"];
                ConsumerConnectionPoint consumerPoint = manager.GetConsumerConnectionPoints(fileProvWebPart)["ListViewFilterConsumer_WPQ_"];

                // bind the web parts based on the chosen source and target connection points.
                manager.SPConnectWebParts(fileProvWebPart, providerPoint, listViewConsumerWebPart, consumerPoint);

            }
            catch (Exception e) { mtr.TraceError("Unable to AddWebPartConnections()", e); }
        }

        /// <summary>
        /// Connects web parts on one page, as configured for one site, by writing each consumer's
        /// Connections string. Each WebPartConnection2 element under the matching SiteConfiguration
        /// names a provider and a consumer by title, plus a connection id. A null web or siteName
        /// throws to the caller and a null configuration returns quietly. The first failing pair
        /// ends the loop and is logged, so the pairs after it are not connected.
        /// </summary>
        public static void AddWebPartConnectionsV2(SPWeb web, string fileName, string siteName, XElement siteConfigurations)
        {
            if (web == null) { throw new System.ArgumentNullException("web", "Cannot be null"); }
            if (siteName == null) { throw new System.ArgumentNullException("siteName", "Cannot be null"); }
            if (siteConfigurations == null) { return; }

            mtr.TraceVerboseMessage("Starting AddWebPartConnections2()");

            try
            {
                // Only WebPartConnection2 elements under the SiteConfiguration whose Name equals
                // siteName are used, and the name match is case-sensitive. If no site matches, the
                // loop below does nothing.
                var connections =
                    from s in siteConfigurations.Elements("SiteConfiguration")
                    where s.Attribute("Name").Value == siteName
                    from c in s.Elements("WebPartConnection2")

                    select new
                    {
                        // The query runs lazily. A SiteConfiguration without a Name, or a
                        // connection missing any of these three attributes, throws only when the
                        // loop below enumerates it.
                        Provider = c.Attribute("Provider").Value,
                        Consumer = c.Attribute("Consumer").Value,
                        ConnectionID = c.Attribute("ConnectionID").Value
                    };

                // Both titles of every pair are resolved against this one manager, so provider and
                // consumer must sit on the same page.
                SPLimitedWebPartManager webpartmanager = web.GetLimitedWebPartManager(fileName, PersonalizationScope.Shared);
                Microsoft.SharePoint.WebPartPages.WebPart provider;
                Microsoft.SharePoint.WebPartPages.WebPart consumer;
                foreach (var c in connections)
                {
                    mtr.TraceVerboseMessage(string.Format("Connecting provider \"{0}\" to consumer\"{1}\"", c.Provider, c.Consumer));

                    // FindWebPartByTitle returns null for an unknown title, and reading
                    // ConnectionID below then throws, which ends the loop.
                    provider = FindWebPartByTitle(webpartmanager, c.Provider);
                    consumer = FindWebPartByTitle(webpartmanager, c.Consumer);

                    // A web part with no ConnectionID gets a fresh Guid here, before it is used in
                    // the consumer's Connections string.
                    if (provider.ConnectionID == Guid.Empty) provider.ConnectionID = Guid.NewGuid();
                    if (consumer.ConnectionID == Guid.Empty) consumer.ConnectionID = Guid.NewGuid();

                    // The consumer's Connections string is the consumer id, then the provider id,
                    // then the configured connection id, joined by commas. Both ids are assigned
                    // just above when they are still empty, so neither side of the pair is
                    // Guid.Empty. The provider is saved too, so a newly assigned id is stored with
                    // it.
                    consumer.Connections = consumer.ConnectionID + "," + provider.ConnectionID + "," + c.ConnectionID;

                    // Both parts are saved after each pair. If the same consumer appears in two
                    // entries, the later entry's Connections string replaces the earlier one.
                    webpartmanager.SaveChanges(provider);
                    webpartmanager.SaveChanges(consumer);
                }
                webpartmanager.Web.Dispose();
            }
            catch (Exception e) { mtr.TraceError("Unable to connect web parts", e); }
        }

        /// <summary>
        /// Adds or replaces one entry in the web's property bag from the Name and Value attributes,
        /// then saves the property bag and the web. The value can instead come from the PropertyBag
        /// element with the same name in overridesection. Every failure is logged and nothing is
        /// returned.
        /// </summary>
        public static void UpdatePropertyBag(SPWeb web, XElement item, XElement overridesection)
        {
            mtr.TraceVerboseMessage("Starting UpdatePropertyBag()");
            try
            {
                string name = item.Attribute("Name").Value;
                // Value is read even when an override will replace it. The site configuration must
                // still carry a Value attribute, or the whole step is skipped.
                string value = item.Attribute("Value").Value;

                bool overrideProperty = false;

                if (item.Attribute("AllowWebConfigOverride") != null)
                    overrideProperty = Boolean.Parse(item.Attribute("AllowWebConfigOverride").Value);

                // With the override allowed, the value comes from the PropertyBag element with the
                // same Name in the override section. If there is none, the value becomes null.
                if (overrideProperty)
                {
                    try
                    {
                        // If several PropertyBag elements share the Name, FirstOrDefault takes the
                        // first. A null overridesection, or a PropertyBag element lacking Name or
                        // Value, throws here and is caught below, which leaves the value from the
                        // site configuration in place.
                        var overridevalue = (from s in overridesection.Elements("PropertyBag")
                                             where s.Attribute("Name").Value
                                             == item.Attribute("Name").Value
                                             select s.Attribute("Value").Value).FirstOrDefault();
                        value = overridevalue;
                    }
                    catch (Exception e)
                    {
                        mtr.TraceError("Could not find override key in web.config", e);
                    }
                }

                if (web.Properties.ContainsKey(name))
                {
                    web.Properties[name] = value;
                    mtr.TraceVerboseMessage(string.Format("UpdatePropertyBag() updated property: {0} with value: {1} and overridesetting set to {2}",
                        name, value, overrideProperty));
                }
                else
                {
                    web.Properties.Add(name, value);
                    mtr.TraceVerboseMessage(string.Format("UpdatePropertyBag() added property: {0} with value: {1} and overridesetting set to {2}",
                        name, value, overrideProperty));
                }
                // Properties.Update persists the property bag, and web.Update then saves the web.
                // Both run for a new entry and a replaced one alike.
                web.Properties.Update();
                web.Update();
            }
            catch (Exception e)
            {
                mtr.TraceError("Unable to UpdatePropertyBag", e);
            }
        }

        /// <summary>
        /// Deletes one property bag entry and saves the property bag and the web. A key that is not
        /// present is skipped, but both updates still run. For an element in a namespace, the XName
        /// text carries the namespace in braces, for example '{urn:x}Key', so only un-namespaced
        /// elements give a plain key.
        /// </summary>
        public static void RemovePropertyBag(SPWeb web, XElement item)
        {
            mtr.TraceVerboseMessage("Starting RemovePropertyBag()");
            try
            {
                // The property key is taken from the element's own name, not from an attribute.
                string name = Convert.ToString(item.Name);
                
                if (web.Properties.ContainsKey(name))
                {
                    web.Properties.Remove(name);
                }
                web.Properties.Update();
                web.Update();
            }
            catch (Exception e)
            {
                mtr.TraceError(string.Format("Unable to remove PropertBagValue with name {0} and value {1} ", item.Name, item.Value), e);
            }
        }

        /// <summary>
        /// Creates a list from a list template, then configures versioning, workflow associations,
        /// content types, document creation and folder creation from optional attributes or child
        /// elements. Only Title, and a Type naming a template on the web, are needed to create the
        /// list. All steps share one try block in this order, so an error in a later step is logged
        /// and leaves the list created but only partly configured.
        /// </summary>
        public static void CreateList(SPWeb web, XElement item)
        {
            mtr.TraceVerboseMessage("Starting CreateLists()");
            if (web == null) { throw new System.ArgumentNullException("web", "Cannot be null"); }
            if (item == null) { return; }

            try
            {
                string name = item.Attribute("Title").Value;
                mtr.TraceVerboseMessage("Creating list with title = " + name);
                string type = string.Empty;
                string description = string.Empty;
                // Attachments are switched off unless EnableAttachments is present and parses as
                // true.
                bool enableAttachments = false;

                if (item.Attribute("Type") != null)
                {
                    type = item.Attribute("Type").Value;
                }

                if (item.Attribute("Description") != null)
                {
                    description = item.Attribute("Description").Value;
                }

                if (item.Attribute("EnableAttachments") != null)
                {
                    enableAttachments = Boolean.Parse(item.Attribute("EnableAttachments").Value);
                }

                // An empty or unknown Type makes this lookup throw, and the list is not created.
                SPListTemplate template = web.ListTemplates[type];
                mtr.TraceVerboseMessage(string.Format("Adding list {0}", name));
                // Lists.Add returns the new list's id, and the list is read back by that id rather
                // than found again by title.
                Guid newId = web.Lists.Add(name, description, template);
                SPList list = web.Lists[newId];
                list.EnableAttachments = enableAttachments;

                if (item.Attribute("EnableVersioning") != null)
                {
                    list.EnableVersioning = Boolean.Parse(item.Attribute("EnableVersioning").Value);
                    if (item.Attribute("MajorVersionLimit") != null)
                    {
                        // Limits must be plain integers; a non-numeric value throws and leaves the
                        // rest of the configuration unapplied.
                        list.MajorVersionLimit = Int32.Parse(item.Attribute("MajorVersionLimit").Value);
                    }
                    // Giving a MajorWithMinorVersionsLimit also turns on minor versions. Both
                    // limits are read only when EnableVersioning is present.
                    if (item.Attribute("MajorWithMinorVersionsLimit") != null)
                    {
                        list.EnableMinorVersions = true;
                        list.MajorWithMinorVersionsLimit = Int32.Parse(item.Attribute("MajorWithMinorVersionsLimit").Value);
                    }
                }

                //workflow section
                SPList taskList = null;
                SPList historyList = null;

                // Workflows are attached only when lists named "Tasks" and "Workflow History"
                // exist. Those lists are used for every association.
                if (item.Descendants(item.Name.Namespace + "WorkFlow").Count() > 0 &&
                         web.ListExists("Tasks")
                        && web.ListExists("Workflow History"))
                {
                    // Both lists are looked up by title, using the same titles that were checked
                    // just above.
                    taskList = web.Lists["Tasks"];
                    historyList = web.Lists["Workflow History"];

                    // Existing workflow associations are removed first, so that the list ends up
                    // with only the configured workflows. They are copied first, so that removing
                    // them does not change the collection while it is being enumerated.
                    foreach (SPWorkflowAssociation association in list.WorkflowAssociations.Cast<SPWorkflowAssociation>().ToList())
                    {
                        list.RemoveWorkflowAssociation(association);
                    }
                    // The removals are saved before the new associations are added.
                    list.Update();

                    SPWorkflowTemplate selectedTemplate = null;

                    // WorkFlow elements are searched at any depth under the list element, in the
                    // list element's namespace.
                    foreach (XElement workflowItem in item.Descendants(item.Name.Namespace + "WorkFlow"))
                    {
                        foreach (SPWorkflowTemplate t in web.WorkflowTemplates)
                        {
                            // Every template whose name equals the configured Title is associated,
                            // under the template's name.
                            if (t.Name == workflowItem.Attribute("Title").Value)
                            {
                                selectedTemplate = t;
                                // A WorkFlow element whose Title matches no template name adds
                                // nothing and leaves no trace.
                                SPWorkflowAssociation assocItem = SPWorkflowAssociation.CreateListAssociation(selectedTemplate, selectedTemplate.Name, taskList, historyList);
                                list.AddWorkflowAssociation(assocItem);
                            }
                        }
                    }
                        
                }
                else
                {
                    // When WorkFlow elements exist but a required list is missing, each missing
                    // list is traced, and the list keeps whatever associations it already had.
                    if (item.Descendants(item.Name.Namespace + "WorkFlow").Count() == 0) mtr.TraceVerboseMessage("There are no workflows defined");
                    else
                    {
                        if (!web.ListExists("Tasks")) mtr.TraceVerboseMessage("There is no task list defined. (It must be created before adding workflows.)");
                        if (!web.ListExists("Workflow History")) mtr.TraceVerboseMessage("There is no Workflow History list defined. (It must be created before adding workflows.)");
                    }
                }

                list.Update();
                //endofworkflow

                //content type section
                var contentTypes = item.Descendants(item.Name.Namespace + "ContentType");

                // Any ContentType element turns on content types for the list and replaces the
                // ones it was created with.
                if (contentTypes != null && contentTypes.Count() > 0)
                {
                    list.ContentTypesEnabled = true;

                    // Remove  all content types from the added list, so it doesn't contain anything
                    // Some of the default content types added to the list is not possible to remove
                    // So delete all, except one, and remove it later
                    int contentTypeCount = list.ContentTypes.Count;
                    // Deleting from the highest index down to index 1 keeps every remaining index
                    // valid while the collection shrinks, and always leaves the first content type
                    // in place. With 3 content types it deletes index 2, then index 1, and keeps
                    // index 0.
                    for (int i = contentTypeCount; i > 1; i--)
                    {
                        list.ContentTypes.Delete(list.ContentTypes[(i - 1)].Id);
                    }

                    // The one content type that survives the loop above. It is deleted at the end
                    // of the method unless a configured content type turns out to be its parent.
                    SPContentTypeId defaultContentTypeId = list.ContentTypes[0].Id;

                    foreach (XElement contentTypeItem in contentTypes)
                    {
                        // A ContentType without an Id attribute throws here, which ends CreateList
                        // with the list only partly configured.
                        string contentTypeId = contentTypeItem.Attribute("Id").Value;
                        if (contentTypeId != null && contentTypeId != string.Empty)
                        {
                            // Content types are looked up in web.ContentTypes, the collection
                            // defined on this web. An id not found there gives null and is traced
                            // instead of added.
                            SPContentType ct = web.ContentTypes[new SPContentTypeId(contentTypeId)];
                            if (ct != null)
                            {
                                // Keep the remaining content type if the added one is its parent
                                if (ct.Id.IsParentOf(defaultContentTypeId))
                                {
                                    // For example, with configured id 0x01 and surviving id
                                    // 0x0101: 0x01 is a parent of 0x0101, so 0x0101 stays on the
                                    // list and 0x01 itself is not added.
                                    defaultContentTypeId = SPContentTypeId.Empty;
                                    mtr.TraceVerboseMessage("Keeping the last CT on the list, not updating.");
                                }
                                else
                                    list.ContentTypes.Add(ct);
                            }
                            else
                            {
                                mtr.TraceVerboseMessage("Unable to add content type with id = " + contentTypeId + ", not found in site");
                            }
                        }
                    }

                    // remove the last content type, since we don't want it in our list
                    if (defaultContentTypeId != SPContentTypeId.Empty)
                    {
                        // Because this delete comes after the adds, the list holds at least one
                        // content type throughout the loop above.
                        list.ContentTypes.Delete(defaultContentTypeId);
                    }
                }
                else
                {
                    mtr.TraceVerboseMessage("There are no content types defined");
                }

                //See if there is any settings for DisableDocumentCreation and set 
                if (item.Attribute("DisableDocumentCreation") != null)
                {
                    // Only the text 'true', in any case, turns this on; any other value leaves the
                    // content types as they are.
                    if(item.Attribute("DisableDocumentCreation").Value.ToLower() == "true")
                    {
                        // Content types must be enabled, and the list updated, before the
                        // collection below reflects what can be deleted.
                        list.ContentTypesEnabled = true;
                        list.Update();

                        int contentTypeCount = list.ContentTypes.Count;
                        // Walks backwards for the same reason as the loop above. Here every
                        // content type except one named "Folder" is removed, so only folder
                        // creation is left on the list.
                        for (int i = contentTypeCount; i > 0; i--)
                        {
                            // The check is by display name and is case-sensitive.
                            if (!list.ContentTypes[i - 1].Name.Equals("Folder"))
                                list.ContentTypes.Delete(list.ContentTypes[(i - 1)].Id);
                        }
                    }
                }

                //end of content type section

                if (item.Attribute("EnableFolderCreation") != null)
                {
                    // A value other than 'true' or 'false' throws from Boolean.Parse, and the
                    // final list and web updates are skipped.
                    list.EnableFolderCreation = Boolean.Parse(item.Attribute("EnableFolderCreation").Value);
                }
                
                list.Update();
                web.Update();
            }
            catch (Exception e) { mtr.TraceError("Unable to create list " + item.Attribute("Title").Value, e); }
        }

        /// <summary>
        /// Deletes the list whose title is the Title attribute, found through the title indexer,
        /// and then saves the web. An unknown title throws and is logged, and the web is left
        /// unchanged.
        /// </summary>
        public static void DeleteList(SPWeb web, XElement item)
        {
            mtr.TraceVerboseMessage("Starting DeleteLists()");

            try
            {
                mtr.TraceVerboseMessage("Deleting list with title = " + item.Attribute("Title").Value);
                SPList list = web.Lists[item.Attribute("Title").Value];
                Guid guid = list.ID;
                // A missing list makes the lookup above throw instead, so this check only skips
                // the delete when the id is empty.
                if (!guid.Equals(Guid.Empty))
                {
                    web.Lists.Delete(guid);
                }
                web.Update();
            }
            catch (Exception e) { mtr.TraceError("Unable to delete list " + item.Attribute("Title").Value, e); }
        }

        /// <summary>
        /// Activates a site collection scoped feature, identified by the Guid attribute, on the
        /// site that owns the web. The Guid text may use any format the Guid constructor accepts,
        /// with or without braces and hyphens; anything else throws FormatException into the catch.
        /// The finally block also runs on the early return below, so a subweb is still updated.
        /// </summary>
        public static void ActivateSiteCollectionFeature(SPWeb web, XElement item)
        {
            mtr.TraceVerboseMessage("Starting ActivateSiteCollectionFeatures()");
            try
            {
                // Site collection features are activated only from the root web, so running the
                // same configuration on subwebs does nothing here.
                if (!web.IsRootWeb)
                {
                    mtr.TraceVerboseMessage("This web is a subweb, exiting method. Only activating SiteCollectionfeatures if RootWeb.");
                    return;
                }

                Guid featureId = new System.Guid(item.Attribute("Guid").Value);
                mtr.TraceVerboseMessage(string.Format("Activating site feature with guid: {0} ", featureId));
                // The true argument forces activation even if the feature is already active. The
                // web's site belongs to the web, so it is not disposed here.
                web.Site.Features.Add(featureId, true);
                web.Update();
            }
            catch (Exception e)
            {
                mtr.TraceError("Unable to activate SiteCollectionFeature with GUID: " + item.Attribute("Guid").Value, e);
            }
            finally
            {
                web.Update();
            }
        }

        /// <summary>
        /// Deactivates a site collection feature by the Guid attribute, passing true to force
        /// removal. Unlike activation, it does not check for the root web, so it acts from any web
        /// of the site collection.
        /// </summary>
        public static void DeactivateSiteCollectionFeatures(SPWeb web, XElement item)
        {
            mtr.TraceVerboseMessage("Starting DeactivateSiteCollectionFeatures()");
            try
            {
                Guid featureId = new System.Guid(item.Attribute("Guid").Value);
                mtr.TraceVerboseMessage(string.Format("Deactivating site feature with guid: {0}", featureId));
                web.Site.Features.Remove(featureId, true);
                web.Update();
            }
            catch (Exception e)
            {
                mtr.TraceError("Unable to deactivate SiteCollectionFeature with GUID: " + item.Attribute("Guid").Value, e);
            }
        }

        /// <summary>
        /// Activates a web scoped feature by the Guid attribute on this web, forcing activation.
        /// web.Update runs in the try and again in the finally, so it is called twice when
        /// activation succeeds.
        /// </summary>
        public static void ActivateWebFeature(SPWeb web, XElement item)
        {
            mtr.TraceVerboseMessage("Starting ActivateWebFeatures()");
            try
            {
                Guid featureId = new Guid(item.Attribute("Guid").Value);
                mtr.TraceVerboseMessage(string.Format("Activating web feature with guid: {0} ", featureId));
                web.Features.Add(featureId, true);
                web.Update();
            }
            catch (Exception e)
            {
                mtr.TraceError("Unable to activate webFeature with GUID: " + item.Attribute("Guid").Value, e);
            }
            finally
            {
                web.Update();
            }
        }

        /// <summary>
        /// Deactivates a web scoped feature by the Guid attribute, forcing removal, and saves the
        /// web. Errors are logged.
        /// </summary>
        public static void DeactivateWebFeatures(SPWeb web, XElement item)
        {
            mtr.TraceVerboseMessage("Starting DeactivateWebFeatures()");
            try
            {
                Guid featureId = new Guid(item.Attribute("Guid").Value);
                mtr.TraceVerboseMessage(string.Format("Deactivating web feature with guid: {0}", featureId));
                web.Features.Remove(featureId, true);
                web.Update();
            }
            catch (Exception e)
            {
                mtr.TraceError("Unable to deactivate webFeature with GUID: " + item.Attribute("Guid").Value, e);
            }
        }

        /// <summary>
        /// Copies a file from the setup folder of the web's site template into the web and can make
        /// it the home page. An element without FileName does nothing. UploadFile logs its own
        /// failures, so the welcome page step below still runs when the upload did not happen.
        /// </summary>
        public static void ProvisionFile(SPWeb web, XElement item)
        {
            mtr.TraceVerboseMessage("Starting ProvisionFiles()");
            string fileName = string.Empty;
            try
            {
                if (item.Attribute("FileName") != null)
                {
                    fileName = item.Attribute("FileName").Value;
                    string folder = string.Empty;
                    string sourceFile = string.Empty;
                    string destinationFile = string.Empty;

                    if (item.Attribute("Folder") != null)
                    {
                        folder = item.Attribute("Folder").Value;
                        // The source is read from the template\SiteTemplates\<web template> folder
                        // under the SharePoint setup path, with the optional Folder appended. For
                        // example, template "STS", folder "Pages" and file "a.aspx" give
                        // ...\template\SiteTemplates\STS\Pages\a.aspx on disk and <web
                        // url>/Pages/a.aspx as the destination.
                        sourceFile = SPUtility.GetGenericSetupPath("") + "template\\SiteTemplates\\" + web.WebTemplate + "\\" + folder + "\\" + fileName;
                        // Backslashes in Folder become slashes only for the URL; the disk path
                        // above keeps them. For example, Folder 'Pages\Sub' gives
                        // ...\Pages\Sub\a.aspx on disk and <web url>/Pages/Sub/a.aspx as the
                        // destination.
                        if (folder.Contains("\\")) folder = folder.Replace("\\", "/");
                        destinationFile = web.Url + "/" + folder + "/" + fileName;
                    }
                    else
                    {
                        // Without Folder, the source sits directly in the template folder and the
                        // file lands at the web's root URL.
                        sourceFile = SPUtility.GetGenericSetupPath("") + "template\\SiteTemplates\\" + web.WebTemplate + "\\" + fileName;
                        destinationFile = web.Url + "/" + fileName;
                    }

                    mtr.TraceVerboseMessage(string.Format("Uploading from file :'{0}' to destination :'{1}'", sourceFile, destinationFile));
                    UploadFile(sourceFile, destinationFile);
                    if (item.Attribute("NavBarHome") != null)
                    {
                        if (Boolean.Parse(item.Attribute("NavBarHome").Value))
                        {
                            // SetWelcomePage receives the folder with slashes, in the same form
                            // used in the URL.
                            SetWelcomePage(web, fileName, folder);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                mtr.TraceError("Unable to Provision file with name: " + fileName, e);
            }
        }

        /// <summary>
        /// Sets the welcomepage of the web. Takes publishing sites into account.
        /// </summary>
        /// <param name="web"></param>
        /// <param name="fileName"></param>
        /// <param name="folder"></param>
        private static void SetWelcomePage(SPWeb web, string fileName, string folder)
        {
            // Publishing webs keep their home page in the publishing DefaultPage, so setting the
            // root folder WelcomePage would not take effect for them. Both take the file by its
            // folder-relative path.
            if (PublishingWeb.IsPublishingWeb(web))
            {
                // GetPublishingWeb wraps the existing web, and the default page is set through
                // that wrapper.
                PublishingWeb pw = PublishingWeb.GetPublishingWeb(web);
                PublishingSite ps = new PublishingSite(web.Site);
                pw.DefaultPage = web.GetFile(String.IsNullOrEmpty(folder) ? fileName : folder + "/" + fileName);
                // pw.Update saves the publishing settings, including the new default page.
                pw.Update();
            }
            else
            {
                SPFolder r = web.RootFolder;
                if (!String.IsNullOrEmpty(folder))
                    r.WelcomePage = folder + "/" + fileName;
                else
                    r.WelcomePage = fileName;

                // Updating the root folder saves its WelcomePage.
                r.Update();
            }
        }

        /// <summary>
        /// Deletes the file at the web URL plus FileName and returns FileName when NavBarHome is
        /// true, or an empty string otherwise. NavBarHome is read after the delete. A missing or
        /// malformed NavBarHome is therefore logged and the empty string returned, even though the
        /// file is gone.
        /// </summary>
        public static string UnprovisionFiles(SPWeb web, XElement item)
        {
            mtr.TraceVerboseMessage("Starting UnprovisionFiles()");
            string homePage = string.Empty;
            try
            {
                string fileName = web.Url + "/" + item.Attribute("FileName").Value;
                web.Files.Delete(fileName);
                // The returned file name tells the caller that the removed file was the home page.
                // An empty string means it was not.
                if (Boolean.Parse(item.Attribute("NavBarHome").Value))
                {
                    homePage = item.Attribute("FileName").Value;
                }
            }
            catch (Exception e)
            {
                mtr.TraceError("Unable to unprovision file with name: " + item.Attribute("FileName").Value, e);
            }
            return homePage;
        }

        /// <summary>
        /// Reads a local file into memory and adds it at an absolute destination URL, creating any
        /// missing folders on the way. A null argument throws to the caller; every other failure is
        /// logged.
        /// </summary>
        public static void UploadFile(string srcUrl, string destUrl)
        {
            if (srcUrl == null) { throw new System.ArgumentNullException("srcUrl", "Cannot be null"); }
            if (destUrl == null) { throw new System.ArgumentNullException("destUrl", "Cannot be null"); }

            try
            {
                // A missing source is only traced. File.OpenRead below then throws
                // FileNotFoundException, which is logged.
                if (!File.Exists(srcUrl))
                {
                    mtr.TraceVerboseMessage(string.Format("{0} does not exist", srcUrl));
                }

                // The SPSite and SPWeb are opened from the destination URL itself, so the upload
                // goes to the web that URL resolves to and not necessarily to the web of the
                // caller.
                using (SPSite site = new SPSite(destUrl))
                {
                    using (SPWeb parentSite = site.OpenWeb())
                    {
                        FileStream fileStream = File.OpenRead(srcUrl);
                        byte[] content = new byte[fileStream.Length];
                        fileStream.Read(content, 0, (int)fileStream.Length);
                        fileStream.Close();
                        // EnsureParentFolder runs before the existence check, so missing folders
                        // are created even when the file itself already exists.
                        EnsureParentFolder(parentSite, destUrl);

                        // An existing file is never overwritten, so provisioning the same file
                        // again leaves the stored copy unchanged.
                        if (!parentSite.GetFile(destUrl).Exists) parentSite.Files.Add(destUrl, content);
                    }
                }
            }
            catch (Exception e)
            {
                mtr.TraceError(string.Format("Unable to UploadFile() with srcUrl={0} and destUrl={1}", srcUrl, destUrl), e);
            }
        }

        /// <summary>
        /// Makes sure every folder on the path to destinUrl exists in parentSite and returns that
        /// folder path, relative to the web. A null argument throws to the caller; later failures
        /// are logged.
        /// </summary>
        public static string EnsureParentFolder(SPWeb parentSite, string destinUrl)
        {
            if (parentSite == null) { throw new System.ArgumentNullException("parentsite", "Cannot be null"); }
            if (destinUrl == null) { throw new System.ArgumentNullException("destinurl", "Cannot be null"); }

            try
            {
                // Normalises the destination to a web-relative URL first, so the folder path below
                // is relative to the web's root folder.
                destinUrl = parentSite.GetFile(destinUrl).Url;

                // Everything before the last slash is the folder path. 'Pages/Sub/a.aspx' gives
                // 'Pages/Sub', while 'a.aspx' has no slash, so nothing is created.
                int idxSlash = destinUrl.LastIndexOf("/");
                string dirName = string.Empty;
                if (idxSlash > -1)
                {
                    dirName = destinUrl.Substring(0, idxSlash);
                    SPFolder folder = parentSite.GetFolder(dirName);
                    // Only the full folder is tested. When it is missing, every segment is added
                    // again, starting from the root folder.
                    if (!folder.Exists)
                    {
                        SPFolder curf = parentSite.RootFolder;
                        // Each path segment is added below the previous one. For example, "a/b"
                        // adds "a" under the root folder and then "b" under "a".
                        string[] folds = dirName.Split('/');
                        foreach (string f in folds)
                        {
                            curf = curf.SubFolders.Add(f);
                        }
                    }
                }
                // An empty string is returned when the file sits directly in the web root or when
                // an error occurred.
                return dirName;
                
            }
            catch (Exception e)
            {
                mtr.TraceError(string.Format("Unable to EnsureParentFolder() on parentSite={0} and destinUrl={1}", parentSite, destinUrl), e);
                return string.Empty;
            }
        }

        /// <summary>
        /// Searches the manager's web parts, typed as SharePoint WebPartPages web parts, for a
        /// title match. The foreach casts each part to that type, so a page holding a part of
        /// another type makes the search throw InvalidCastException.
        /// </summary>
        protected static Microsoft.SharePoint.WebPartPages.WebPart FindWebPartByTitle(SPLimitedWebPartManager webPartManager, string title)
        {
            if (webPartManager == null) { throw new System.ArgumentNullException("webpartmanager", "Cannot be null"); }
            if (title == null) { throw new System.ArgumentNullException("title", "Cannot be null"); }

            Microsoft.SharePoint.WebPartPages.WebPart webPart = null;
            foreach (Microsoft.SharePoint.WebPartPages.WebPart part in webPartManager.WebParts)
            {
                // Returns the first web part with the exact title, or null when none has it.
                if (part.Title == title)
                {
                    webPart = part;
                    break;
                }
            }
            return webPart;
        }

        /// <summary>
        /// Stores one custom property on a navigation node and saves the node. Any null argument
        /// throws ArgumentNullException.
        /// </summary>
        protected static void UpdateNodeProperty(SPNavigationNode node, string propertyName, object value)
        {
            if (node == null) { throw new System.ArgumentNullException("web", "Cannot be null"); }
            if (propertyName == null) { throw new System.ArgumentNullException("propertyname", "Cannot be null"); }
            if (value == null) { throw new System.ArgumentNullException("value", "Cannot be null"); }


            // Removing an existing key before adding avoids a duplicate-key error, so the property
            // is always replaced.
            if (node.Properties.Contains(propertyName))
            {
                node.Properties.Remove(propertyName);
            }
            node.Properties.Add(propertyName, value);
            node.Update();
        }

        /// <summary>
        /// Searches only the given collection, not the children of its nodes. A null collection or
        /// title throws.
        /// </summary>
        protected static SPNavigationNode GetNodeByTitle(SPNavigationNodeCollection nodes, string title)
        {
            if (nodes == null) { throw new System.ArgumentNullException("nodes", "Cannot be null"); }
            if (title == null) { throw new System.ArgumentNullException("title", "Cannot be null"); }

            foreach (SPNavigationNode node in nodes)
            {
                // Matches the exact, case-sensitive title and returns the first match only, or
                // null.
                if (node.Title.Equals(title))
                {
                    return node;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the query string part of a link, without the leading question mark. A null link
        /// throws ArgumentNullException.
        /// </summary>
        protected static string GetUrlParameters(string link)
        {
            mtr.TraceVerboseMessage("Starting GetUrlParameters()");
            if (link == null) { throw new System.ArgumentNullException("link", "Cannot be null"); }

            string parameters = string.Empty;
            try
            {
                int ix = link.IndexOf("?");
                // Returns everything after the first '?'. For example, "a.aspx?x=1&y=2" gives
                // "x=1&y=2". A link that starts with '?' or has none gives an empty string.
                if (ix > 0)
                {
                    parameters = link.Substring(ix + 1);
                }
            }
            catch (Exception e)
            {
                mtr.TraceError("Error getting GetUrlParameters()", e);
            }
            return parameters;
        }

        /// <summary>
        /// Changes the toolbar in the view behind a list view web part by editing the view's schema
        /// XML. toolbarType 'None' hides the toolbar, 'FreeForm' replaces it with a single add-new
        /// link, and 'Standard' keeps it; any other value changes nothing but still saves the view.
        /// Null arguments throw to the caller; other failures are logged.
        /// </summary>
        private static void DisableToolbar(ListViewWebPart lvwp, string toolbarType)
        {
            mtr.TraceVerboseMessage("Starting DisableToolbar()");
            if (lvwp == null) { throw new System.ArgumentNullException("lv", "Cannot be null"); }
            if (toolbarType == null) { throw new System.ArgumentNullException("attribValue", "Cannot be null"); }


            try
            {
                // The View property and the view's Node are read through non-public reflection, so
                // a change to the SharePoint object model can make these lookups return null.
                PropertyInfo p = lvwp.GetType().GetProperty("View", BindingFlags.Instance | BindingFlags.NonPublic);
                SPView view = p.GetValue(lvwp, null) as SPView;

                {
                    string x = view.SchemaXml;

                    PropertyInfo p2 = view.GetType().GetProperty("Node", BindingFlags.Instance | BindingFlags.NonPublic);
                    System.Xml.XmlNode n = p2.GetValue(view, null) as System.Xml.XmlNode;
                    // The toolbar is changed in place inside the view's schema node, and
                    // view.Update() saves it. If there is no Toolbar element, nothing is changed
                    // or saved.
                    System.Xml.XmlNode toolbar = n.SelectSingleNode("Toolbar");
                    if (toolbar != null)
                    {
                        switch (toolbarType)
                        {
                            case "FreeForm":
                                // If the Toolbar element has no Type attribute, the indexer gives
                                // null and this assignment throws into the catch.
                                toolbar.Attributes["Type"].Value = "FreeForm";
                                string sSuffix = string.Empty;
                                // If Position already exists on the element, Append replaces it
                                // instead of adding a second one.
                                XmlAttribute aPos = toolbar.OwnerDocument.CreateAttribute("Position");
                                aPos.Value = "After";
                                toolbar.Attributes.Append(aPos);

                                // The list's base template picks the noun in the "Add a new ..."
                                // link text. Templates not listed here fall back to "item".
                                switch (view.ParentList.BaseTemplate)
                                {
                                    // For example, a document library's link reads 'Add a new
                                    // document'. A custom list falls to the default and reads 'Add
                                    // a new item'.
                                    case SPListTemplateType.DiscussionBoard:
                                        sSuffix = "discussion";
                                        break;
                                    case SPListTemplateType.Links:
                                        sSuffix = "link";
                                        break;
                                    case SPListTemplateType.Tasks:
                                        sSuffix = "task";
                                        break;
                                    case SPListTemplateType.DocumentLibrary:
                                        sSuffix = "document";
                                        break;
                                    case SPListTemplateType.Announcements:
                                        sSuffix = "announcement";
                                        break;
                                    default:
                                        sSuffix = "item";
                                        break;
                                }

                                // This CAML renders the "Add a new ..." link only for users who
                                // have the AddListItems right. The URL elements with Cmd="New"
                                // insert the new-item form address, both into the href and into
                                // the onclick handler.
                                toolbar.InnerXml =
                                    "<IfHasRights><RightsChoices><RightsGroup PermAddListItems=\"required\" /></RightsChoices>" +
                                    "<Then><HTML><![CDATA[ " +
                                    "<table width=100% cellpadding=0 cellspacing=0 border=0 > " +
                                    "<tr> <td colspan=\"2\" class=\"ms-partline\"><IMG src=\"/_layouts/images/blank.gif\" width=1 height=1 alt=\"\"></td> " +
                                    "</tr> <tr> <td class=\"ms-addnew\" style=\"padding-bottom: 3px\"> <img src=\"/_layouts/images/rect.gif\" alt=\"\">&nbsp;" +
                                    "<a class=\"ms-addnew\" ID=\"idAddNewItem\" href=\"]]></HTML><URL Cmd=\"New\" />" +
                                    "<HTML><![CDATA[\" ONCLICK=\"javascript:NewItem(']]></HTML><URL Cmd=\"New\" /><HTML><![CDATA[', true);javascript:return false;\" target=\"_self\">" +
                                    "]]></HTML><HTML>Add a new " + sSuffix + "</HTML><HTML><![CDATA[</a> </td> </tr> <tr><td><IMG src=\"/_layouts/images/blank.gif\" width=1 height=5 alt=\"\"></td></tr> </table>" +
                                    "]]></HTML></Then></IfHasRights>";

                                break;
                            case "None":
                                // None only changes the Type attribute and leaves the toolbar's
                                // inner content as it was.
                                toolbar.Attributes["Type"].Value = "None";
                                break;
                            // "Standard" leaves the toolbar as it is, but the view is still
                            // updated below.
                            case "Standard":
                                break;
                        }

                        view.Update();
                    }
                }
            }
            catch (Exception e) { mtr.TraceError("Unable to DisableToolbar()", e); }
        }

        /// <summary>
        /// Applies a theme by name through SPWeb.ApplyTheme, taking the name from the Id attribute.
        /// A null web or item throws to the caller. The method returns true once the call has
        /// returned, and false for an empty Id or a failed apply.
        /// </summary>
        public static bool ApplyTheme(SPWeb web, XElement item)
        {

            if (web == null) throw new ArgumentNullException("web", "Cannot be null");
            if (item == null) throw new ArgumentNullException("item", "Cannot be null");

            var ok = false;
            try
            {
                string themeName = item.Attribute("Id").Value;

                mtr.TraceVerboseMessage("Applying theme " + themeName);
                if (!String.IsNullOrEmpty(themeName))
                {
                    // ok is set only after ApplyTheme returns, so a theme that fails to apply
                    // leaves it false.
                    web.ApplyTheme(themeName);
                    ok = true;
                }
                else
                {
                    mtr.TraceVerboseMessage("Theme name is null or empty.");
                }
            }
            catch (Exception e)
            {
                mtr.TraceError(string.Format("Unable to ApplyTheme(web, {0})", item.Attribute("Id").Value), e);
                ok = false;
            }

            return ok;
        }

        /// <summary>
        /// Because of the Conditional attribute, calls to this method are compiled away unless the
        /// caller is built with the SP2010 symbol defined.
        /// </summary>
        [Conditional("SP2010")]
        public static void ApplyTheme2010(SPSite site, XElement item)
        {
            // Null arguments throw to the caller before any theme work starts.
            if (site == null) throw new ArgumentNullException("site", "Cannot be null");
            if (item == null) throw new ArgumentNullException("item", "Cannot be null");

            try
            {
                string themeName = item.Attribute("Id").Value;

                mtr.TraceVerboseMessage("ApplyTheme2010: Applying theme " + themeName);
                if (!String.IsNullOrEmpty(themeName))
                {
                    // OpenWeb gives the web that the SPSite was opened for. The theme is applied
                    // to that web, and the using block disposes it.
                    using (SPWeb web = site.OpenWeb())
                    {
                        // The theme file is read from the site's /_catalogs/theme/ gallery as
                        // <Id>.thmx.
                        ThmxTheme theme = ThmxTheme.Open(site, "/_catalogs/theme/" + themeName + ".thmx");

                        // Passing false leaves any existing theme files on the web in place.
                        theme.ApplyTo(web, false);

                        try
                        {
                            // The update has its own catch, so a failed save is logged with the
                            // theme name and does not reach the outer handler.
                            web.Update();
                        }
                        catch (Exception e)
                        {
                            mtr.TraceError(string.Format("Unable to ApplyTheme2010(web, {0})", themeName), e);
                        }
                    }
                }
                else
                {
                    mtr.TraceVerboseMessage("ApplyTheme2010: Theme name is null or empty.");
                }
            }
            catch (Exception e)
            {
                mtr.TraceError(string.Format("Unable to ApplyTheme(web, {0})", item.Attribute("Id").Value), e);
            }
        }

        /// <summary>
        /// Configures Information Rights Management for one list from the element's attributes and
        /// returns true when the list and its root folder were saved. Flags that SPList exposes are
        /// set on the list, and the other values go into the root folder's property bag under
        /// vti_irm_ keys. A null web throws and a null item returns false.
        /// </summary>
        public static bool ApplyIrmSetting(SPWeb web, XElement item)
        {
            mtr.TraceVerboseMessage("Starting ApplyIrmSettings");
            if (web == null) { throw new ArgumentNullException("web", "Cannot be null"); }
            if (item == null) { return false; }

            mtr.TraceVerboseMessage("Starting ApplyIrmSettings() for web " + web.Url);
            
            // Farm-wide IRM settings must exist before any list can be configured. Without them
            // the method returns false and the list is left untouched.
            SPWebService webservice = SPFarm.Local.Services.GetValue<SPWebService>();
            // These lookups sit outside the try, so a failure here reaches the caller instead of
            // the log.
            SPIrmSettings irmSettings = webservice.IrmSettings;

            mtr.TraceVerboseMessage("Checking global irm-settings for farm..");
            if (irmSettings == null)
            {
                mtr.TraceVerboseMessage("Irm-settings not found for farm. Aborting.");
                return false;
            }

            // All attributes except IrmExpireDate are required and are converted before the list
            // is touched. A missing one, or an unparsable boolean or day count, ends in the outer
            // catch. IrmExpireDate is passed as the XAttribute itself and may be null.
            try
            {

                //get irm settings passed in the configuration file
                IrmSettingsItem setting = new IrmSettingsItem(item.Attribute("ListInstance").Value,
                                                       Convert.ToBoolean(item.Attribute("IrmEnabled").Value),
                                                       item.Attribute("IrmTitle").Value,
                                                       item.Attribute("IrmDescription").Value,
                                                       Convert.ToBoolean(item.Attribute("IrmPrint").Value),
                                                       Convert.ToBoolean(item.Attribute("IrmVBA").Value),
                                                       Convert.ToBoolean(item.Attribute("IrmOffline").Value),
                                                       Convert.ToInt32(item.Attribute("IrmOfflineDays").Value),
                                                       Convert.ToBoolean(item.Attribute("IrmReject").Value),
                                                       Convert.ToBoolean(item.Attribute("IrmExpire").Value),
                                                       item.Attribute("IrmExpireDate")
                                                       );

                // apply irm settings to list
                try
                {
                    mtr.TraceVerboseMessage("Updating irm for list with title = " + setting.ListInstance);

                    // get list by name from the web, and update new irm settings.
                    SPList list = web.Lists[setting.ListInstance];
                    // Lists are found by title. An unknown ListInstance throws into the inner
                    // catch, and the method returns false.
                    list.IrmEnabled = setting.IrmEnabled;
                    list.IrmReject = setting.IrmReject;
                    list.IrmExpire = setting.IrmExpire;
                    SPFolder folder = list.RootFolder;
                    // The folder property bag stores each IRM flag as 2 when enabled and 0 when
                    // disabled.
                    if (setting.IrmPrint) folder.Properties["vti_irm_IrmPrint"] = 2;
                    else folder.Properties["vti_irm_IrmPrint"] = 0;

                    if (setting.IrmVBA) folder.Properties["vti_irm_IrmVBA"] = 2;
                    else folder.Properties["vti_irm_IrmVBA"] = 0;

                    if (setting.IrmOffline) folder.Properties["vti_irm_IrmOffline"] = 2;
                    else folder.Properties["vti_irm_IrmOffline"] = 0;

                    // The offline day count is stored as the configured integer, not as a 2 or 0
                    // flag.
                    folder.Properties["vti_irm_IrmOfflineDays"] = setting.IrmOfflineDays;

                    // An expiry date that fails to convert is only traced, and the remaining
                    // settings are still saved.
                    if (setting.IrmExpireDate != null)
                    {
                        try
                        {
                            // The 'r' pattern writes RFC 1123 text with English day and month
                            // names, whatever the server's culture.
                            DateTime date = Convert.ToDateTime(setting.IrmExpireDate);
                            //Side-specific: if we don't convert to a "universal" date format, we are not able to view modify/edit the settings!!
                            folder.Properties["vti_irm_IrmExpireDate"] = date.ToString("r", CultureInfo.InvariantCulture);
                        }
                        catch (Exception)
                        {
                            mtr.TraceVerboseMessage("Could not convert IrmExpireDate to a valid date. Continuing without setting IrmExpireDate");
                        }
                    }
                    
                    folder.Properties["vti_irm_IrmTitle"] = setting.IrmTitle;
                    folder.Properties["vti_irm_IrmDescription"] = setting.IrmDescription;

                    mtr.TraceVerboseMessage("IrmTitle=" + setting.IrmTitle + " and vti_irm_IrmTitle=" + folder.Properties["vti_irm_IrmTitle"].ToString());

                    mtr.TraceVerboseMessage("Updating irm for list '" + setting.ListInstance + "' OK");
                    

                    // The folder is saved first, then the list. Both saves must succeed for the
                    // method to return true.
                    folder.Update();
                    list.Update();

                }
                catch (Exception e)
                {
                    mtr.TraceError("Unable to update irm for list " + setting.ListInstance, e);
                    return false;
                }

                mtr.TraceVerboseMessage("ApplyIrmSettings() completed successfully");
                return true;
            }
            catch (Exception e)
            {
                mtr.TraceError("ApplyIrmSettings() failed ", e);
                return false;
            }
        }

        /// <summary>
        /// Limits the site templates offered for new subwebs of this web to those named in the
        /// semicolon-separated TemplateList attribute, then saves the web. Without TemplateList,
        /// only the web update runs. A null web throws and a null item returns.
        /// </summary>
        public static void ApplyAvailableWebTemplates(SPWeb web, XElement item)
        {
            mtr.TraceVerboseMessage("Starting AvailableWebTemplates()");
            if (web == null) { throw new ArgumentNullException("web", "Cannot be null"); }
            if (item == null) { return; }

            try
            {
                if (item.Attribute("TemplateList") != null)
                {
                    string templateNames = string.Empty;
                    // Only templates in the web's language are offered. Names that match no
                    // available template are silently skipped, and if nothing matches the web ends
                    // up with no available templates at all.
                    SPWebTemplateCollection availableTemplates = web.Site.GetWebTemplates(web.Language);
                    Collection<SPWebTemplate> useWebTemplates = new Collection<SPWebTemplate>();
                    // Split on an attribute always returns at least one element, even for an empty
                    // string, so this early return is never taken.
                    string[] templateIds = item.Attribute("TemplateList").Value.Split(';');

                    if (templateIds.Length == 0) return;

                    foreach (SPWebTemplate availableTemplate in availableTemplates)
                    {
                        foreach (string name in templateIds)
                        {
                            // Names are compared exactly, including case, against template names
                            // such as STS#0. The result follows the order of the available
                            // templates, not the order of the list, and a name given twice adds
                            // its template twice.
                            if (availableTemplate.Name == name)
                            {
                                useWebTemplates.Add(availableTemplate);
                                mtr.TraceVerboseMessage(string.Format("Adding: {0}", availableTemplate.Name));
                            }
                        }
                    }

                    web.SetAvailableWebTemplates(useWebTemplates, web.Language);
                    web.Update();

                }
                web.Update();
            }
            catch (Exception e)
            {
                mtr.TraceError("Unable to ApplyAvailableSiteTemplates. ", e);
            }
        }

        /// <summary>
        /// Creates a permission level from a Name, an optional Description and Permission children.
        /// Each child names an SPBasePermissions member and has 'true' or 'false' as its text. Only
        /// webs with unique role assignments are changed; others return after a trace. A null web
        /// throws and a null item returns.
        /// </summary>
        public static void CreateRoleDefinition(SPWeb web, XElement item)
        {
            mtr.TraceVerboseMessage("Starting CreateRoleDefinition");
            if (web == null) { throw new ArgumentNullException("web", "Cannot be null"); }
            if (item == null) { return; }

            try
            {
                if (!web.HasUniqueRoleAssignments)
                {
                    mtr.TraceVerboseMessage("This web inherits permissions, exiting method.");
                    return;
                }

                if (item.Attribute("Name") != null)
                {
                    string name = item.Attribute("Name").Value;

                    mtr.TraceVerboseMessage("Creating permissionlevel: " + name);
                    SPRoleDefinition permLevel = new SPRoleDefinition();
                    permLevel.Name = name;

                    if (item.Attribute("Description") != null)
                        permLevel.Description = item.Attribute("Description").Value;

                    // If no permission is true, the role definition is created with EmptyMask (0).
                    long basePermissions = 0;
                    var rights = item.Descendants(item.Name.Namespace + "Permission");
                    foreach (XElement permission in rights)
                    {
                        // The element text must be 'true' or 'false'; anything else throws, and no
                        // permission level is added.
                        if (Boolean.Parse(permission.Value))
                        {
                            string[] perms = Enum.GetNames(typeof(SPBasePermissions));
                            // Every SPBasePermissions name is compared, so an unknown Permission
                            // name adds nothing.
                            foreach (string perm in perms)
                            {
                                if (permission.Attribute("Name").Value == perm)
                                {
                                    // Each permission that is set to true and whose name matches
                                    // an SPBasePermissions member adds that flag's value. Summing
                                    // works because the flags are distinct bits, as long as a name
                                    // does not appear twice as true; a duplicate would add its bit
                                    // twice and carry into another flag.
                                    basePermissions += (long)(SPBasePermissions)Enum.Parse(typeof(SPBasePermissions), perm);
                                }
                            }
                        }
                    }

                    // For example, ViewListItems (1) and AddListItems (2) both set to true give a
                    // mask of 3.
                    permLevel.BasePermissions = (SPBasePermissions)basePermissions;

                    mtr.TraceVerboseMessage("Done creating permissionlevel: " + name);
                    web.RoleDefinitions.Add(permLevel);
                    mtr.TraceVerboseMessage("Permissionlevel added to roledefinition.");
                }
                web.Update();
            }
            catch (Exception e)
            {
                mtr.TraceError("Error in AddRoleDefinition", e);
            }
        }

        /// <summary>
        /// Deletes the permission level named by Name from a web with unique role assignments and
        /// saves the web. Without Name, only the update runs.
        /// </summary>
        public static void DeleteRoleDefinition(SPWeb web, XElement item)
        {
            mtr.TraceVerboseMessage("Starting DeleteRoleDefinition");
            if (web == null) { throw new ArgumentNullException("web", "Cannot be null"); }
            if (item == null) { return; }

            try
            {
                if (!web.HasUniqueRoleAssignments)
                {
                    mtr.TraceVerboseMessage("This web inherits permissions, exiting method.");
                    return;
                }

                if (item.Attribute("Name") != null)
                {
                    string name = item.Attribute("Name").Value;
                    web.RoleDefinitions.Delete(name);
                }
                web.Update();
            }
            catch (Exception e)
            {
                mtr.TraceError("Error in DeleteRoleDefinition", e);
            }
        }

        /// <summary>
        /// Creates the web's default associated groups through SPWeb.CreateDefaultAssociatedGroups,
        /// passing two logins and a group name seed from the element. Only webs with unique role
        /// assignments are changed. Either login may be the keyword sitecollectionadministrator, in
        /// any case, which takes a login from the site administrators instead.
        /// </summary>
        public static void CreateDefaultAssociatedGroups(SPWeb web, XElement item)
        {
            mtr.TraceVerboseMessage("Starting CreateDefaultAssociatedGroups");
            if (web == null) { throw new ArgumentNullException("web", "Cannot be null"); }
            if (item == null) { return; }

            try
            {
                if (!web.HasUniqueRoleAssignments)
                {
                    mtr.TraceVerboseMessage("This web inherits permissions, exiting method.");
                    return;
                }

                if (item != null)
                {
                    // Both userlogin and userlogin2 must be present; otherwise no groups are
                    // created, though the web is still updated.
                    if (item.Attribute("userlogin") != null
                        && item.Attribute("userlogin2") != null)
                    {
                        string userLogin = string.Empty;
                        string userLogin2 = string.Empty;

                        if (item.Attribute("userlogin").Value.ToLower().Equals("sitecollectionadministrator"))
                        {
                            SPUserCollection users = web.SiteAdministrators;
                            foreach (SPUser user in users)
                            {
                                if (user.IsSiteAdmin)
                                {
                                    // With no site administrator found, userLogin stays empty.
                                    userLogin = user.LoginName;
                                    break;
                                }
                            }
                        }
                        else
                            userLogin = item.Attribute("userlogin").Value;

                        if (item.Attribute("userlogin2").Value.ToLower().Equals("sitecollectionadministrator"))
                        {
                            SPUserCollection users = web.SiteAdministrators;
                            foreach (SPUser user in users)
                            {
                                // The second login is the first admin that differs from the first
                                // one. With a single administrator it stays empty.
                                if (user.IsSiteAdmin && user.LoginName != userLogin)
                                {
                                    userLogin2 = user.LoginName;
                                    break;
                                }
                            }
                        }
                        else
                            userLogin2 = item.Attribute("userlogin2").Value;

                        string groupNameSeed = string.Empty;
                        // groupNameSeed stays empty when the attribute is absent.
                        if (item.Attribute("groupNameSeed") != null)
                            groupNameSeed = item.Attribute("groupNameSeed").Value;

                        if (web.HasUniqueRoleAssignments)
                        {
                            web.CreateDefaultAssociatedGroups(userLogin, userLogin2, groupNameSeed);
                            web.Properties.Update();
                        }
                        else
                            mtr.TraceVerboseMessage("Cannot create default associated groups on a site inheriting security settings");
                    }

                    web.Update();
                    mtr.TraceVerboseMessage("Completed CreateDefaultAssociatedGroups");
                }
            }
            catch (Exception e)
            {
                mtr.TraceError("There was an error in CreateDefaultAssociatedGroups", e);
            }
        }

        /// <summary>
        /// Creates a site group or updates an existing one. It resolves the owner and default user
        /// from keywords or logins, optionally renames the group, binds it to exactly one role on
        /// the web and sets its membership visibility. Only webs with unique role assignments are
        /// changed, and a null web throws outside the try. Nothing happens without Name; with it,
        /// Role, DefaultUser and Owner must also be present.
        /// </summary>
        public static void CreateSiteGroup(SPWeb web, XElement item)
        {
            mtr.TraceVerboseMessage("Starting CreateSiteGroup");

            if (!web.HasUniqueRoleAssignments)
            {
                mtr.TraceVerboseMessage("This web inherits permissions, exiting method.");
                return;
            }

            try
            {
                if (item.Attribute("Name") != null)
                {
                    mtr.TraceVerboseMessage(string.Format("Starting to CreateSiteGroup {0}", item.Attribute("Name").Value));

                    // The role is resolved before any group change, so an unknown Role stops the
                    // method with nothing created.
                    SPRoleDefinition roleDef = web.RoleDefinitions[item.Attribute("Role").Value];
                    string defaultUser = item.Attribute("DefaultUser").Value;

                    // The keywords sitecollectionadministrator, siteowner and null are compared
                    // case-insensitively. For sitecollectionadministrator the first site admin
                    // found in AllUsers is used, and for null the group is created without a
                    // default user.
                    if (defaultUser.ToLower().Equals("sitecollectionadministrator"))
                    {
                        SPUserCollection users = web.AllUsers;

                        foreach (SPUser user in users)
                        {
                            if (user.IsSiteAdmin)
                            {
                                defaultUser = user.LoginName;
                                mtr.TraceVerboseMessage(string.Format("username set to sitecollectionadministrator: Found loginname: {0}.", defaultUser));
                                break;
                            }
                        }
                    }
                    else if (defaultUser.ToLower().Equals("siteowner"))
                    {
                        // Site.Owner is the site collection's primary owner.
                        defaultUser = web.Site.Owner.LoginName;
                        mtr.TraceVerboseMessage(string.Format("Username set to siteowner: Found a loginname: {0}.", defaultUser));
                    }
                    else if (defaultUser.ToLower().Equals("null"))
                    {
                        defaultUser = string.Empty;
                        mtr.TraceVerboseMessage("username set to null");
                    }

                    string ownerName = item.Attribute("Owner").Value;
                    // Owner accepts the same keywords as DefaultUser except 'null'. Here
                    // sitecollectionadministrator is taken from SiteAdministrators rather than
                    // AllUsers.
                    if (ownerName.ToLower().Equals("sitecollectionadministrator"))
                    {
                        SPUserCollection users = web.SiteAdministrators;
                        foreach (SPUser user in users)
                        {
                            if (user.IsSiteAdmin)
                            {
                                ownerName = user.LoginName;
                                mtr.TraceVerboseMessage(string.Format("ownername set to sitecollectionadministrator: Found a loginname: {0}.", ownerName));
                                break;
                            }
                        }
                    }
                    else if (ownerName.ToLower().Equals("siteowner"))
                    {
                        ownerName = web.Site.Owner.LoginName;
                        mtr.TraceVerboseMessage(string.Format("ownername set to sitecollectionadministrator: Found a loginame: {0}.", ownerName));
                    }

                    string description = string.Empty;
                    if (item.Attribute("Description") != null)
                        description = item.Attribute("Description").Value;

                    string groupName = item.Attribute("Name").Value;

                    if (item.Attribute("AddSiteTitleToNames") != null)
                    {
                        if (Boolean.Parse(item.Attribute("AddSiteTitleToNames").Value))
                        {
                            // For example, a web titled Sales and a Name of Members give the group
                            // name 'Sales Members'.
                            groupName = web.Title + " " + groupName;
                            mtr.TraceVerboseMessage(string.Format("GroupName updated with Sitetitle. New groupname is : {0}.", groupName));
                            // A name without a backslash is treated as a group, so it also gets
                            // the site title prefix. This keeps the owner consistent with groups
                            // created under the same prefixing rule.
                            if (!ownerName.Contains('\\'))
                            {
                                ownerName = web.Title + " " + ownerName;
                                mtr.TraceVerboseMessage(string.Format("Owner is a group and its name updated with site title. New name is: {0}.", ownerName));
                            }
                        }
                    }

                    SPMember owner;

                    // A backslash marks a DOMAIN\login user, which is ensured on the web. Anything
                    // else is looked up as an existing group and throws if it is not found.
                    if (ownerName.Contains('\\'))
                    {
                        // EnsureUser adds the login to the web's users when needed and returns it.
                        owner = web.EnsureUser(ownerName);
                        mtr.TraceVerboseMessage("Owner is a user, and ensured on the web.");
                    }
                    else
                    {
                        owner = web.Groups[ownerName];
                        mtr.TraceVerboseMessage("Owner is a group, and selected from the web.");
                    }
                                       
                    // Existence is tested against the Name attribute in the site groups XML, so
                    // the new and the existing group branches depend on an exact string match.
                    if (!web.SiteGroups.Xml.Contains(string.Format("Name=\"{0}\"", groupName)))
                    {
                        mtr.TraceVerboseMessage("The group does not exist in the Sitegroups xml");
                        // A new group gets the default user as its first member, or no member when
                        // none was given.
                        if (!defaultUser.Equals(string.Empty))
                        {
                            SPUser user = web.EnsureUser(defaultUser);
                            mtr.TraceVerboseMessage(string.Format("Default user: {0}, is not empty and the user is ensured on the web", defaultUser));

                            web.SiteGroups.Add(groupName, owner, user, description);
                            mtr.TraceVerboseMessage(string.Format("Group {0} is added with owner: {1}, user: {2} and description: {3}", groupName, ownerName, defaultUser, description));
                        }
                        else
                        {
                            mtr.TraceVerboseMessage("Default user is empty, adding group without");
                            web.SiteGroups.Add(groupName, owner, null, description);
                            mtr.TraceVerboseMessage(string.Format("Group {0} is added with owner: {1}, user: null and description: {2}", groupName, ownerName, description));
                        }
                    }
                    else
                    {
                        mtr.TraceVerboseMessage("The group already exits, selecting it and updating...");
                        web.SiteGroups[groupName].Owner = owner;
                        mtr.TraceVerboseMessage(string.Format("Group: {0} updated with owner: {1}", groupName, ownerName));

                        if (!defaultUser.Equals(string.Empty))
                        {
                            mtr.TraceVerboseMessage("A default user is provided");
                            SPUser user = web.EnsureUser(defaultUser);
                            mtr.TraceVerboseMessage(string.Format("Default user: {0}, is not empty and the user is ensured on the web", defaultUser));
                            web.SiteGroups[groupName].AddUser(user);
                            mtr.TraceVerboseMessage(string.Format("Default user: {0}, is added to the group", defaultUser));
                        }
                        
                        web.SiteGroups[groupName].Description = description;
                        mtr.TraceVerboseMessage(string.Format("Description updated to: {0}", description));
                        web.SiteGroups[groupName].Update();

                        // AllowMembersEditMembership and the rename below apply only to groups
                        // that already existed; a new group keeps the default setting.
                        if (item.Attribute("AllowMembersEditMembership") != null)
                        {
                            web.SiteGroups[groupName].AllowMembersEditMembership = Boolean.Parse(item.Attribute("AllowMembersEditMembership").Value);
                            mtr.TraceVerboseMessage(string.Format("AllowMembersEditMembership updated to: {0}", Boolean.Parse(item.Attribute("AllowMembersEditMembership").Value)));
                            web.SiteGroups[groupName].Update();
                        }

                        if (item.Attribute("RenameGroupTo") != null)
                        {
                            mtr.TraceVerboseMessage("Rename of group is specified. Starting...");
                            SPGroup rename = web.SiteGroups[groupName];

                            if (item.Attribute("AddSiteTitleToNames") != null)
                            {
                                if (Boolean.Parse(item.Attribute("AddSiteTitleToNames").Value))
                                {
                                    // The rename target gets the same site title prefix rule as
                                    // the original name. groupName is then reused below, so the
                                    // role assignment and the view settings apply to the renamed
                                    // group.
                                    groupName = web.Title + " " + item.Attribute("RenameGroupTo").Value;
                                    mtr.TraceVerboseMessage("Groupname selected is: " + groupName);
                                }
                                else
                                {
                                    groupName = item.Attribute("RenameGroupTo").Value;
                                    mtr.TraceVerboseMessage("Groupname selected is: " + groupName);
                                }
                            }
                            else
                            {
                                groupName = item.Attribute("RenameGroupTo").Value;
                                mtr.TraceVerboseMessage("Groupname selected is: " + groupName);
                            }

                            rename.Name = groupName;
                            mtr.TraceVerboseMessage("Groupname updated to: " + groupName);
                            rename.Update();
                            mtr.TraceVerboseMessage("Group.Update() called");
                        }
                    }

                    mtr.TraceVerboseMessage("Selecting SPPrincipal for group");
                    SPPrincipal principal = web.SiteGroups[groupName];
                    if (web.RoleAssignments.RoleAssignmentExists(principal))
                    {
                        mtr.TraceVerboseMessage("Found a roleassignment for the group");
                        SPRoleAssignment asg = web.RoleAssignments.GetAssignmentByPrincipal(principal);

                        // Existing bindings are cleared, so the group ends up with exactly the one
                        // configured role on this web.
                        asg.RoleDefinitionBindings.RemoveAll();
                        mtr.TraceVerboseMessage("Removed all existing roledefintionbindings");
                        asg.RoleDefinitionBindings.Add(roleDef);
                        mtr.TraceVerboseMessage("RoleDefinitionbinding added");
                        asg.Update();
                        mtr.TraceVerboseMessage("Roleassignment updated");
                    }
                    else
                    {
                        mtr.TraceVerboseMessage("Did not find a roleassignment for the group");
                        mtr.TraceVerboseMessage("Creating new roleassignment for the group");
                        // A new assignment is created with the configured role as its only
                        // binding.
                        SPRoleAssignment newRoleAssignment = new SPRoleAssignment(principal);
                        newRoleAssignment.RoleDefinitionBindings.Add(roleDef);
                        mtr.TraceVerboseMessage("RoleDefinitionbinding added");
                        web.RoleAssignments.Add(newRoleAssignment);
                        mtr.TraceVerboseMessage("Roleassignment added");
                    }

                    // This flag applies to new and existing groups alike and has its own catch, so
                    // a failure here does not skip the final web update.
                    if (item.Attribute("OnlyAllowMembersViewMembership") != null)
                    {
                        try
                        {
                            SPGroup viewMembership = web.SiteGroups[groupName];
                            mtr.TraceVerboseMessage("Setting OnlyAllowMembersViewMembership for group: " + groupName);
                            viewMembership.OnlyAllowMembersViewMembership = Boolean.Parse(item.Attribute("OnlyAllowMembersViewMembership").Value);
                            viewMembership.Update();
                        }
                        catch (Exception e)
                        {
                            mtr.TraceError("There was an error setting OnlyAllowMembersViewMembership", e);
                        }
                    }
                }
                web.Update();
            }
            catch (Exception e)
            {
                mtr.TraceError("There was an error creating a site group", e);
            }
        }
        /// <summary>
        /// Adds a site collection policy from the PolicyManifest child when no policy with the
        /// given Id exists yet. Unlike the content type policy methods, it works on the site and
        /// does not check the web's permissions. A null site throws, a null item returns, and an
        /// element without Id does nothing.
        /// </summary>
        public static void CreateSiteCollectionInformationManagementPolicies(SPSite site, XElement item)
        {
            mtr.TraceVerboseMessage("Starting CreateSiteCollectionInformationManagementPolicies");

            if (site == null) { throw new ArgumentNullException("site", "Cannot be null"); }
            if (item == null) { return; }

            try
            {
                if (item.Attribute("Id") != null)
                {
                    string id = item.Attribute("Id").Value;
                    // The manifest is the first child node of the PolicyManifest element,
                    // serialized as XML. It is validated before being added, and a policy whose Id
                    // already exists is left unchanged.
                    string manifest = item.Element(item.Name.Namespace + "PolicyManifest").FirstNode.ToString();

                    PolicyCatalog pc = new PolicyCatalog(site);
                    // The catalog is indexed by the policy id; null means no policy with that id
                    // exists yet.
                    Policy policy = pc.PolicyList[id];
                    if (policy == null)
                    {
                        mtr.TraceVerboseMessage("Creating policy " + id);
                        Policy.ValidateManifest(manifest);
                        PolicyCollection.Add(site, manifest);
                    }
                    else
                    {
                        mtr.TraceVerboseMessage("Policy " + id + " already exists");
                    }
                }
            }
            catch (Exception e)
            {
                mtr.TraceError("Error in CreateSiteCollectionInformationManagementPolicies. Check your configuration file.", e);
            }
        }
        /// <summary>
        /// Gives one content type of this web a new policy. Its name, description and statement
        /// come from attributes, and its items come from the PolicyItems children. A null web
        /// throws and a null item returns; without ContentTypeId, nothing is done.
        /// </summary>
        public static void CreateContentTypeInformationManagementPolicies(SPWeb web, XElement item)
        {
            mtr.TraceVerboseMessage("Starting CreateContentTypeInformationManagementPolicies");

            if (web == null) { throw new ArgumentNullException("web", "Cannot be null"); }
            if (item == null) { return; }

            try
            {
                // These policy methods act only on webs with unique permissions and return early
                // on webs that inherit them.
                if (!web.HasUniqueRoleAssignments)
                {
                    mtr.TraceVerboseMessage("This web inherits permissions, exiting method.");
                    return;
                }

                if (item.Attribute("ContentTypeId") != null)
                {
                    string id = item.Attribute("ContentTypeId").Value;
                    string name = item.Attribute("Name").Value;
                    string description = item.Attribute("Description").Value;
                    string statement = item.Attribute("Statement").Value;

                    SPContentType contentType = web.ContentTypes[new SPContentTypeId(id)];
                    // Any existing policy is removed, so the content type always ends up with a
                    // new policy built from this configuration.
                    if (Policy.GetPolicy(contentType) != null)
                    {
                        mtr.TraceVerboseMessage("Deleting existing policy for content type " + id);
                        Policy.DeletePolicy(contentType);
                    }

                    mtr.TraceVerboseMessage("Creating policy for content type " + id);
                    // CreatePolicy with a null policy attaches an empty policy, which is read back
                    // on the next line so its fields can be filled in.
                    Policy.CreatePolicy(contentType, null);

                    Policy policy = Policy.GetPolicy(contentType);
                    policy.Name = name;
                    policy.Description = description;
                    policy.Statement = statement;
                    policy.Update();

                    // PolicyItems is required once ContentTypeId is given. Without it, the error
                    // comes after the policy has already been created.
                    var policyItems = item.Element(item.Name.Namespace + "PolicyItems").Elements();
                    foreach (var policyItem in policyItems)
                    {
                        // Each child of PolicyItems is one policy feature, identified by
                        // FeatureId.
                        string featureId = policyItem.Attribute("FeatureId").Value;
                        mtr.TraceVerboseMessage("Adding policy feature " + featureId);
                        // A policy item without CustomData, or with an empty CustomData element,
                        // is added with null custom data.
                        string customData = policyItem.Element(item.Name.Namespace + "CustomData") != null && policyItem.Element(item.Name.Namespace + "CustomData").FirstNode != null ?
                            policyItem.Element(item.Name.Namespace + "CustomData").FirstNode.ToString() : null;
                        policy.Items.Add(featureId, customData);
                    }
                }
            }
            catch (Exception e)
            {
                mtr.TraceError("Error in CreateContentTypeInformationManagementPolicies. Check your configuration file.", e);
            }
        }
        /// <summary>
        /// Links an existing site collection policy, found by PolicyId, to a content type of this
        /// web. Both ContentTypeId and PolicyId must be present. A web that inherits permissions is
        /// skipped, and a policy that does not exist is only traced. Failures are logged.
        /// </summary>
        public static void AddSiteCollectionInformationManagementPolicyContentTypeAssociations(SPSite site, SPWeb web, XElement item)
        {
            mtr.TraceVerboseMessage("Starting AddSiteCollectionInformationManagementPolicyContentTypeAssociations");

            try
            {
                if (!web.HasUniqueRoleAssignments)
                {
                    mtr.TraceVerboseMessage("This web inherits permissions, exiting method.");
                    return;
                }

                if (item.Attribute("ContentTypeId") != null &&
                    item.Attribute("PolicyId") != null)
                {
                    string contentTypeId = item.Attribute("ContentTypeId").Value;
                    string policyId = item.Attribute("PolicyId").Value;

                    PolicyCatalog pc = new PolicyCatalog(site);
                    Policy policy = pc.PolicyList[policyId];

                    if (policy == null)
                    {
                        mtr.TraceVerboseMessage("Site collection policy " + policyId + " doesn't exist. Unable to associate with content type " + contentTypeId);
                    }
                    else
                    {
                        SPContentType contentType = web.ContentTypes[new SPContentTypeId(contentTypeId)];
                        Policy existingPolicy = Policy.GetPolicy(contentType);
                        if (existingPolicy != null)
                        {
                            mtr.TraceVerboseMessage("Deleting existing policy " + existingPolicy.Id + " for content type " + contentTypeId);
                            Policy.DeletePolicy(contentType);
                        }
                        mtr.TraceVerboseMessage("Associating policy " + policyId + " with content type " + contentTypeId);
                        // The content type gets the site collection policy named by PolicyId in
                        // place of any policy it had before.
                        Policy.CreatePolicy(contentType, policy);
                    }
                }
            }
            catch (Exception e)
            {
                mtr.TraceError("Error in AddSiteCollectionInformationManagementPolicyContentTypeAssociations. Check your configuration file.", e);
            }
        }

        /// <summary>
        /// Adds the semicolon-separated Users to the site group named by GroupName. Entries with a
        /// backslash are treated as logins and ensured on the web; other entries must name an
        /// existing site group. If no group with that exact name exists and GroupName is
        /// sitecollectionadministrators in any case, the listed users replace the site collection
        /// administrators instead.
        /// </summary>
        public static void AddUserToGroup(SPWeb web, XElement item)
        {
            mtr.TraceVerboseMessage("Starting AddUserToGroup()");
            if (web == null) { throw new ArgumentNullException("web", "Cannot be null"); }
            if (item == null) { return; }

            try
            {
                if (item.Attribute("GroupName") != null)
                {
                    string groupname = item.Attribute("GroupName").Value;
                    // Checking for the group's name in the SiteGroups XML avoids the exception an
                    // indexer lookup would throw when the group is missing. The name must match
                    // exactly, including case and any XML escaping.
                    if (web.SiteGroups.Xml.Contains(string.Format("Name=\"{0}\"", groupname)))
                    {
                        string[] users = item.Attribute("Users").Value.Split(';');
                        foreach (string user in users)
                        {
                            try
                            {
                                if (user.Contains('\\'))
                                    web.SiteGroups[groupname].AddUser(web.EnsureUser(user));
                                else if (web.SiteGroups.Xml.Contains(string.Format("Name=\"{0}\"", user)))
                                {
                                    SPMember gr = web.Groups[user];
                                    web.SiteGroups[groupname].AddUser(user, "", "", "");
                                }
                                else
                                    mtr.TraceVerboseMessage(string.Format("Could not add user {0} to the group {1}", user, groupname));
                            }
                            catch (Exception e)
                            {
                                mtr.TraceError(string.Format("Could not add user {0} to the group {1}", user, groupname), e);
                            }
                        }
                    }
                    else if (groupname.ToLower() == "sitecollectionadministrators")
                    {
                        // Same replacement scheme as in SetSiteCollectionAdministrators, except
                        // that these logins are not lowercased. Remove then only matches when the
                        // case in the configuration equals the stored login.
                        List<string> oldSCAs = new List<string>();
                        // The current administrators are recorded first. Those not named in Users
                        // lose administrator rights at the end.
                        foreach (SPUser user in web.SiteAdministrators)
                        {
                            oldSCAs.Add(user.LoginName);
                        }

                        string[] users = item.Attribute("Users").Value.Split(';');
                        foreach (string user in users)
                        {
                            try
                            {
                                if (user.Contains('\\'))
                                {
                                    SPUser me = web.EnsureUser(user);
                                    me.IsSiteAdmin = true;
                                    me.Update();
                                    oldSCAs.Remove(user);
                                    mtr.TraceVerboseMessage(string.Format("Added user {0} to the group {1}", user, groupname));
                                }
                                else if (web.SiteGroups.Xml.Contains(string.Format("Name=\"{0}\"", user)))
                                {
                                    // An entry without a backslash that names an existing group is
                                    // added through SiteAdministrators.Add, with empty email, name
                                    // and notes.
                                    web.SiteAdministrators.Add(user, "", "", "");
                                    mtr.TraceVerboseMessage(string.Format("Added group {0} to the group {1}", user, groupname));
                                }
                                else
                                    mtr.TraceVerboseMessage(string.Format("Could not add user {0} to the group {1}", user, groupname));
                                
                            }
                            catch (Exception e)
                            {
                                mtr.TraceError(string.Format("Could not add user {0} to the group {1}", user, groupname), e);
                            }
                        }

                        foreach (string user in oldSCAs)
                        {
                            // This loop has no per-user catch, so the first failure ends the
                            // remaining removals and is logged by the outer catch.
                            SPUser spUser = web.AllUsers[user];
                            spUser.IsSiteAdmin = false;
                            spUser.Update();
                            mtr.TraceVerboseMessage(string.Format("Removed user {0} from the group {1}", user, groupname));
                        }
                    }
                    else
                        mtr.TraceVerboseMessage(string.Format("Cannot find {0} group, hence not adding any user(s) to this group", groupname));
                }
            }
            catch (Exception e) 
	        { 
                mtr.TraceError("An error occured in AddUserToGroup", e);
	        }
        }
        /// <summary>
        /// Makes the semicolon-separated logins in Users the site collection administrators,
        /// optionally taking Users from the override section. Only entries with a backslash are
        /// granted rights; other entries are traced and skipped. A null web throws, a null item
        /// returns, and a web that inherits permissions is left unchanged.
        /// </summary>
        internal static void SetSiteCollectionAdministrators(SPWeb web, XElement item, XElement webConfigOverrideSection)
        {
            mtr.TraceVerboseMessage("Starting SetSiteCollectionAdministrators");

            if (web == null) { throw new ArgumentNullException("web", "Cannot be null"); }
            if (item == null) { return; }

            if (!web.HasUniqueRoleAssignments)
            {
                mtr.TraceVerboseMessage("This web inherits permissions, exiting method.");
                return; 
            }
            

            if (item != null)
            {
                
                // When the override is allowed, the Users attribute may come from a
                // SetSiteCollectionAdministrators element in the override section instead. If that
                // section has no such element, the site configuration is kept.
                if (item.Attribute("AllowWebConfigOverride") != null && Boolean.Parse(item.Attribute("AllowWebConfigOverride").Value))
                {
                    item = GetSiteCollectionAdministrators(item, webConfigOverrideSection);
                }

                try
                {
                    // Starts from every current site collection administrator. Each listed user
                    // who is processed successfully is taken off this list, and whoever remains
                    // afterwards loses administrator rights. A run therefore replaces the whole
                    // administrator set.
                    List<string> oldSCAs = new List<string>();
                    foreach (SPUser user in web.SiteAdministrators)
                    {
                        oldSCAs.Add(user.LoginName.ToLower());
                    }

                    // The user list is lowercased, and so are the logins above, so that Remove
                    // matches regardless of case. The match still relies on the login names being
                    // written the same way.
                    string[] users = item.Attribute("Users").Value.ToLower().Split(';');
                    foreach (string user in users)
                    {
                        try
                        {
                            if (user.Contains('\\'))
                            {
                                SPUser me = web.EnsureUser(user);
                                me.IsSiteAdmin = true;
                                me.Update();
                                mtr.TraceVerboseMessage(string.Format("Added user {0} to the Site Collection Administrators group.", user));
                                oldSCAs.Remove(user);
                                mtr.TraceVerboseMessage(string.Format("Removed user {0} from the list of user to remove from the sitecollectionadministrators group.", user));
                            }
                            else
                                mtr.TraceVerboseMessage(string.Format("Could not add user/group {0} to the Site Collection Administrators group. Either domain name is missing, or the group doesn't exist in the site. No domain specified.", user));
                        }
                        catch (Exception e)
                        {
                            mtr.TraceError(string.Format("Could not add user/group {0} to the Site Collection Administrators group", user), e);
                        }
                    }

                    // For example, take administrators domain\a and domain\b with Users
                    // 'DOMAIN\A'. domain\a is removed from this list and keeps its rights, while
                    // domain\b loses them and is removed from the site users.
                    foreach (string user in oldSCAs)
                    {
                        SPUser spUser = web.AllUsers[user];
                        spUser.IsSiteAdmin = false;
                        spUser.Update();
                        // Former administrators are also removed from the site users, not just
                        // demoted.
                        web.SiteUsers.Remove(user);
                        // web.Update runs once for each removed user. A failure in this loop ends
                        // the remaining removals and is logged.
                        web.Update();
                        mtr.TraceVerboseMessage(string.Format("Removed user {0} from the Site Collection Administrators group, and the site.", user));
                    }
                }
                catch (Exception e)
                {
                    mtr.TraceError("An error occured in SetSiteCollectionAdministrators", e);
                }
            }
        }

        /// <summary>
        /// Chooses the element whose Users attribute the caller will read. A null site element
        /// gives null. The first override element is used when the site element allows overrides
        /// and the section supplies one; otherwise the site element itself is returned.
        /// </summary>
        private static XElement GetSiteCollectionAdministrators(XElement siteConfigSiteCollectionAdministratorsItem,
            XElement overrideConfigSiteCollectionAdministratorsItem)
        {
            mtr.TraceVerboseMessage("Starting GetSetSiteCollectionAdministrators (XElement siteConfigSiteCollectionAdministratorsItem, XElement overrideConfigSiteCollectionAdministratorsItem)");

            if (siteConfigSiteCollectionAdministratorsItem != null)
            {
                // Get web.config Override - if present
                mtr.TraceVerboseMessage("Checking if webconfigattributeOverride attribute is set to true");
                if (siteConfigSiteCollectionAdministratorsItem.Attribute("AllowWebConfigOverride") != null && Boolean.Parse(siteConfigSiteCollectionAdministratorsItem.Attribute("AllowWebConfigOverride").Value))
                {
                    mtr.TraceVerboseMessage("OK: webconfigattributeOverride = 'true'");

                    // maybe overriden
                    overrideConfigSiteCollectionAdministratorsItem = GetSetSiteCollectionAdministrators(overrideConfigSiteCollectionAdministratorsItem);
                    // The override element wins when present; otherwise the site configuration
                    // element is used.
                    return overrideConfigSiteCollectionAdministratorsItem != null ? overrideConfigSiteCollectionAdministratorsItem : siteConfigSiteCollectionAdministratorsItem;
                }
                else
                {
                    return siteConfigSiteCollectionAdministratorsItem;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the first un-namespaced SetSiteCollectionAdministrators child of the override
        /// section, or null for a null section or when there is none.
        /// </summary>
        private static XElement GetSetSiteCollectionAdministrators(XElement section)
        {
            mtr.TraceVerboseMessage("Starting GetSetSiteCollectionAdministrators(XElement section)");

            mtr.TraceVerboseMessage("Creating empty Xelement");

            XElement administratorsItem = null;
            try
            {
                
                if (section != null)
                {
                    mtr.TraceVerboseMessage("Using linq to select items from the ovveridesection - if present");
                    var administratorsItems = section.Elements("SetSiteCollectionAdministrators");
                    mtr.TraceVerboseMessage("It is only allowed with one overrideitem, so selecting the FirstOrDefault.");
                    // Only the first SetSiteCollectionAdministrators element in the override
                    // section is used.
                    administratorsItem = administratorsItems.FirstOrDefault();
                }
            }
            catch (Exception e)
            {
                mtr.TraceError("An error occured in GetSiteCollectionAdministrators(XElement setion)", e);
            }
            mtr.TraceVerboseMessage("Returning override item");
            return administratorsItem;
        }

    }

}
