/*
 * Exercises the elements that manage groups and administrators. These cover creating and updating
 * site groups with their owner, default user and role, the three default associated groups, adding
 * users to groups, and replacing site collection administrators. Two helpers flatten a user
 * collection, or a group's role bindings, into a semicolon-joined string so a whole result fits
 * one assertion.
 */
using System.Linq;
using Microsoft.SharePoint;
using Xunit;

namespace SharePointSiteConfigurator.Tests
{
    public class GroupTests
    {
        private static string Logins(SPUserCollection users)
        {
            // Keeps the collection's order, so asserts on this string also fix the order in which
            // users were added.
            return string.Join(";", users.Cast<SPUser>().Select(u => u.LoginName));
        }

        private static string Roles(SPWeb web, SPGroup group)
        {
            // Reads the role definitions bound to the group through its role assignment on this
            // web.
            return string.Join(";", web.RoleAssignments.GetAssignmentByPrincipal(group).RoleDefinitionBindings.Cast<SPRoleDefinition>().Select(d => d.Name));
        }

        [Fact]
        public void SiteGroupCreatesTheGroupWithItsOwnerUserAndRole()
        {
            SPWeb web = Host.NewWeb();
            // With AddSiteTitleToNames true, the title and a space are put before group names,
            // giving Team Editors.
            web.Title = "Team";
            // The second group names the first as its Owner by its bare name Editors, yet gets the
            // prefixed Team Editors group. DefaultUser null is literal text that leaves the group
            // with no users.
            Host.Activate(web, "<SiteGroup Name=\"Editors\" Role=\"Contribute\" DefaultUser=\"CONTOSO\\ann\" Owner=\"CONTOSO\\bob\" Description=\"Edit\" AddSiteTitleToNames=\"true\" />"
                + "<SiteGroup Name=\"Guests\" Role=\"Read\" DefaultUser=\"null\" Owner=\"Editors\" AddSiteTitleToNames=\"true\" />");
            SPGroup editors = web.SiteGroups["Team Editors"];
            Assert.Equal(new object[] { "CONTOSO\\bob", "CONTOSO\\ann", "Edit", "Contribute" },
                new object[] { ((SPUser)editors.Owner).LoginName, Logins(editors.Users), editors.Description, Roles(web, editors) });
            SPGroup guests = web.SiteGroups["Team Guests"];
            Assert.Same(editors, guests.Owner);
            Assert.Equal(0, guests.Users.Count);
        }

        [Fact]
        public void SiteGroupUpdatesAndRenamesAnExistingGroupWithOneRole()
        {
            SPWeb web = Host.NewWeb();
            // The second element uses the same name, so it updates the existing group instead of
            // adding one. SiteCollectionAdministrator and siteowner both resolve to the site
            // owner, and RenameGroupTo makes the group reachable as Reviewers.
            Host.Activate(web, "<SiteGroup Name=\"Editors\" Role=\"Contribute\" DefaultUser=\"null\" Owner=\"CONTOSO\\bob\" />"
                + "<SiteGroup Name=\"Editors\" Role=\"Read\" DefaultUser=\"SiteCollectionAdministrator\" Owner=\"siteowner\" Description=\"New\""
                + " AllowMembersEditMembership=\"true\" RenameGroupTo=\"Reviewers\" OnlyAllowMembersViewMembership=\"true\" />");
            SPGroup group = web.SiteGroups["Reviewers"];
            Assert.Same(web.Site.Owner, group.Owner);
            // LOCAL\owner is the site owner's login, added here as the default user.
            Assert.Equal("LOCAL\\owner", Logins(group.Users));
            Assert.True(group.AllowMembersEditMembership && group.OnlyAllowMembersViewMembership);
            Assert.Equal("New", group.Description);
            // Only Read remains, so the earlier Contribute binding must be replaced rather than
            // added to.
            Assert.Equal("Read", Roles(web, group));
        }

        [Fact]
        public void DefaultAssociatedGroupsAreNamedFromTheSeed()
        {
            SPWeb web = Host.NewWeb();
            // The keyword is given in lower case here and still stands for the site owner, and an
            // empty userlogin2 adds no second user. Group names are the seed plus a space and
            // Owners, Members or Visitors.
            Host.Activate(web, "<DefaultAssociatedGroups userlogin=\"sitecollectionadministrator\" userlogin2=\"\" groupNameSeed=\"Projects\" />");
            Assert.Equal("LOCAL\\owner", Logins(web.SiteGroups["Projects Owners"].Users));
            // Members get Contribute and Visitors get Read.
            Assert.Equal("Contribute", Roles(web, web.SiteGroups["Projects Members"]));
            Assert.Equal("Read", Roles(web, web.SiteGroups["Projects Visitors"]));

            SPWeb named = Host.NewWeb();
            Host.Activate(named, "<DefaultAssociatedGroups userlogin=\"CONTOSO\\ann\" userlogin2=\"sitecollectionadministrator\" groupNameSeed=\"Team\" />");
            // With two logins, both become owners in attribute order, and the keyword in the
            // second position still resolves to the site owner.
            Assert.Equal("CONTOSO\\ann;LOCAL\\owner", Logins(named.SiteGroups["Team Owners"].Users));
        }

        [Fact]
        public void AddUserToGroupAddsDomainUsersAndTracesAMissingGroup()
        {
            SPWeb web = Host.NewWeb();
            string trace = Host.Activate(web, "<SiteGroup Name=\"Editors\" Role=\"Contribute\" DefaultUser=\"null\" Owner=\"CONTOSO\\bob\" />"
                + "<SiteGroup Name=\"Guests\" Role=\"Read\" DefaultUser=\"null\" Owner=\"CONTOSO\\bob\" />"
                + "<AddUserToGroup GroupName=\"Editors\" Users=\"CONTOSO\\ann;CONTOSO\\cy;Guests\" /><AddUserToGroup GroupName=\"Nobody\" Users=\"CONTOSO\\ann\" />");
            Assert.Equal("CONTOSO\\ann;CONTOSO\\cy;Guests", Logins(web.SiteGroups["Editors"].Users));
            Assert.Contains("Cannot find Nobody group", trace);
        }

        [Fact]
        public void AddUserToSiteCollectionAdministratorsReplacesTheAdministrators()
        {
            SPWeb web = Host.NewWeb();
            // This group name is handled apart from site groups: the listed users become the site
            // collection administrators, exactly and in order.
            Host.Activate(web, "<AddUserToGroup GroupName=\"SiteCollectionAdministrators\" Users=\"CONTOSO\\ann;CONTOSO\\bob\" />");
            Assert.Equal("CONTOSO\\ann;CONTOSO\\bob", Logins(web.SiteAdministrators));
        }

        [Fact]
        public void SetSiteCollectionAdministratorsReplacesThemAndRemovesTheFormer()
        {
            SPWeb web = Host.NewWeb();
            // Logins come back in lower case. The former administrator LOCAL\owner leaves the site
            // users altogether, not only the administrators.
            Host.Activate(web, "<SetSiteCollectionAdministrators Users=\"CONTOSO\\Ann;CONTOSO\\bob\" AllowWebConfigOverride=\"false\" />");
            Assert.Equal("contoso\\ann;contoso\\bob", Logins(web.SiteAdministrators));
            Assert.DoesNotContain("LOCAL\\owner", Logins(web.SiteUsers));

            SPWeb plain = Host.NewWeb();
            // AllowWebConfigOverride may be left out.
            Host.Activate(plain, "<SetSiteCollectionAdministrators Users=\"CONTOSO\\cy\" />");
            Assert.Equal("contoso\\cy", Logins(plain.SiteAdministrators));
        }
    }
}
