/*
 * Adds existence checks for SharePoint objects that return false instead of throwing when the web
 * or collection is null: a list lookup by title on a web, and a principal lookup in a role
 * assignment collection.
 */
using System;
using System.Linq;
using Microsoft.SharePoint;

namespace SharePointSiteConfigurator.Extensions
{
    public static class SPExtensions
    {
        public static bool ListExists(this SPWeb web, string listName)
        {
            if (web != null)
            {
                // Titles are compared ignoring case, so "Documents" matches a list titled
                // "DOCUMENTS".
                return web.Lists.Cast<SPList>().Any(list => string.Compare(list.Title, listName, true) == 0);
            }
            else
            {
                return false;
            }
        }


        public static bool RoleAssignmentExists(this SPRoleAssignmentCollection roleAssignments, SPPrincipal principal)
        {
            if (roleAssignments != null)
            {
                try
                {
                    // Only an ArgumentException from the lookup is read as "no assignment"; any
                    // other exception propagates to the caller.
                    roleAssignments.GetAssignmentByPrincipal(principal);
                    return true;
                }
                catch (ArgumentException)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

    } //End class

} //end namespace
