/*
 * Activates information management policy elements on fresh webs and reads the results back,
 * through PolicyCatalog for site collection policies and through Policy.GetPolicy for content type
 * 0x0101. Site collection policies are created from a manifest and can be linked to a content type
 * by id. A content-type policy element builds its policy from attributes and PolicyItems.
 */
using System.Linq;
using Microsoft.Office.RecordsManagement.InformationPolicy;
using Microsoft.SharePoint;
using Xunit;

namespace SharePointSiteConfigurator.Tests
{
    public class PolicyTests
    {
        /// <summary>
        /// The manifest's Policy element carries the policy namespace, and its id, retention, is
        /// the key later used with PolicyList and by the association element.
        /// </summary>
        private const string Retention = "<SiteCollectionInformationManagementPolicy Id=\"retention\"><PolicyManifest>"
            + "<Policy xmlns=\"urn:schemas-microsoft-com:office:server:policy\" id=\"retention\" local=\"false\"><Name>Retention</Name>"
            + "<Description>Keeps records</Description><Statement>Kept seven years</Statement></Policy></PolicyManifest></SiteCollectionInformationManagementPolicy>";

        private static Policy DocumentPolicy(SPWeb web)
        {
            // Reads the policy attached to content type 0x0101, the id that every content-type
            // test here targets.
            return Policy.GetPolicy(web.ContentTypes[new SPContentTypeId("0x0101")]);
        }

        [Fact]
        public void ASiteCollectionPolicyIsAddedOnce()
        {
            SPWeb web = Host.NewWeb();
            Host.Activate(web, Retention);
            string trace = Host.Activate(web, Retention);
            // The second activation is logged and does not replace the stored policy, whose
            // statement still comes from the first.
            Assert.Contains("Policy retention already exists", trace);
            Assert.Equal("Kept seven years", new PolicyCatalog(web.Site).PolicyList["retention"].Statement);
        }

        [Fact]
        public void AManifestThatDoesNotParseIsLogged()
        {
            SPWeb web = Host.NewWeb();
            // The CDATA holds an unclosed Policy tag, so the manifest is not well-formed XML and
            // the error path runs.
            string trace = Host.Activate(web, "<SiteCollectionInformationManagementPolicy Id=\"broken\"><PolicyManifest><![CDATA[<Policy id=\"broken\">]]></PolicyManifest></SiteCollectionInformationManagementPolicy>");
            Assert.Contains("Error in CreateSiteCollectionInformationManagementPolicies", trace);
            Assert.Null(new PolicyCatalog(web.Site).PolicyList["broken"]);
        }

        [Fact]
        public void AContentTypePolicyIsReplacedByTheConfiguredOne()
        {
            string element = "<ContentTypeInformationManagementPolicy ContentTypeId=\"0x0101\" Name=\"Documents\" Description=\"For documents\" Statement=\"Audited\">"
                + "<PolicyItems><PolicyItem FeatureId=\"Expiration\"><CustomData><data>365</data></CustomData></PolicyItem><PolicyItem FeatureId=\"Audit\" /></PolicyItems>"
                + "</ContentTypeInformationManagementPolicy>";
            SPWeb web = Host.NewWeb();
            // Applying the element twice must still yield exactly two items, which shows that the
            // configured policy replaces what is there instead of adding to it.
            Host.Activate(web, element + element);
            Policy policy = DocumentPolicy(web);
            Assert.Equal(new[] { "Documents", "For documents", "Audited" }, new[] { policy.Name, policy.Description, policy.Statement });
            PolicyItem[] items = policy.Items.Cast<PolicyItem>().ToArray();
            Assert.Equal(new[] { "Expiration", "Audit" }, items.Select(i => i.FeatureId));
            Assert.Contains("365", items[0].CustomData);
            // Audit has no CustomData child, so its item gets none.
            Assert.Null(items[1].CustomData);
        }

        [Fact]
        public void AContentTypeGetsTheSiteCollectionPolicyAndAnUnknownOneIsTraced()
        {
            SPWeb web = Host.NewWeb();
            string trace = Host.Activate(web, Retention + "<SiteCollectionInformationManagementPolicyContentTypeAssociation ContentTypeId=\"0x0101\" PolicyId=\"retention\" />"
                + "<SiteCollectionInformationManagementPolicyContentTypeAssociation ContentTypeId=\"0x0120\" PolicyId=\"unknown\" />");
            Policy retention = new PolicyCatalog(web.Site).PolicyList["retention"];
            Assert.NotNull(retention);
            // The content type's policy is the catalog's own policy object, not a copy.
            Assert.Same(retention, DocumentPolicy(web));
            // The unknown policy id is traced instead of making the activation fail.
            Assert.Contains("Site collection policy unknown doesn't exist", trace);
        }
    }
}
