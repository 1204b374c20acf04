/*
 * Brings a project's user list and its group membership in line with a requested set. It also
 * checks a target project's template type and resolves releases and cycles from text.
 * UpdateUserGroupMembership first adds and removes project users through a SAPI helper and
 * disconnects it. It then loads the OTA customization from the shared otaTDConn connection,
 * reconciles each named group and commits once. The result is a text log of the changes made. The
 * release helpers take the text between square brackets as the factory key, and they turn
 * semicolon-separated values into OTA List objects.
 */
using Telsatra.AgiliProve.ALM.API.Models;
using Mercury.TD.Client.Ota.QC9;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Telsatra.AgiliProve.ALM.Data.Model;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.Analyzer.Log;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmHelperCOM : IAlmHelper
    {
        /// <summary>
        /// Changes the caller's GroupUsers entries: names already in a group are removed from
        /// groupUsers.Users while the method runs.
        /// </summary>
        public string UpdateUserGroupMembership(UserGroupMembership userGroupMembership)
        {
            _logger.Trace($"UpdateUserGroupMembership::userGroupMembership({userGroupMembership.LogParam()})");
            var retval = new StringBuilder();
            Customization otaCust;
            CustomizationUsersGroups otaCustUserGroups;
            CustomizationUsers otaCustUsers;

            ISapiHelper sapiHelper = SapiHelperFactory.GetSapi(true);
            var usersToAdd = new StringBuilder();
            var delimiter = "";
            var projectUsers = GetProjectUsers();
            // Requested users whose UserId matches no project user, ignoring case, are joined with
            // commas. For example, requested A, b, C against project users B gives "A,C".
            foreach (var user in userGroupMembership.Users)
            {
                if (!projectUsers.Any(o => o.UserId.ToLower().Equals(user.UserId.ToLower())))
                {
                    usersToAdd.Append(delimiter + user.UserId);
                    delimiter = ",";
                }
            }
            // SAPI is only called when at least one user is missing, so an empty request list adds
            // nothing.
            if (usersToAdd.Length > 0)
            {
                sapiHelper.AddUsersToProject(DomainName, ProjectName, usersToAdd.ToString());
                retval.AppendLine("Adding users to project: " + usersToAdd.ToString());
            }

            delimiter = "";
            var usersToRemove = new StringBuilder();
            // Compares against projectUsers as fetched before the additions, so users just added
            // are never candidates for removal.
            foreach (var user in projectUsers)
            {
                if (!userGroupMembership.Users.Any(o => o.UserId.ToLower().Equals(user.UserId.ToLower())))
                {
                    usersToRemove.Append(delimiter + user.UserId);
                    delimiter = ",";
                }
            }
            // Every project user left out of the request is removed. An empty request list
            // therefore removes all current project users.
            if (usersToRemove.Length > 0)
            {
                sapiHelper.RemoveUsersFromProject(DomainName, ProjectName, usersToRemove.ToString());
                retval.AppendLine("Removing users from project: " + usersToRemove.ToString());
            }
            // The SAPI session is closed before the customization work, which uses the OTA
            // connection instead.
            sapiHelper.Disconnect();

            otaCust = (Customization)otaTDConn.Customization;
            // Load must run before UsersGroups and Users are read. Nothing is saved until Commit
            // is called after all groups are processed.
            otaCust.Load();
            otaCustUserGroups = (CustomizationUsersGroups)otaCust.UsersGroups;
            otaCustUsers = (CustomizationUsers)otaCust.Users;
            foreach (Telsatra.AgiliProve.ALM.API.Interfaces.IGroupUsers groupUsers in userGroupMembership.GroupUsers)
            {
                // The group is looked up by its name in the loaded customization.
                var tdGroup = (CustomizationUsersGroup)otaCustUserGroups[groupUsers.Name];
                var groupUserList = tdGroup.UsersList();
                // The OTA list is indexed from 1, so the loop runs from 1 to Count inclusive.
                for (int counter = 1; counter <= groupUserList.Count; counter++)
                {
                    var otaUser = (CustomizationUser)groupUserList[counter];
                    // A name that is both in the group and in the request is dropped from the
                    // request list, so the add loop below skips it. A group member who is not
                    // requested is removed from the group.
                    if (groupUsers.Users.Contains(otaUser.Name))
                    {
                        groupUsers.Users.Remove(otaUser.Name);
                    }
                    else
                    {
                        otaUser.RemoveFromGroup(tdGroup);
                        retval.AppendLine($"Removing user [{otaUser.Name}] from group [{tdGroup.Name}]");
                    }
                }

                // Only the requested names not already in the group remain here, and each one is
                // looked up and added.
                foreach (string userName in groupUsers.Users)
                {
                    dynamic otaUser;
                    otaUser = otaCustUsers[userName];
                    otaUser.AddToGroup(tdGroup);
                    retval.AppendLine($"Added user [{userName}] to group [{tdGroup.Name}]");
                }
            }

            // One commit saves every removal and addition made across all groups.
            otaCust.Commit();

            return retval.ToString();
        }

        public bool VerifyCrossProjectCustomization(string targetDomain, string targetProject)
        {
            _logger.Trace($"VerifyCrossProjectCustomization::targetDomain({targetDomain.LogParam()})  targetProject({targetProject.LogParam()})");
            TemplateManager otaTemplateMgr = otaTDConn.TemplateManager;
            var projectTemplate = otaTemplateMgr[targetDomain, targetProject];
            // Returns true when the template manager value is olsTemplateEnabled or
            // olsTemplateDisabled, and false for any other value.
            if (projectTemplate == (int)OLETemplateType.olsTemplateEnabled || projectTemplate == (int)OLETemplateType.olsTemplateDisabled)
                return true;
            else
                return false;
        }

        public IAlmReqData AlmReqData { get; set; }
        public IAlmResourceData AlmResourceData { get; set; }
        public IAlmComponentData AlmComponentData { get; set; }
        public IAlmTestData AlmTestData { get; set; }
        public IAlmTestSetData AlmTestSetData { get; set; }
        public IAlmRunData AlmRunData { get; set; }
        public IAlmDefectData AlmDefectData { get; set; }
        public IAlmReleaseData AlmReleaseData { get; set; }

        private Release GetReleaseByString(ReleaseFactory otaReleaseFactory, string value)
        {
            _logger.Trace($"GetReleaseByString::otaReleaseFactory({otaReleaseFactory.LogParam()})  value({value.LogParam()})");
            // The factory is indexed with the text GetTextBetween finds between "[" and "]", not
            // with the whole value.
            Release otaRelease = (Release)otaReleaseFactory[value.GetTextBetween("[", "]")];
            return otaRelease;
        }

        private Cycle GetReleaseCycleByString(CycleFactory otaCycleFactory, string value)
        {
            _logger.Trace($"GetReleaseCycleByString::otaCycleFactory({otaCycleFactory.LogParam()})  value({value.LogParam()})");
            Cycle otaCycle = (Cycle)otaCycleFactory[value.GetTextBetween("[", "]")];
            return otaCycle;
        }

        private List GetReleaseListByString(ReleaseFactory otaReleaseFactory, string value)
        {
            _logger.Trace($"GetReleaseListByString::otaReleaseFactory({otaReleaseFactory.LogParam()})  value({value.LogParam()})");
            List otaList = new List();
            // Splits on ';' and drops empty entries, so "a;;b;" yields two lookups and an empty
            // string returns an empty List.
            var values = value.Split(";".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);
            foreach (var release in values)
            {
                Release otaRelease = GetReleaseByString(otaReleaseFactory, release);
                otaList.Add(otaRelease);
            }

            return otaList;
        }

        private List GetReleaseCycleListByString(CycleFactory otaCycleFactory, string value)
        {
            _logger.Trace($"GetReleaseCycleListByString::otaCycleFactory({otaCycleFactory.LogParam()})  value({value.LogParam()})");
            List otaList = new List();
            // Uses the same splitting rule as the release list, with each entry resolved through
            // the cycle factory instead.
            var values = value.Split(";".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);
            foreach (var release in values)
            {
                Cycle otaCycle = GetReleaseCycleByString(otaCycleFactory, release);
                otaList.Add(otaCycle);
            }

            return otaList;
        }
    }
}
