using System;
using System.Collections.Generic;
using System.Linq;
#if SP2007
using System.Web.Configuration.Common;
using System.Configuration.Provider;
#endif
using System.Web;
using System.Xml.Linq;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
#if SP2010
using Microsoft.SharePoint.Publishing;
#endif
using Microsoft.SharePoint.WebPartPages;
using System.Web.Configuration;
using System.Configuration;

namespace SharePointSiteConfigurator
{
    /// <summary>
    /// Responsible for configuration of a site
    /// </summary>
    public class SiteConfigurator
    {
        #region Constructor and class variables

        private string siteUrl;
        private XElement siteConfigurations; //Contacts all the SiteConfiguration elements from the config file in some awesome format
        private XElement webConfigSiteConfigurationsOverride = null;
        private string siteConfigurationName;
        private TraceLogger2010 mtr;

        /// <summary>
        ///  Default constructor. Sets the required parameters
        /// </summary>
        public SiteConfigurator(string siteUrl, XElement siteConfigurations, string siteConfigurationName)
        {
            this.siteUrl = siteUrl;
            this.siteConfigurations = siteConfigurations;
            this.siteConfigurationName = siteConfigurationName;
            mtr = new TraceLogger2010("SiteConfigurator", SPFarm.Local);
        }
        #endregion

        /// <summary>
        /// Loads the methods dynamically based on the site configuration specification xml
        /// </summary>
        /// <param name="site"></param>
        /// <param name="web"></param>
        private void LoadMethodsDynamic(SPSite site, SPWeb web)
        {
            IEnumerable<XElement> siteConfigurationElements = GetSiteConfigurationElements();
            if (siteConfigurationElements == null || !siteConfigurationElements.Any()) //fall back on elements without defined xmlns
            {
                siteConfigurationElements = GetSiteConfigurationElementsWithoutXmlns();
            }
            if (siteConfigurationElements == null || !siteConfigurationElements.Any())
                mtr.TraceVerboseMessage("Cannot find any siteconfigurations elements defined");
            foreach (XElement element in siteConfigurationElements)
            {
                try
                {
                    switch (element.Name.LocalName)
                    {
                        case "AddUserToGroup":
                            SharePointUtilities.AddUserToGroup(web, element);
                            break;
                        case "AvailableWebTemplates":
                            SharePointUtilities.ApplyAvailableWebTemplates(web, element);
                            break;
                        case "ContentTypeInformationManagementPolicy":
                            SharePointUtilities.CreateContentTypeInformationManagementPolicies(web, element);
                            break;
                        case "DefaultAssociatedGroups":
                            SharePointUtilities.CreateDefaultAssociatedGroups(web, element);
                            break;
                        case "FileToProvision":
                            SharePointUtilities.ProvisionFile(web, element);
                            break;
                        case "ListInstance":
                            SharePointUtilities.CreateList(web, element);
                            break;
                        case "DeleteListInstance":
                            SharePointUtilities.DeleteList(web, element);
                            break;
                        case "RoleDefinition":
                            SharePointUtilities.CreateRoleDefinition(web, element);
                            break;
                        case "RoleDefinitionToDelete":
                            SharePointUtilities.DeleteRoleDefinition(web, element);
                            break;
                        case "RoleInheritance":
                            SharePointUtilities.SetRoleInheritance(web, element);
                            break;
                        case "SetSiteCollectionAdministrators":
                            SharePointUtilities.SetSiteCollectionAdministrators(web, element, webConfigSiteConfigurationsOverride);
                            break;
                        case "SiteCollectionInformationManagementPolicy":
                            SharePointUtilities.CreateSiteCollectionInformationManagementPolicies(site, element);
                            break;
                        case "SiteCollectionInformationManagementPolicyContentTypeAssociation":
                            SharePointUtilities.AddSiteCollectionInformationManagementPolicyContentTypeAssociations(site, web, element);
                            break;
                        case "SiteGroup":
                            SharePointUtilities.CreateSiteGroup(web, element);
                            break;
                        case "TopNavigationToDelete":
                            SharePointUtilities.DeleteTopNavigationLinks(web);
                            break;
                        case "TopNavigationLink":
                            SharePointUtilities.AddTopNavigationLink(web, element);
                            break;
                        case "WebProperty":
                            SharePointUtilities.SetWebProperty(web, element);
                            break;
                        case "SiteCollectionFeature":
                            SharePointUtilities.ActivateSiteCollectionFeature(web, element);
                            break;
                        case "WebFeature":
                            SharePointUtilities.ActivateWebFeature(web, element);
                            break;
                        case "ApplyTheme":
                            SharePointUtilities.ApplyTheme(web, element);
                            break;
                        case "ApplyTheme2010":
                            SharePointUtilities.ApplyTheme2010(site, element);
                            break;
                        case "IrmSettings":
                            SharePointUtilities.ApplyIrmSetting(web, element);
                            break;
                        case "ListViewWebPart":
                            SharePointUtilities.AddListViewWebPart(web, element);
                            break;
                        case "RegionalSetting":
                            SharePointUtilities.SetRegionalSetting(web, element);
                            break;
                        case "DeleteQuickLaunchHeading":
                            SharePointUtilities.DeleteQuickLaunchHeading(web, element);
                            break;
                        case "DeleteExplicitTopNavigationLinks":
                            SharePointUtilities.DeleteExplicitTopNavigationLinks(web, element);
                            break;
                        case "DeleteQuickLaunchLinks":
                            SharePointUtilities.DeleteQuickLaunchLinks(web);
                            break;
                        case "QuickLaunchHeading":
                            SharePointUtilities.AddQuickLaunchHeading(web, element);
                            break;
                        case "QuickLaunchLink":
                            SharePointUtilities.AddQuickLaunchLink(web, element);
                            break;
                        case "AllUsersWebPart":
                            SharePointUtilities.AddWebPart(web, element, webConfigSiteConfigurationsOverride);
                            break;
                        case "PropertyBag":
                            SharePointUtilities.UpdatePropertyBag(web, element, webConfigSiteConfigurationsOverride);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    mtr.TraceError("Failed to apply the configuration element : " + element.ToString(), ex);
                }
            }
        }

        /// <summary>
        /// Loads the delete methods dynamically based on the site configuration specification xml. Use this function in a FeatureDeactivated event.
        /// </summary>
        /// <param name="site"></param>
        /// <param name="web"></param>
        private void LoadDeleteMethodsDynamic(SPSite site, SPWeb web)
        {
            IEnumerable<XElement> siteConfigurationElements = GetSiteConfigurationElements();
            if (!siteConfigurationElements.Any()) //fall back on elements without defined xmlns, as Run does
                siteConfigurationElements = GetSiteConfigurationElementsWithoutXmlns();
            foreach (var element in siteConfigurationElements)
            {
                switch (element.Name.LocalName)
                {
                    case "TopNavigationToDelete":
                        SharePointUtilities.DeleteTopNavigationLinks(web);
                        break;

                    case "DeleteQuickLaunchLinks":
                        SharePointUtilities.DeleteQuickLaunchLinks(web);
                        break;
                    case "DeleteListInstance":
                        SharePointUtilities.DeleteList(web, element);
                        break;
                }
            }
        }

        /// <summary>
        /// Runs the add/upate part of the site configurator
        /// </summary>        
        public void Run()
        {
            mtr.TraceVerboseMessage("STARTING RUN()");
            SPSecurity.RunWithElevatedPrivileges(delegate()
           {
               try
               {
                   XElement webConfigSiteConfigurations = GetWebConfigSiteConfigurations();
                   webConfigSiteConfigurationsOverride = this.GetWebConfigOverrideSectionsForSiteTemplate(webConfigSiteConfigurations);
               }
               catch (Exception ex)
               {
                   mtr.TraceError("Failed to load SiteConfigurations from web.config", ex);
                   webConfigSiteConfigurationsOverride = new XElement("SiteConfigurations");
               }
               using (SPSite site = new SPSite(this.siteUrl))
               {
                   using (SPWeb web = site.OpenWeb())
                   {
                       mtr.TraceVerboseMessage(string.Format(" Run started with the following parameters: sitetemplate={0}, siteUrl={1}, siteConfigurationName={2}", web.WebTemplate, siteUrl, siteConfigurationName));
                       web.AllowUnsafeUpdates = true;
                       this.LoadMethodsDynamic(site, web);
                       web.AllowUnsafeUpdates = false;
                   }
               }
           });
            mtr.TraceVerboseMessage("RUN() IS COMPLETED");
        }

        /// <summary>
        /// The RunCleanUp method. Called from the "FeatureDeactivated method"
        /// </summary>
        public void RunCleanUp()
        {
            using (SPSite site = new SPSite(this.siteUrl))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    mtr.TraceVerboseMessage("Starting RunCleanUp()");
                    web.AllowUnsafeUpdates = true;
                    this.LoadDeleteMethodsDynamic(site, web);
                    web.AllowUnsafeUpdates = false;
                }
            }
            mtr.TraceVerboseMessage("Completed RunCleanUp()");
        }

        /// <summary>
        /// Gets the configuration elements from the config file.
        /// </summary>
        /// <returns>IEnumerable<XElement> with the configurations.</returns>
        private IEnumerable<XElement> GetSiteConfigurationElements()
        {
            mtr.TraceVerboseMessage("Trying to read the configuration elements with xmlns defined");
            IEnumerable<XElement> siteConfigurationElements = from siteConfigurationElement in this.siteConfigurations.Elements("{http://tempuri.org/siteconfigurator.xsd}SiteConfiguration")
                                                              where siteConfigurationElement.Attribute("Name").Value == this.siteConfigurationName
                                                              select siteConfigurationElement;
            return siteConfigurationElements.Elements();
        }

        /// <summary>
        /// Gets the configuration elements from the config file.
        /// </summary>
        /// <returns>IEnumerable<XElement> with the configurations.</returns>
        private IEnumerable<XElement> GetSiteConfigurationElementsWithoutXmlns()
        {
            mtr.TraceVerboseMessage("Could not find any elements with Xmlns defined.");
            mtr.TraceVerboseMessage("Trying to read the configuration elements without xmlns defined");
            IEnumerable<XElement> siteConfigurationElements = from siteConfigurationElement in this.siteConfigurations.Elements("SiteConfiguration")
                                                              where siteConfigurationElement.Attribute("Name").Value == this.siteConfigurationName
                                                              select siteConfigurationElement;
            return siteConfigurationElements.Elements();
        }

        /// <summary>
        /// Gets the site configurations element from web.config.
        /// This element can override the sharepoint_site_configurations.xml
        /// </summary>
        /// <returns>XElement with the site configuration values from web.config</returns>
        private XElement GetWebConfigSiteConfigurations()
        {
            XElement webConfigOverrideSiteConfigurations = null;
            Configuration webConfiguration = null;
            try
            {
                webConfiguration = WebConfigurationManager.OpenWebConfiguration("/");
                ConfigurationSectionGroup csg = webConfiguration.GetSectionGroup("SharePointSiteConfigurator");
                if (csg != null)
                {
                    if (csg.Sections.Count > 1)
                        mtr.TraceVerboseMessage("Warning! There are more than one override section in web.config. Using the first.");
                    webConfigOverrideSiteConfigurations = XElement.Parse(csg.Sections[0].SectionInformation.GetRawXml());
                }
                else
                {
                    webConfigOverrideSiteConfigurations = new XElement("SiteConfigurations");
                    mtr.TraceVerboseMessage("Overridesection not found. Returning blank override section");
                }
            }
            catch (ConfigurationErrorsException ex)
            {
                mtr.TraceError("Could not OpenWebConfiguration(\"~\")", ex);
                mtr.TraceVerboseMessage("Returning blank override section");
                webConfigOverrideSiteConfigurations = new XElement("SiteConfigurations");
            }
            catch (Exception ex)
            {
                mtr.TraceError("An error occured trying to load web.config override sections", ex);
                mtr.TraceVerboseMessage("Returning blank override section");
                webConfigOverrideSiteConfigurations = new XElement("SiteConfigurations");
            }
            return webConfigOverrideSiteConfigurations;
        }


        /// <summary>
        /// Gets the configuration elements from the override section
        /// </summary>
        /// <returns>IEnumerable<XElement> with the configurations.</returns>
        private XElement GetWebConfigOverrideSectionsForSiteTemplate(XElement webConfigSection)
        {
            mtr.TraceVerboseMessage("Starting GetWebConfigOverrideSectionsForSiteTemplate");
            mtr.TraceVerboseMessage("Selecting only the override elements valid for the selected siteconfiguration (template)");
            IEnumerable<XElement> siteConfigurationElements = from siteConfigurationElement in webConfigSection.Elements("SiteConfiguration")
                                                              where siteConfigurationElement.Attribute("Name").Value == this.siteConfigurationName
                                                              select siteConfigurationElement;
            return siteConfigurationElements.FirstOrDefault();
        }
    }
}
