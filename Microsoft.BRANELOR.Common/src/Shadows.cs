/*
 * Lets unit tests reach non-public members of three types in a separately loaded assembly by
 * reflection, through the test framework's PrivateType and PrivateObject helpers. Each accessor
 * class resolves its target type once, in its static constructor. AttachShadow wraps an existing
 * instance bound to that type, and instance members forward through m_privateObject, which is used
 * here but declared in BaseShadow. Static members instead go through m_privateType, using
 * InvokeStatic or the static-field calls. Every forwarder builds a parameter-type array and a
 * matching argument array of the same length, so the right overload is found by name and
 * signature.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
namespace Microsoft.BRANELOR.Common
{
    [ShadowingAttribute("Microsoft.MCS.Common.NavigationItem")]
    public class NavigationItem_Accessor : BaseShadow
    {
        /// <summary>
        /// Shared by every wrapper of this class and by ShadowedType; it is set once and never
        /// reassigned in the shown code.
        /// </summary>
        protected static PrivateType m_privateType;
        static NavigationItem_Accessor()
        {
            // The static constructor runs before any member of the class is first used, so
            // AttachShadow never sees a null type; an exception thrown while resolving it surfaces
            // as a TypeInitializationException on that first use.
            m_privateType = new PrivateType("Microsoft.MCS.SiteConfigurator, Version=1.0.0.0, Culture=neutral, PublicKeyToken=4d009ee268a83a6d", "Microsoft.MCS.Common.NavigationItem");
        }
        public NavigationItem_Accessor(PrivateObject a) : 
                base(a)
        {
        }
        public static PrivateType ShadowedType
        {
            get
            {
                return m_privateType;
            }
        }
        /// <summary>
        /// Pairs the given object with m_privateType, so member lookups are made against the
        /// shadowed type; the caller keeps using the same underlying object.
        /// </summary>
        public static NavigationItem_Accessor AttachShadow(object a)
        {
            return new NavigationItem_Accessor(new PrivateObject(a, m_privateType));
        }
        [ShadowingAttribute("Title")]
        public string Title
        {
            [ShadowingAttribute("get_Title@0")]
            get
            {
                // Empty arrays select the parameterless getter; the result comes back as object
                // and is cast to string.
                System.Type[] a = new System.Type[0];
                object[] b = new object[0];
                return ((string)(object)(m_privateObject.Invoke("get_Title", a, b)));
            }
            [ShadowingAttribute("set_Title@1")]
            set
            {
                // One slot in each array: the type array picks the single-string-parameter setter
                // overload, and the value goes in the same index of the argument array.
                System.Type[] a = new System.Type[1];
                object[] b = new object[1];
                a[0] = typeof(string);
                b[0] = value;
                m_privateObject.Invoke("set_Title", a, b);
            }
        }
        [ShadowingAttribute("Link")]
        public string Link
        {
            [ShadowingAttribute("get_Link@0")]
            get
            {
                System.Type[] a = new System.Type[0];
                object[] b = new object[0];
                return ((string)(object)(m_privateObject.Invoke("get_Link", a, b)));
            }
            [ShadowingAttribute("set_Link@1")]
            set
            {
                System.Type[] a = new System.Type[1];
                object[] b = new object[1];
                a[0] = typeof(string);
                b[0] = value;
                m_privateObject.Invoke("set_Link", a, b);
            }
        }
        [ShadowingAttribute("IsExternal")]
        public bool IsExternal
        {
            [ShadowingAttribute("get_IsExternal@0")]
            get
            {
                System.Type[] a = new System.Type[0];
                object[] b = new object[0];
                // Invoke returns object, so the bool result is unboxed by the cast.
                return ((bool)(object)(m_privateObject.Invoke("get_IsExternal", a, b)));
            }
            [ShadowingAttribute("set_IsExternal@1")]
            set
            {
                System.Type[] a = new System.Type[1];
                object[] b = new object[1];
                // The declared type is given explicitly rather than taken from the argument, so
                // the bool overload is chosen even though the value is passed boxed.
                a[0] = typeof(bool);
                b[0] = ((object)(value));
                m_privateObject.Invoke("set_IsExternal", a, b);
            }
        }
    }
}
namespace Microsoft.BRANELOR.Common
{
    [ShadowingAttribute("Microsoft.MCS.Common.SiteConfiguratorEventReceiver")]
    public class SiteConfiguratorEventReceiver_Accessor : BaseShadow
    {
        protected static PrivateType m_privateType;
        static SiteConfiguratorEventReceiver_Accessor()
        {
            m_privateType = new PrivateType("Microsoft.MCS.SiteConfigurator, Version=1.0.0.0, Culture=neutral, PublicKeyToken=4d009ee268a83a6d", "Microsoft.MCS.Common.SiteConfiguratorEventReceiver");
        }
        public SiteConfiguratorEventReceiver_Accessor(PrivateObject a) : 
                base(a)
        {
        }
        public static PrivateType ShadowedType
        {
            get
            {
                return m_privateType;
            }
        }
        public static SiteConfiguratorEventReceiver_Accessor AttachShadow(object a)
        {
            return new SiteConfiguratorEventReceiver_Accessor(new PrivateObject(a, m_privateType));
        }
        /// <summary>
        /// Passes the SharePoint receiver properties through unchanged and discards nothing but a
        /// void result; the other five methods below follow the same one-argument pattern with
        /// their own target names.
        /// </summary>
        [ShadowingAttribute("FeatureActivated@1")]
        public void FeatureActivated(Microsoft.SharePoint.SPFeatureReceiverProperties properties)
        {
            System.Type[] a = new System.Type[1];
            object[] b = new object[1];
            a[0] = typeof(Microsoft.SharePoint.SPFeatureReceiverProperties);
            b[0] = properties;
            m_privateObject.Invoke("FeatureActivated", a, b);
        }
        [ShadowingAttribute("FeatureDeactivating@1")]
        public void FeatureDeactivating(Microsoft.SharePoint.SPFeatureReceiverProperties properties)
        {
            System.Type[] a = new System.Type[1];
            object[] b = new object[1];
            a[0] = typeof(Microsoft.SharePoint.SPFeatureReceiverProperties);
            b[0] = properties;
            m_privateObject.Invoke("FeatureDeactivating", a, b);
        }
        [ShadowingAttribute("FeatureInstalled@1")]
        public void FeatureInstalled(Microsoft.SharePoint.SPFeatureReceiverProperties properties)
        {
            System.Type[] a = new System.Type[1];
            object[] b = new object[1];
            a[0] = typeof(Microsoft.SharePoint.SPFeatureReceiverProperties);
            b[0] = properties;
            m_privateObject.Invoke("FeatureInstalled", a, b);
        }
        [ShadowingAttribute("FeatureUninstalling@1")]
        public void FeatureUninstalling(Microsoft.SharePoint.SPFeatureReceiverProperties properties)
        {
            System.Type[] a = new System.Type[1];
            object[] b = new object[1];
            a[0] = typeof(Microsoft.SharePoint.SPFeatureReceiverProperties);
            b[0] = properties;
            m_privateObject.Invoke("FeatureUninstalling", a, b);
        }
        /// <summary>
        /// Because the type array declares SPFeatureReceiverProperties, a null properties argument
        /// can still be matched to this overload by its declared signature.
        /// </summary>
        [ShadowingAttribute("ConfigureSiteProperties@1")]
        public void ConfigureSiteProperties(Microsoft.SharePoint.SPFeatureReceiverProperties properties)
        {
            System.Type[] a = new System.Type[1];
            object[] b = new object[1];
            a[0] = typeof(Microsoft.SharePoint.SPFeatureReceiverProperties);
            b[0] = properties;
            m_privateObject.Invoke("ConfigureSiteProperties", a, b);
        }
        /// <summary>
        /// Forwards to the target's DecConfigureSiteProperties with the same single-argument
        /// signature as ConfigureSiteProperties.
        /// </summary>
        [ShadowingAttribute("DecConfigureSiteProperties@1")]
        public void DecConfigureSiteProperties(Microsoft.SharePoint.SPFeatureReceiverProperties properties)
        {
            System.Type[] a = new System.Type[1];
            object[] b = new object[1];
            a[0] = typeof(Microsoft.SharePoint.SPFeatureReceiverProperties);
            b[0] = properties;
            m_privateObject.Invoke("DecConfigureSiteProperties", a, b);
        }
    }
}
namespace Microsoft.BRANELOR.Diagnostic
{
    [ShadowingAttribute("Microsoft.MCS.Diagnostic.TraceLogger")]
    public class TraceLogger_Accessor : BaseShadow
    {
        protected static PrivateType m_privateType;
        static TraceLogger_Accessor()
        {
            m_privateType = new PrivateType("Microsoft.MCS.SiteConfigurator, Version=1.0.0.0, Culture=neutral, PublicKeyToken=4d009ee268a83a6d", "Microsoft.MCS.Diagnostic.TraceLogger");
        }
        public TraceLogger_Accessor(PrivateObject a) : 
                base(a)
        {
        }
        public static PrivateType ShadowedType
        {
            get
            {
                return m_privateType;
            }
        }
        public static TraceLogger_Accessor AttachShadow(object a)
        {
            return new TraceLogger_Accessor(new PrivateObject(a, m_privateType));
        }
        /// <summary>
        /// No instance exists for a static member, so this goes through m_privateType.InvokeStatic
        /// instead of m_privateObject.
        /// </summary>
        [ShadowingAttribute("Instance")]
        public static Microsoft.BRANELOR.Diagnostic.TraceLogger Instance
        {
            [ShadowingAttribute("get_Instance@0")]
            get
            {
                System.Type[] a = new System.Type[0];
                object[] b = new object[0];
                return ((Microsoft.BRANELOR.Diagnostic.TraceLogger)(object)(m_privateType.InvokeStatic("get_Instance", a, b)));
            }
        }
        /// <summary>
        /// Calls the private static method with the supplied file name and returns whatever path
        /// string it produces.
        /// </summary>
        [ShadowingAttribute("GetCurrentLogFile@1")]
        public static string GetCurrentLogFile(string logfile)
        {
            System.Type[] a = new System.Type[1];
            object[] b = new object[1];
            a[0] = typeof(string);
            b[0] = logfile;
            return ((string)(object)(m_privateType.InvokeStatic("GetCurrentLogFile", a, b)));
        }
        /// <summary>
        /// Reads and writes the private static field directly, without calling the Instance getter.
        /// Assigning it changes the value that every caller of the shadowed type sees in the same
        /// application domain, so a test that sets it affects any later test that reads it.
        /// </summary>
        [ShadowingAttribute("_Instance")]
        public static Microsoft.BRANELOR.Diagnostic.TraceLogger _Instance
        {
            get
            {
                return ((Microsoft.BRANELOR.Diagnostic.TraceLogger)(object)(m_privateType.GetStaticField("_Instance")));
            }
            set
            {
                m_privateType.SetStaticField("_Instance", ((object)(value)));
            }
        }
        /// <summary>
        /// Only a getter is exposed, so tests can inspect the field's object but cannot replace it.
        /// </summary>
        [ShadowingAttribute("_Lock")]
        public static object _Lock
        {
            get
            {
                return ((object)(m_privateType.GetStaticField("_Lock")));
            }
        }
        /// <summary>
        /// Read-only access to a private static string of the shadowed type; it is fetched on every
        /// read rather than cached here.
        /// </summary>
        [ShadowingAttribute("DefaultLogFile")]
        public static string DefaultLogFile
        {
            get
            {
                return ((string)(object)(m_privateType.GetStaticField("DefaultLogFile")));
            }
        }
        /// <summary>
        /// Same read-only field access as DefaultLogFile, with the field name spelled exactly as
        /// the target declares it, since the lookup is by string.
        /// </summary>
        [ShadowingAttribute("LogExtention")]
        public static string LogExtention
        {
            get
            {
                return ((string)(object)(m_privateType.GetStaticField("LogExtention")));
            }
        }
    }
}
