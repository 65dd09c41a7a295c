/*
 * Ties site configuration to the feature lifecycle: activation applies settings and deactivation
 * removes them. Both paths take the feature's parent web, load siteconfigurations.xml from the
 * feature's folder and build a key from the web's template name and configuration number. They
 * then pass the URL, the XML and the key to a SiteConfigurator and call Run or RunCleanUp. Install
 * and uninstall do nothing.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Xml.Linq;
using Microsoft.SharePoint.Publishing;
using SharePointSiteConfigurator.Extensions;

namespace SharePointSiteConfigurator
{
    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation, uninstallation, and upgrade.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>

    [Guid("b7134eb3-13ab-480c-b6e5-355571925ec6")]
    public class SiteConfigurator_FeatureEventReceiver : SPFeatureReceiver
    {
        #region SPFeatureReceiver implementation methods

        /// <summary>
        /// Configure the site settings
        /// </summary>
        /// <param name="properties"></param>
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {

            ConfigureSiteProperties(properties);
        }

        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            DeconfigureSiteProperties(properties);
        }

        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
        }

        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
        }

        #endregion

        private void ConfigureSiteProperties(SPFeatureReceiverProperties properties)
        {
            // The cast assumes the feature's parent is a web; a feature with any other parent
            // throws InvalidCastException here.
            SPWeb web = (SPWeb)properties.Feature.Parent;

            string url = web.Url;

            // The file is read again on each call; a missing or malformed file throws, and the
            // exception leaves FeatureActivated.
            XElement configs = XElement.Load(properties.Definition.RootDirectory + "\\siteconfigurations.xml");

            // For example, template "sts" with configuration 0 gives the key "STS#0".
            string siteTemplate = web.WebTemplate.ToUpper() + "#" + web.Configuration.ToString();

            SiteConfigurator configurator = new SiteConfigurator(url, configs, siteTemplate);

            configurator.Run();
        }

        private void DeconfigureSiteProperties(SPFeatureReceiverProperties properties)
        {

            SPWeb web = (SPWeb)properties.Feature.Parent;
            string url = web.Url;

            XElement configs = XElement.Load(properties.Definition.RootDirectory + "\\siteconfigurations.xml");

            // This key is built the same way as in ConfigureSiteProperties, so cleanup gets the
            // same key as activation for a given web.
            string siteTemplate = web.WebTemplate.ToUpper() + "#" + web.Configuration.ToString();

            SiteConfigurator configurator = new SiteConfigurator(url, configs, siteTemplate);
            configurator.RunCleanUp();
        }
    }
}
