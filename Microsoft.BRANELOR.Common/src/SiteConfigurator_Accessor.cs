/*
 * A test-side accessor that reaches the private members of the SiteConfigurator class through the
 * PrivateType and PrivateObject reflection helpers from the unit testing library. The static
 * constructor resolves the private type once and shares it. Each instance wraps one target object,
 * supplied through the constructor or AttachShadow, and each shadowed property and method forwards
 * by name to m_privateObject. Methods fill parallel arrays of parameter types and values, then
 * call Invoke, which picks the private overload by those types and runs it on the wrapped object.
 * Collections of NavigationItem and ChildNavigationItem are unwrapped to their targets on the way
 * in and rewrapped in accessors on the way out.
 */
namespace Microsoft.BRANELOR.Common
{
    using Microsoft.BRANELOR.Diagnostic;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Diagnostics;
    using System.Reflection;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Microsoft.SharePoint.Navigation;
    using Microsoft.SharePoint.Utilities;
    using Microsoft.SharePoint.WebPartPages;
    using System.Xml.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
    
    
    /// <summary>
    /// The attribute carries the full name of the shadowed class, the same name the static
    /// constructor passes to PrivateType, so the two strings must be changed together.
    /// </summary>
    [Shadowing("Microsoft.MCS.Common.SiteConfigurator")]
    public class SiteConfigurator_Accessor : BaseShadow
    {
        
        /// <summary>
        /// This holds the reflection handle to the private SiteConfigurator type. It is shared by
        /// all instances and set once by the static constructor.
        /// </summary>
        protected static PrivateType m_privateType;
        
        /// <summary>
        /// The runtime runs this once, before the first access to any static or instance member of
        /// this class, so m_privateType is set before AttachShadow or ShadowedType can read it.
        /// </summary>
        static SiteConfigurator_Accessor()
        {
            // The type is loaded by its full strong name, so changing the assembly's name,
            // version, culture or key breaks every member of this class. It fails in the static
            // constructor, on first use, and not at build time.
            m_privateType = new PrivateType("Microsoft.MCS.SiteConfigurator, Version=1.0.0.0, Culture=neutral, PublicKeyToken=4d009ee268a83a6d", "Microsoft.MCS.Common.SiteConfigurator");
        }
        
        /// <summary>
        /// The caller supplies a PrivateObject that already wraps the target. The base class keeps
        /// it, and every forwarding member below reaches the target only through m_privateObject.
        /// </summary>
        public SiteConfigurator_Accessor(PrivateObject a) : 
                base(a)
        {
        }
        
        /// <summary>
        /// This returns the same shared handle the static constructor built, so a caller can reach
        /// static private members or build its own PrivateObject for the shadowed type without
        /// loading the assembly again.
        /// </summary>
        public static PrivateType ShadowedType
        {
            get
            {
                return m_privateType;
            }
        }
        
        /// <summary>
        /// Passing m_privateType makes PrivateObject look up members on the shadowed class by name.
        /// Two calls with the same object give two accessors over one target, so a field written
        /// through either is seen by both.
        /// </summary>
        public static SiteConfigurator_Accessor AttachShadow(object a)
        {
            // This wraps an existing SiteConfigurator instance so tests can reach its private
            // members. The object must be of the shadowed type.
            return new SiteConfigurator_Accessor(new PrivateObject(a, m_privateType));
        }
        
        /// <summary>
        /// The attribute and the strings passed to GetField and SetField all name the same private
        /// field, so a rename on the shadowed class means changing all three together.
        /// </summary>
        [Shadowing("siteUrl")]
        public string siteUrl
        {
            get
            {
                // Fields are read by name through reflection. Renaming the private field only
                // fails when a test runs. The cast throws if the field holds another type.
                return (string)(m_privateObject.GetField("siteUrl"));
            }
            set
            {
                // SetField writes straight into the wrapped instance, so any forwarded method that
                // later reads this field on the same object sees the new value. The value is
                // stored as given, null included.
                m_privateObject.SetField("siteUrl", value);
            }
        }
        
        [Shadowing("siteConfigurations")]
        public System.Xml.Linq.XElement siteConfigurations
        {
            get
            {
                // The cast requires the private field to hold an XElement or null.
                return (System.Xml.Linq.XElement)(m_privateObject.GetField("siteConfigurations"));
            }
            set
            {
                // The XElement reference itself is stored, not a copy, so later edits a test makes
                // to that same element are visible to the wrapped object.
                m_privateObject.SetField("siteConfigurations", value);
            }
        }
        
        [Shadowing("siteName")]
        public string siteName
        {
            get
            {
                // A field that was never assigned reads back as null, which the string cast lets
                // through.
                return (string)(m_privateObject.GetField("siteName"));
            }
            set
            {
                m_privateObject.SetField("siteName", value);
            }
        }

        [Shadowing("tSwitch")]
        public System.Diagnostics.TraceSwitch tSwitch
        {
            get
            {
            	// The cast requires the private field to hold a TraceSwitch or null.
            	return (TraceSwitch)(m_privateObject.GetField("tSwitch"));
            }
            set 
            {
            	// Assigning a different TraceSwitch here changes the switch the wrapped object
            	// holds for every later forwarded call on that same instance.
            	m_privateObject.SetField("tSwitch", value);
            }
        }

        [Shadowing("mtr")]
        public Microsoft.BRANELOR.Diagnostic.TraceLogger mtr
        {
            get 
            {
            	// The cast requires the private field to hold a TraceLogger or null.
            	return (TraceLogger)(m_privateObject.GetField("mtr"));
            }
            set 
            {
            	// A test can put its own TraceLogger here before calling a forwarded method, and
            	// that method then runs with the logger the test supplied.
            	m_privateObject.SetField("mtr", value);
            }
        }
        
        /// <summary>
        /// The part of the attribute name after the at sign matches the number of parameters passed
        /// on, zero here. The same pattern holds for every forwarded method below.
        /// </summary>
        [Shadowing("Run@0")]
        public void Run()
        {
            // Empty type and value arrays select the parameterless overload of Run.
            Type[] paramTypes = new Type[0];
            object[] paramValues = new object[0];
            // Run returns nothing through this wrapper. Its effects can only be checked afterward,
            // for example through the field properties above.
            m_privateObject.Invoke("Run", paramTypes, paramValues);
        }

        /// <summary>
        /// RunCleanUp goes to the same wrapped instance as Run, so field values set before Run, or
        /// changed by it, are still in place when this runs.
        /// </summary>
        [Shadowing("RunCleanUp@0")]
        public void RunCleanUp()
        {
            Type[] paramTypes = new Type[0];
            object[] paramValues = new object[0];
            m_privateObject.Invoke("RunCleanUp", paramTypes, paramValues);
        }

        [Shadowing("traceError@2")]
        public void traceError(string message, Exception ex)
        {
            // Types and values must stay in the same order as the private method's parameters. The
            // types pick the overload even when a value is null.
            Type[] paramTypes = new Type[2];
            object[] paramValues = new object[2];
            paramTypes[0] = typeof(string);
            paramTypes[1] = typeof(Exception);
            paramValues[0] = ((object)(message));
            paramValues[1] = ((object)(ex));
            m_privateObject.Invoke("traceError", paramTypes, paramValues);
        }

        [Shadowing("traceVerboseMessage@1")]
        public void traceVerboseMessage(string message)
        {
            // One entry in each array matches the one-parameter overload named by the @1 suffix.
            Type[] paramTypes = new Type[1];
            object[] paramValues = new object[1];
            paramTypes[0] = typeof(string);
            paramValues[0] = ((object)(message));
            m_privateObject.Invoke("traceVerboseMessage", paramTypes, paramValues);
        }


        [Shadowing("setTraceLevel@1")]
        public void setTraceLevel(string traceLevel)
        {
            // This wrapper does no parsing or checking of the level. The text reaches the private
            // method exactly as given, null included.
            Type[] paramTypes = new Type[1];
            object[] paramValues = new object[1];
            paramTypes[0] = typeof(string);
            paramValues[0] = ((object)(traceLevel));
            m_privateObject.Invoke("setTraceLevel", paramTypes, paramValues);
        }

        /// <summary>
        /// Each method below that takes only an SPWeb follows this shape: one SPWeb type entry and
        /// the caller's own web object passed by reference. Changes the private method makes to
        /// that SPWeb are therefore visible to the test afterward.
        /// </summary>
        [Shadowing("SetMasterUrlProperty@1")]
        public void SetMasterUrlProperty(SPWeb web)
        {
            Type[] paramTypes = new Type[1];
            object[] paramValues = new object[1];
            paramTypes[0] = typeof(Microsoft.SharePoint.SPWeb);
            paramValues[0] = ((object)(web));
            m_privateObject.Invoke("SetMasterUrlProperty", paramTypes, paramValues);
        }
        
        [Shadowing("SetAlternateCssUrlProperty@1")]
        public void SetAlternateCssUrlProperty(SPWeb web)
        {
            Type[] paramTypes = new Type[1];
            object[] paramValues = new object[1];
            paramTypes[0] = typeof(Microsoft.SharePoint.SPWeb);
            paramValues[0] = ((object)(web));
            m_privateObject.Invoke("SetAlternateCssUrlProperty", paramTypes, paramValues);
        }

        [Shadowing("SetSiteLogoUrlProperty@1")]
        public void SetSiteLogoUrlProperty(SPWeb web)
        {
            Type[] paramTypes = new Type[1];
            object[] paramValues = new object[1];
            paramTypes[0] = typeof(Microsoft.SharePoint.SPWeb);
            paramValues[0] = ((object)(web));
            m_privateObject.Invoke("SetSiteLogoUrlProperty", paramTypes, paramValues);
        }

        [Shadowing("SetRegionalSettings@1")]
        public void SetRegionalSettings(SPWeb web)
        {
            Type[] paramTypes = new Type[1];
            object[] paramValues = new object[1];
            paramTypes[0] = typeof(Microsoft.SharePoint.SPWeb);
            paramValues[0] = ((object)(web));
            m_privateObject.Invoke("SetRegionalSettings", paramTypes, paramValues);
        }

        [Shadowing("SetRoleInheritance@1")]
        public void SetRoleInheritance(SPWeb web)
        {
            Type[] paramTypes = new Type[1];
            object[] paramValues = new object[1];
            paramTypes[0] = typeof(Microsoft.SharePoint.SPWeb);
            paramValues[0] = ((object)(web));
            m_privateObject.Invoke("SetRoleInheritance", paramTypes, paramValues);
        }

        /// <summary>
        /// This returns whatever string the private method produces for propertyName, with no
        /// conversion or default applied here.
        /// </summary>
        [Shadowing("GetSiteProperty@1")]
        public string GetSiteProperty(string propertyName)
        {
            Type[] paramTypes = new Type[1];
            object[] paramValues = new object[1];
            paramTypes[0] = typeof(string);
            paramValues[0] = ((object)(propertyName));
            // A null return passes through the string cast unchanged. Any other non-string result
            // would throw.
            string ret = ((string)(m_privateObject.Invoke("GetSiteProperty", paramTypes, paramValues)));
            return ret;
        }

        /// <summary>
        /// Adding and deleting top navigation links are separate private calls. This wrapper keeps
        /// no state between them, so a test must pair them itself.
        /// </summary>
        [Shadowing("AddTopNavigationLinks@1")]
        public void AddTopNavigationLinks(SPWeb web)
        {
            Type[] paramTypes = new Type[1];
            object[] paramValues = new object[1];
            paramTypes[0] = typeof(Microsoft.SharePoint.SPWeb);
            paramValues[0] = ((object)(web));
            m_privateObject.Invoke("AddTopNavigationLinks", paramTypes, paramValues);
        }

        [Shadowing("DeleteTopNavigationLinks@1")]
        public void DeleteTopNavigationLinks(SPWeb web)
        {
            Type[] paramTypes = new Type[1];
            object[] paramValues = new object[1];
            paramTypes[0] = typeof(Microsoft.SharePoint.SPWeb);
            paramValues[0] = ((object)(web));
            m_privateObject.Invoke("DeleteTopNavigationLinks", paramTypes, paramValues);
        }
        
        /// <summary>
        /// The shadows passed in are not changed. Only their Target objects cross into the private
        /// method.
        /// </summary>
        [Shadowing("AddQuickLaunchHeadings@2")]
        public void AddQuickLaunchHeadings(SPWeb web, IEnumerable<NavigationItem_Accessor> headingItems)
        {
            Type[] paramTypes = new Type[2];
            object[] paramValues = new object[2];
            paramTypes[0] = typeof(Microsoft.SharePoint.SPWeb);
            // The declared parameter type picks the overload. It must match the private method's
            // signature exactly, or Invoke finds no method and throws at run time.
            paramTypes[1] = typeof(System.Collections.Generic.IEnumerable<NavigationItem>);
            paramValues[0] = ((object)(web));
            // Each accessor wrapper is unwrapped to its Target, so the private method receives the
            // underlying objects and not the test-side shadows. A null collection is passed as it
            // is.
            paramValues[1] = ((headingItems == null) ? null : ((object)(headingItems.Select(item => (NavigationItem)(item.Target)).ToList())));
            // By this point ToList has already run every Target cast, so a shadow whose Target is
            // not a NavigationItem throws an invalid cast here, before Invoke is reached.
            m_privateObject.Invoke("AddQuickLaunchHeadings", paramTypes, paramValues);
        }

        /// <summary>
        /// With no arguments, the result depends only on the wrapped instance and the fields it
        /// holds when the call is made.
        /// </summary>
        [Shadowing("GetQuickLaunchHeadings@0")]
        public IEnumerable<NavigationItem_Accessor> GetQuickLaunchHeadings()
        {
            Type[] paramTypes = new Type[0];
            object[] paramValues = new object[0];
            // ret is the raw object returned by the private method. It stays typed as object until
            // the cast in the return statement.
            object ret = m_privateObject.Invoke("GetQuickLaunchHeadings", paramTypes, paramValues);
            // retType is an interface type, and an interface never derives from BaseShadow. So the
            // AttachShadow branch is not taken, and each returned item is wrapped in its accessor
            // below instead.
            System.Type retType = typeof(IEnumerable<NavigationItem>);
            if (retType.IsSubclassOf(typeof(BaseShadow))) {
                MethodInfo attachShadowMethod = retType.GetMethod("AttachShadow");
                object[] attachShadowArgs = new object[] {ret};
                ret = attachShadowMethod.Invoke(null, attachShadowArgs);
            }
            // Example: three NavigationItem results become a new list of three
            // NavigationItem_Accessor wrappers, each over the same underlying object. An empty
            // sequence gives an empty list, and a null result stays null. ToList builds the list
            // at once, so later changes to the private collection do not alter it.
            return ((ret == null) ? null : ((IEnumerable<NavigationItem>)(ret)).Select(item => NavigationItem_Accessor.AttachShadow(item)).ToList());
        }

        [Shadowing("DeleteQuickLaunchHeadings@1")]
        public void DeleteQuickLaunchHeadings(SPWeb web)
        {
            Type[] paramTypes = new Type[1];
            object[] paramValues = new object[1];
            paramTypes[0] = typeof(Microsoft.SharePoint.SPWeb);
            paramValues[0] = ((object)(web));
            m_privateObject.Invoke("DeleteQuickLaunchHeadings", paramTypes, paramValues);
        }

        /// <summary>
        /// This mirrors AddQuickLaunchHeadings for ChildNavigationItem. The unwrap rules on the way
        /// in and the rewrap rules on the way out are the same.
        /// </summary>
        [Shadowing("AddQuickLaunchLinks@2")]
        public void AddQuickLaunchLinks(SPWeb web, IEnumerable<ChildNavigationItem_Accessor> items)
        {
            Type[] paramTypes = new Type[2];
            object[] paramValues = new object[2];
            paramTypes[0] = typeof(Microsoft.SharePoint.SPWeb);
            // This must match the private method's declared parameter type exactly, or the
            // overload lookup fails.
            paramTypes[1] = typeof(System.Collections.Generic.IEnumerable<ChildNavigationItem>);
            paramValues[0] = ((object)(web));
            // This unwraps each shadow to its Target so the private method sees the real objects.
            // A null collection is passed as it is.
            paramValues[1] = ((items == null) ? null : ((object)(items.Select(item => (ChildNavigationItem)(item.Target)).ToList())));
            // As with the headings, ToList has already run every Target cast, so a shadow over the
            // wrong type throws here before the private method is called.
            m_privateObject.Invoke("AddQuickLaunchLinks", paramTypes, paramValues);
        }

        [Shadowing("GetQuickLaunchLinks@0")]
        public IEnumerable<ChildNavigationItem_Accessor> GetQuickLaunchLinks()
        {
            Type[] paramTypes = new Type[0];
            object[] paramValues = new object[0];
            object ret = m_privateObject.Invoke("GetQuickLaunchLinks", paramTypes, paramValues);
            // The same rule applies here: the interface type never passes IsSubclassOf, so each
            // returned item is wrapped in its accessor below.
            System.Type retType = typeof(IEnumerable<ChildNavigationItem>);
            if (retType.IsSubclassOf(typeof(BaseShadow))) {
                MethodInfo attachShadowMethod = retType.GetMethod("AttachShadow");
                object[] attachShadowArgs = new object[] {ret};
                ret = attachShadowMethod.Invoke(null, attachShadowArgs);
            }
            // A null result stays null. Otherwise each item gets its own new
            // ChildNavigationItem_Accessor, and the finished list holds as many wrappers as the
            // private method returned items.
            return ((ret == null) ? null : ((IEnumerable<ChildNavigationItem>)(ret)).Select(item => ChildNavigationItem_Accessor.AttachShadow(item)).ToList());
        }
        
        [Shadowing("UpdateNodeProperty@3")]
        public void UpdateNodeProperty(SPNavigationNode node, string propertyName, object value)
        {
            // There are three entries, for the node, the property name and the value, in the
            // private method's parameter order.
            Type[] paramTypes = new Type[3];
            object[] paramValues = new object[3];
            paramTypes[0] = typeof(Microsoft.SharePoint.Navigation.SPNavigationNode);
            paramTypes[1] = typeof(string);
            // The third parameter is declared as object, so any value type is boxed and passed as
            // is.
            paramTypes[2] = typeof(object);
            paramValues[0] = ((object)(node));
            paramValues[1] = ((object)(propertyName));
            // value is typed object, so a shadow passed here would otherwise reach the private
            // method as the wrapper itself. Unwrapping keeps it the real instance.
            paramValues[2] = ((value is BaseShadow) ? ((object)(((BaseShadow)((object)(value))).Target)) : ((object)(value)));
            m_privateObject.Invoke("UpdateNodeProperty", paramTypes, paramValues);
        }

        /// <summary>
        /// The collection and the title go in this order, matching the private signature, and the
        /// node comes back by reference.
        /// </summary>
        [Shadowing("GetNodeByTitle@2")]
        public SPNavigationNode GetNodeByTitle(SPNavigationNodeCollection nodes, string title)
        {
            Type[] paramTypes = new Type[2];
            object[] paramValues = new object[2];
            paramTypes[0] = typeof(Microsoft.SharePoint.Navigation.SPNavigationNodeCollection);
            paramTypes[1] = typeof(string);
            paramValues[0] = ((object)(nodes));
            paramValues[1] = ((object)(title));
            // The cast lets null through, so a title with no matching node reaches the caller as
            // null if the private method returns one.
            SPNavigationNode ret = ((SPNavigationNode)(m_privateObject.Invoke("GetNodeByTitle", paramTypes, paramValues)));
            return ret;
        }

        [Shadowing("GetUrlParameters@1")]
        public string GetUrlParameters(string link)
        {
            // link is passed as given. The string the private method returns comes back through
            // the cast, and a null result stays null.
            Type[] paramTypes = new Type[1];
            object[] paramValues = new object[1];
            paramTypes[0] = typeof(string);
            paramValues[0] = ((object)(link));
            string ret = ((string)(m_privateObject.Invoke("GetUrlParameters", paramTypes, paramValues)));
            return ret;
        }

        [Shadowing("DeleteQuickLaunchLinks@1")]
        public void DeleteQuickLaunchLinks(SPWeb web)
        {
            Type[] paramTypes = new Type[1];
            object[] paramValues = new object[1];
            paramTypes[0] = typeof(Microsoft.SharePoint.SPWeb);
            paramValues[0] = ((object)(web));
            m_privateObject.Invoke("DeleteQuickLaunchLinks", paramTypes, paramValues);
        }

        /// <summary>
        /// AddWebParts and DeleteWebParts each take the web and then the file name. Both are
        /// strings or SPWeb in fixed positions, so the order must match the private signature.
        /// </summary>
        [Shadowing("AddWebParts@2")]
        public void AddWebParts(SPWeb web, string fileName)
        {
            Type[] paramTypes = new Type[2];
            object[] paramValues = new object[2];
            paramTypes[0] = typeof(Microsoft.SharePoint.SPWeb);
            paramTypes[1] = typeof(string);
            paramValues[0] = ((object)(web));
            paramValues[1] = ((object)(fileName));
            m_privateObject.Invoke("AddWebParts", paramTypes, paramValues);
        }

        [Shadowing("DeleteWebParts@2")]
        public void DeleteWebParts(SPWeb web, string fileName)
        {
            Type[] paramTypes = new Type[2];
            object[] paramValues = new object[2];
            paramTypes[0] = typeof(Microsoft.SharePoint.SPWeb);
            paramTypes[1] = typeof(string);
            paramValues[0] = ((object)(web));
            paramValues[1] = ((object)(fileName));
            m_privateObject.Invoke("DeleteWebParts", paramTypes, paramValues);
        }

        /// <summary>
        /// This two-parameter method forwards to a different private name than the seven-parameter
        /// AddListViewWebPart below, so the two never compete for the same overload lookup.
        /// </summary>
        [Shadowing("AddListViewWebParts@2")]
        public void AddListViewWebParts(SPWeb web, string fileName)
        {
            Type[] paramTypes = new Type[2];
            object[] paramValues = new object[2];
            paramTypes[0] = typeof(Microsoft.SharePoint.SPWeb);
            paramTypes[1] = typeof(string);
            paramValues[0] = ((object)(web));
            paramValues[1] = ((object)(fileName));
            m_privateObject.Invoke("AddListViewWebParts", paramTypes, paramValues);
        }
        
        [Shadowing("AddListViewWebPart@7")]
        public void AddListViewWebPart(SPWeb web, string fileName, ListViewWebPart webPart, string listName, string viewName, string zoneID, string zoneIndex)
        {
            // All seven types must line up with the private signature in order. Swapping two
            // string parameters would still bind, but it would pass values to the wrong arguments.
            Type[] paramTypes = new Type[7];
            object[] paramValues = new object[7];
            paramTypes[0] = typeof(Microsoft.SharePoint.SPWeb);
            paramTypes[1] = typeof(string);
            paramTypes[2] = typeof(Microsoft.SharePoint.WebPartPages.ListViewWebPart);
            paramTypes[3] = typeof(string);
            paramTypes[4] = typeof(string);
            paramTypes[5] = typeof(string);
            paramTypes[6] = typeof(string);
            paramValues[0] = ((object)(web));
            paramValues[1] = ((object)(fileName));
            // webPart is the caller's ListViewWebPart instance, passed by reference, so the
            // private method works on the same object the test holds.
            paramValues[2] = ((object)(webPart));
            paramValues[3] = ((object)(listName));
            paramValues[4] = ((object)(viewName));
            paramValues[5] = ((object)(zoneID));
            // zoneIndex is passed as a string, matching the private signature, and not as a
            // number.
            paramValues[6] = ((object)(zoneIndex));
            m_privateObject.Invoke("AddListViewWebPart", paramTypes, paramValues);
        }

        /// <summary>
        /// This takes a ListViewWebPart directly, not an SPWeb. The type entry must name
        /// ListViewWebPart for the lookup to find the private method.
        /// </summary>
        [Shadowing("DisableToolbar@1")]
        public void DisableToolbar(ListViewWebPart lv)
        {
            Type[] paramTypes = new Type[1];
            object[] paramValues = new object[1];
            paramTypes[0] = typeof(Microsoft.SharePoint.WebPartPages.ListViewWebPart);
            paramValues[0] = ((object)(lv));
            m_privateObject.Invoke("DisableToolbar", paramTypes, paramValues);
        }

        /// <summary>
        /// V3 and V2 are separate private methods with the same two parameters. Each wrapper
        /// forwards to its own name, so neither calls the other.
        /// </summary>
        [Shadowing("AddWebPartConnectionsV3@2")]
        public void AddWebPartConnectionsV3(SPWeb web, string fileName)
        {
            Type[] paramTypes = new Type[2];
            object[] paramValues = new object[2];
            paramTypes[0] = typeof(Microsoft.SharePoint.SPWeb);
            paramTypes[1] = typeof(string);
            paramValues[0] = ((object)(web));
            paramValues[1] = ((object)(fileName));
            m_privateObject.Invoke("AddWebPartConnectionsV3", paramTypes, paramValues);
        }

        [Shadowing("AddWebPartConnectionsV2@2")]
        public void AddWebPartConnectionsV2(SPWeb web, string fileName)
        {
            Type[] paramTypes = new Type[2];
            object[] paramValues = new object[2];
            paramTypes[0] = typeof(Microsoft.SharePoint.SPWeb);
            paramTypes[1] = typeof(string);
            paramValues[0] = ((object)(web));
            paramValues[1] = ((object)(fileName));
            m_privateObject.Invoke("AddWebPartConnectionsV2", paramTypes, paramValues);
        }

        /// <summary>
        /// The manager is passed unchanged. The WebPart that comes back is the instance the private
        /// method found, and null passes through when it finds none.
        /// </summary>
        [Shadowing("FindWebPartByTitle@2")]
        public WebPart FindWebPartByTitle(SPLimitedWebPartManager webPartManager, string title)
        {
            Type[] paramTypes = new Type[2];
            object[] paramValues = new object[2];
            paramTypes[0] = typeof(Microsoft.SharePoint.WebPartPages.SPLimitedWebPartManager);
            paramTypes[1] = typeof(string);
            paramValues[0] = ((object)(webPartManager));
            paramValues[1] = ((object)(title));
            // A null result passes through the cast, so callers must handle a missing web part
            // themselves.
            WebPart ret = ((WebPart)(m_privateObject.Invoke("FindWebPartByTitle", paramTypes, paramValues)));
            return ret;
        }
        
        /// <summary>
        /// UpdatePropertyBag and RemovePropertyBag are two separate private calls on the same web.
        /// Nothing here links them, so the test decides their order.
        /// </summary>
        [Shadowing("UpdatePropertyBag@1")]
        public void UpdatePropertyBag(SPWeb web)
        {
            Type[] paramTypes = new Type[1];
            object[] paramValues = new object[1];
            paramTypes[0] = typeof(Microsoft.SharePoint.SPWeb);
            paramValues[0] = ((object)(web));
            m_privateObject.Invoke("UpdatePropertyBag", paramTypes, paramValues);
        }
        
        [Shadowing("RemovePropertyBag@1")]
        public void RemovePropertyBag(SPWeb web)
        {
            Type[] paramTypes = new Type[1];
            object[] paramValues = new object[1];
            paramTypes[0] = typeof(Microsoft.SharePoint.SPWeb);
            paramValues[0] = ((object)(web));
            m_privateObject.Invoke("RemovePropertyBag", paramTypes, paramValues);
        }
        
        /// <summary>
        /// CreateLists and DeleteLists each forward only the given SPWeb. The wrapper keeps no
        /// record of what was created.
        /// </summary>
        [Shadowing("CreateLists@1")]
        public void CreateLists(SPWeb web)
        {
            Type[] paramTypes = new Type[1];
            object[] paramValues = new object[1];
            paramTypes[0] = typeof(Microsoft.SharePoint.SPWeb);
            paramValues[0] = ((object)(web));
            m_privateObject.Invoke("CreateLists", paramTypes, paramValues);
        }

        [Shadowing("DeleteLists@1")]
        public void DeleteLists(SPWeb web)
        {
            Type[] paramTypes = new Type[1];
            object[] paramValues = new object[1];
            paramTypes[0] = typeof(Microsoft.SharePoint.SPWeb);
            paramValues[0] = ((object)(web));
            m_privateObject.Invoke("DeleteLists", paramTypes, paramValues);
        }

        /// <summary>
        /// The four feature methods, for site collection and web, activate and deactivate, are four
        /// separate private calls. Each passes only the given SPWeb.
        /// </summary>
        [Shadowing("ActivateSiteCollectionFeatures@1")]
        public void ActivateSiteCollectionFeatures(SPWeb web)
        {
            Type[] paramTypes = new Type[1];
            object[] paramValues = new object[1];
            paramTypes[0] = typeof(Microsoft.SharePoint.SPWeb);
            paramValues[0] = ((object)(web));
            m_privateObject.Invoke("ActivateSiteCollectionFeatures", paramTypes, paramValues);
        }

        [Shadowing("DeactivateSiteCollectionFeatures@1")]
        public void DeactivateSiteCollectionFeatures(SPWeb web)
        {
            Type[] paramTypes = new Type[1];
            object[] paramValues = new object[1];
            paramTypes[0] = typeof(Microsoft.SharePoint.SPWeb);
            paramValues[0] = ((object)(web));
            m_privateObject.Invoke("DeactivateSiteCollectionFeatures", paramTypes, paramValues);
        }

        [Shadowing("ActivateWebFeatures@1")]
        public void ActivateWebFeatures(SPWeb web)
        {
            Type[] paramTypes = new Type[1];
            object[] paramValues = new object[1];
            paramTypes[0] = typeof(Microsoft.SharePoint.SPWeb);
            paramValues[0] = ((object)(web));
            m_privateObject.Invoke("ActivateWebFeatures", paramTypes, paramValues);
        }
        
        [Shadowing("DeactivateWebFeatures@1")]
        public void DeactivateWebFeatures(SPWeb web)
        {
            Type[] paramTypes = new Type[1];
            object[] paramValues = new object[1];
            paramTypes[0] = typeof(Microsoft.SharePoint.SPWeb);
            paramValues[0] = ((object)(web));
            m_privateObject.Invoke("DeactivateWebFeatures", paramTypes, paramValues);
        }
        
        [Shadowing("ProvisionFiles@1")]
        public string ProvisionFiles(SPWeb web)
        {
            Type[] paramTypes = new Type[1];
            object[] paramValues = new object[1];
            paramTypes[0] = typeof(Microsoft.SharePoint.SPWeb);
            paramValues[0] = ((object)(web));
            // The string result is returned unchanged from the private method.
            string ret = ((string)(m_privateObject.Invoke("ProvisionFiles", paramTypes, paramValues)));
            return ret;
        }
        
        /// <summary>
        /// The result is cast to string like ProvisionFiles above, and a null result stays null.
        /// </summary>
        [Shadowing("UnprovisionFiles@1")]
        public string UnprovisionFiles(SPWeb web)
        {
            Type[] paramTypes = new Type[1];
            object[] paramValues = new object[1];
            paramTypes[0] = typeof(Microsoft.SharePoint.SPWeb);
            paramValues[0] = ((object)(web));
            string ret = ((string)(m_privateObject.Invoke("UnprovisionFiles", paramTypes, paramValues)));
            return ret;
        }

        /// <summary>
        /// Both parameters are strings, so swapping srcUrl and destUrl at a call site still
        /// compiles and binds. The order here matches the private signature.
        /// </summary>
        [Shadowing("UploadFile@2")]
        public void UploadFile(string srcUrl, string destUrl)
        {
            Type[] paramTypes = new Type[2];
            object[] paramValues = new object[2];
            paramTypes[0] = typeof(string);
            paramTypes[1] = typeof(string);
            paramValues[0] = ((object)(srcUrl));
            paramValues[1] = ((object)(destUrl));
            m_privateObject.Invoke("UploadFile", paramTypes, paramValues);
        }
        
        /// <summary>
        /// parentSite and destinUrl go in this order. The returned string comes back as the private
        /// method produced it.
        /// </summary>
        [Shadowing("EnsureParentFolder@2")]
        public string EnsureParentFolder(SPWeb parentSite, string destinUrl)
        {
            Type[] paramTypes = new Type[2];
            object[] paramValues = new object[2];
            paramTypes[0] = typeof(Microsoft.SharePoint.SPWeb);
            paramTypes[1] = typeof(string);
            paramValues[0] = ((object)(parentSite));
            paramValues[1] = ((object)(destinUrl));
            // The result is cast to string, and null passes through.
            string ret = ((string)(m_privateObject.Invoke("EnsureParentFolder", paramTypes, paramValues)));
            return ret;
        }
    }
}
