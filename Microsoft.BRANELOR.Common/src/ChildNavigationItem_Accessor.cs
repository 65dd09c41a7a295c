/*
 * Gives callers reflective access to a private navigation-item type through MSTest's PrivateType
 * and PrivateObject. The type is resolved once by its assembly-qualified name. AttachShadow wraps
 * an existing object of that type, and Heading forwards each get and set to that object's accessor
 * methods by name.
 */
namespace Microsoft.BRANELOR.Common
{
    using System;
using Microsoft.VisualStudio.TestTools.UnitTesting;
    
    
    [Shadowing("Microsoft.MCS.Common.ChildNavigationItem")]
    public class ChildNavigationItem_Accessor : NavigationItem_Accessor
    {
        
        /// <summary>
        /// Set in the static constructor, which runs before AttachShadow or ShadowedType can read
        /// it.
        /// </summary>
        protected static PrivateType m_privateType;
        
        static ChildNavigationItem_Accessor()
        {
            m_privateType = new PrivateType("Microsoft.MCS.SiteConfigurator, Version=1.0.0.0, Culture=neutral, PublicKeyToken=4d009ee268a83a6d", "Microsoft.MCS.Common.ChildNavigationItem");
        }
        
        public ChildNavigationItem_Accessor(PrivateObject a) : 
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
        
        public static ChildNavigationItem_Accessor AttachShadow(object a)
        {
            // The base constructor keeps this wrapper, and the Heading members invoke through it.
            return new ChildNavigationItem_Accessor(new PrivateObject(a, m_privateType));
        }
        
        [Shadowing("Heading")]
        public string Heading
        {
            [Shadowing("get_Heading@0")]
            get
            {
                // Empty type and value arrays select the parameterless getter.
                Type[] paramTypes = new Type[0];
                object[] paramValues = new object[0];
                string ret = ((string)(m_privateObject.Invoke("get_Heading", paramTypes, paramValues)));
                return ret;
            }
            [Shadowing("set_Heading@1")]
            set
            {
                Type[] paramTypes = new Type[1];
                object[] paramValues = new object[1];
                // The declared string parameter type picks the setter, not the runtime type of the
                // assigned value.
                paramTypes[0] = typeof(string);
                paramValues[0] = ((object)(value));
                m_privateObject.Invoke("set_Heading", paramTypes, paramValues);
            }
        }
    }
}
