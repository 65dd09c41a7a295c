// The section type that the App.config (the web application's web.config here) declares for the
// configurator's override section: it keeps the section's XML, which the configurator reads raw.
using System.Configuration;
using System.Xml;

namespace Example
{
    public class SiteConfigurationsSection : ConfigurationSection
    {
        protected override void DeserializeSection(XmlReader reader)
        {
            reader.MoveToContent();
            SectionInformation.SetRawXml(reader.ReadOuterXml());
        }
    }
}
