/*
 * Applies WebProperty, RegionalSetting and PropertyBag elements, either through Host.Activate or
 * by calling SharePointUtilities directly, then reads the web back. The error tests check that a
 * bad element is logged and that the elements after it are still applied.
 */
using System.Xml.Linq;
using Microsoft.SharePoint;
using Xunit;

namespace SharePointSiteConfigurator.Tests
{
    public class WebSettingsTests
    {
        [Fact]
        public void WebPropertySetsTheNamedPropertyAndLogsAnUnknownName()
        {
            SPWeb web = Host.NewWeb();
            string trace = Host.Activate(web, "<WebProperty Name=\"NoSuchProperty\" Value=\"x\" /><WebProperty Name=\"Title\" Value=\"Projects\" />");
            // The unknown name is logged, and the following Title element still takes effect.
            Assert.Contains("Could not set a web property", trace);
            Assert.Equal("Projects", web.Title);
        }

        [Fact]
        public void WebPropertyParsesBooleanAndIntegerValues()
        {
            SPWeb web = Host.NewWeb();
            // Called without Host, each value text is converted to the property's type: true
            // becomes a Boolean and 2 becomes an integer.
            SharePointUtilities.SetWebProperty(web, XElement.Parse("<WebProperty Name=\"AllowUnsafeUpdates\" Value=\"true\" />"));
            SharePointUtilities.SetWebProperty(web, XElement.Parse("<WebProperty Name=\"Configuration\" Value=\"2\" />"));
            Assert.True(web.AllowUnsafeUpdates);
            Assert.Equal(2, web.Configuration);
        }

        [Fact]
        public void RegionalSettingsSetEachNamedSetting()
        {
            SPWeb web = Host.NewWeb();
            // Each row pairs a setting name with its value text, and the loop below turns each row
            // into one RegionalSetting element.
            string[,] settings = { { "LocaleId", "1053" }, { "TimeZoneId", "4" }, { "CalendarType", "2" }, { "ShowWeeks", "true" },
                                   { "Time24", "true" }, { "Collation", "7" }, { "FirstDayOfWeek", "1" }, { "FirstWeekOfYear", "2" },
                                   { "WorkDays", "124" }, { "WorkDayStartHour", "420" }, { "WorkDayEndHour", "960" } };
            string elements = "";
            for (int i = 0; i < settings.GetLength(0); i++)
                elements += string.Format("<RegionalSetting Name=\"{0}\" Value=\"{1}\" />", settings[i, 0], settings[i, 1]);
            Host.Activate(web, elements);

            SPRegionalSettings r = web.RegionalSettings;
            // The expected values carry each property's own numeric type, such as uint for
            // LocaleId and ushort for the time zone id, because boxed values of different types
            // are not equal.
            Assert.Equal(new object[] { 1053u, (ushort)4, (short)2, true, true, (short)7, 1u, (short)2, (short)124, (short)420, (short)960 },
                new object[] { r.LocaleId, r.TimeZone.ID, r.CalendarType, r.ShowWeeks, r.Time24, r.Collation, r.FirstDayOfWeek, r.FirstWeekOfYear, r.WorkDays, r.WorkDayStartHour, r.WorkDayEndHour });
        }

        [Fact]
        public void ARegionalSettingThatDoesNotParseIsLogged()
        {
            SPWeb web = Host.NewWeb();
            // 70000 is above 65535, the largest value a ushort time zone id can hold, so that
            // setting fails while Time24 after it still applies.
            string trace = Host.Activate(web, "<RegionalSetting Name=\"TimeZoneId\" Value=\"70000\" /><RegionalSetting Name=\"Time24\" Value=\"true\" />");
            Assert.Contains("Unable to set regional settings", trace);
            // The time zone id stays at 13 instead of taking the bad value.
            Assert.Equal((ushort)13, web.RegionalSettings.TimeZone.ID);
            Assert.True(web.RegionalSettings.Time24);
        }

        [Fact]
        public void PropertyBagEntriesAreAddedThenUpdatedAndRemovedByTheElementsName()
        {
            SPWeb web = Host.NewWeb();
            Host.Activate(web, "<PropertyBag Name=\"Department\" Value=\"Sales\" /><PropertyBag Name=\"Department\" Value=\"Finance\" />");
            // A second entry with the same name updates the first instead of failing.
            Assert.Equal("Finance", web.Properties["Department"]);

            // The key comes from the element's own name, Department, not from any attribute.
            SharePointUtilities.RemovePropertyBag(web, new XElement("Department"));
            Assert.False(web.Properties.ContainsKey("Department"));
        }
    }
}
