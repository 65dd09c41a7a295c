// Stand-in for SharePoint Server 2010, not SharePoint itself: information management policies of a
// site collection's catalog and of content types, in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;
using Microsoft.SharePoint;

namespace Microsoft.Office.RecordsManagement.InformationPolicy
{
    public class PolicyItem
    {
        internal PolicyItem(string featureId, string customData)
        {
            FeatureId = featureId;
            CustomData = customData;
        }

        public string FeatureId { get; private set; }
        public string CustomData { get; private set; }
    }

    public class PolicyItemCollection : IEnumerable
    {
        private readonly List<PolicyItem> items = new List<PolicyItem>();

        public void Add(string policyFeatureId, string customData)
        {
            items.Add(new PolicyItem(policyFeatureId, customData));
        }

        public IEnumerator GetEnumerator()
        {
            return items.ToArray().GetEnumerator();
        }
    }

    public class Policy
    {
        private Policy(string id)
        {
            Id = id;
            Items = new PolicyItemCollection();
        }

        public string Id { get; private set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Statement { get; set; }
        public PolicyItemCollection Items { get; private set; }

        /// <summary>The stand-in keeps the policy in memory, so its changes hold without saving.</summary>
        public void Update()
        {
        }

        /// <summary>Throws when the manifest isn't XML.</summary>
        public static void ValidateManifest(string manifest)
        {
            XElement.Parse(manifest);
        }

        public static Policy GetPolicy(SPContentType contentType)
        {
            return contentType.Policy;
        }

        public static void DeletePolicy(SPContentType contentType)
        {
            contentType.Policy = null;
        }

        /// <summary>Gives the content type the site collection's policy, or a new empty one when it is null.</summary>
        public static void CreatePolicy(SPContentType contentType, Policy globalPolicy)
        {
            if (contentType.Policy != null)
                throw new InvalidOperationException("The content type already has a policy.");
            contentType.Policy = globalPolicy ?? new Policy(Guid.NewGuid().ToString());
        }

        /// <summary>The policy of the manifest's id, with its name, description and statement.</summary>
        internal static Policy FromManifest(string manifest)
        {
            // Only the name, description and statement are read here, and any policy items in the
            // manifest are dropped. A policy added through PolicyCollection.Add therefore starts
            // with no items, unlike SharePoint, which builds them from the manifest.
            XElement root = XElement.Parse(manifest);
            Policy policy = new Policy((string)root.Attribute("id"));
            foreach (XElement element in root.Elements())
            {
                switch (element.Name.LocalName)
                {
                    case "Name":
                        policy.Name = element.Value;
                        break;
                    case "Description":
                        policy.Description = element.Value;
                        break;
                    case "Statement":
                        policy.Statement = element.Value;
                        break;
                }
            }
            return policy;
        }
    }

    public class PolicyCollection
    {
        private readonly Dictionary<string, Policy> policies;

        internal PolicyCollection(Dictionary<string, Policy> policies)
        {
            this.policies = policies;
        }

        /// <summary>Null when the catalog has no policy with the id.</summary>
        public Policy this[string id]
        {
            get
            {
                Policy policy;
                return policies.TryGetValue(id, out policy) ? policy : null;
            }
        }

        public static void Add(SPSite site, string manifest)
        {
            Policy policy = Policy.FromManifest(manifest);
            if (string.IsNullOrEmpty(policy.Id))
                throw new ArgumentException("The policy manifest has no id.");
            site.Data.Policies.Add(policy.Id, policy);
        }
    }

    public class PolicyCatalog
    {
        public PolicyCatalog(SPSite site)
        {
            PolicyList = new PolicyCollection(site.Data.Policies);
        }

        public PolicyCollection PolicyList { get; private set; }
    }
}
