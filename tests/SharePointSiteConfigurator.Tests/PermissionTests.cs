/*
 * Activates RoleInheritance, RoleDefinition and RoleDefinitionToDelete elements on fresh webs and
 * checks the resulting role assignments and definitions. The inheritance tests and the last
 * definition test use sub webs from Host.NewWeb("sub"), which they treat as webs that inherit
 * their permissions.
 */
using Microsoft.SharePoint;
using Xunit;

namespace SharePointSiteConfigurator.Tests
{
    public class PermissionTests
    {
        [Fact]
        public void RoleInheritanceBreaksOnceAndResets()
        {
            SPWeb web = Host.NewWeb("sub");
            Host.Activate(web, "<RoleInheritance Value=\"BreakCopy\" />");
            Assert.True(web.HasUniqueRoleAssignments);
            SPRoleAssignmentCollection assignments = web.RoleAssignments;
            // Copying the parent's assignments keeps one for the site owner.
            Assert.NotNull(assignments.GetAssignmentByPrincipal(web.Site.Owner));

            Host.Activate(web, "<RoleInheritance Value=\"BREAKCOPY\" />");
            // The value is matched without regard to case, and a web that is already broken is not
            // broken again, so the collection object stays the same.
            Assert.Same(assignments, web.RoleAssignments);

            Host.Activate(web, "<RoleInheritance Value=\"inherit\" />");
            Assert.False(web.HasUniqueRoleAssignments);
        }

        [Fact]
        public void BreakNoCopyLeavesNoAssignmentsAndAnUnknownValueIsLogged()
        {
            SPWeb web = Host.NewWeb("sub");
            string trace = Host.Activate(web, "<RoleInheritance Value=\"Sometimes\" /><RoleInheritance Value=\"BreakNoCopy\" />");
            // The unknown value is logged in lower case and does not stop the next element from
            // being applied.
            Assert.Contains("Invalid role inheritance property: sometimes", trace);
            Assert.Empty(web.RoleAssignments);
        }

        [Fact]
        public void RoleDefinitionSumsTheTruePermissionsAndIsDeleted()
        {
            SPWeb web = Host.NewWeb();
            Host.Activate(web, "<RoleDefinition Name=\"Reviewer\" Description=\"Reviews\"><Permission Name=\"ViewListItems\">true</Permission>"
                + "<Permission Name=\"EditListItems\">true</Permission><Permission Name=\"DeleteListItems\">false</Permission></RoleDefinition>");
            // Only permissions whose text is true are combined, so DeleteListItems, marked false,
            // is left out.
            Assert.Equal(SPBasePermissions.ViewListItems | SPBasePermissions.EditListItems, web.RoleDefinitions["Reviewer"].BasePermissions);
            Assert.Equal("Reviews", web.RoleDefinitions["Reviewer"].Description);

            Host.Activate(web, "<RoleDefinitionToDelete Name=\"Reviewer\" />");
            // The collection's indexer throws ArgumentException for a missing name, which is how
            // the test proves the deletion.
            Assert.Throws<System.ArgumentException>(() => web.RoleDefinitions["Reviewer"]);
        }

        [Fact]
        public void NoRoleDefinitionIsMadeOnAWebThatInherits()
        {
            SPWeb web = Host.NewWeb("sub");
            Host.Activate(web, "<RoleDefinition Name=\"Reviewer\"><Permission Name=\"ViewListItems\">true</Permission></RoleDefinition>");
            Assert.Throws<System.ArgumentException>(() => web.RoleDefinitions["Reviewer"]);
        }
    }
}
