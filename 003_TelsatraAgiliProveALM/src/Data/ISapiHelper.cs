/*
 * Declares the contract for site-administration helpers, whose implementation kind is reported
 * through SapiImplType and which are IDisposable, so a helper can be released in a using block.
 * The members cover site queries (connections, sessions, users, credentials), database server and
 * tablespace lookups, domain and project listings, and project state changes such as activation
 * and linking. They also cover user and group membership changes, and creation of projects and
 * templates. The creation calls take an IDbCreateAlmProjectAgiliProveDB for the project database
 * and an optional AdminTaskUpdateDelegate that receives status strings.
 */
using Telsatra.AgiliProve.ALM.Data.Enums;
using Telsatra.AgiliProve.ALM.Data.Interfaces;
using Telsatra.AgiliProve.ALM.Data.Interfaces.SApiHelper;
using Telsatra.AgiliProve.ALM.Data.Model;
using System;
using System.Collections.Generic;


namespace Telsatra.AgiliProve.ALM.Data
{
    public interface ISapiHelper : IDisposable
   {
      /// <summary>
      /// Read-only; the zero value NotSet means the implementation kind was not chosen.
      /// </summary>
      SapiImplType SapiImplType { get; }


      void Connect();
      void Disconnect();
      (string almUser, string almPassword, string almUserId) GetSiteAdminCreds();

      // Sites
      List<ALMConnInfo> GetConnectionInfos();
      List<string> GetALMSessionInfo();
      List<AlmUserInfo> GetAllUsers();

      //  DomainProject
      List<string> GetAllDomains();
      List<IAlmDBInfo> GetAllDBServers();
      IAlmDBInfo GetDBServer(string Name);
      string GetSiteSingleParam(string paramName);
      List<ITablespaceInfo> GetOracleTablespaceInfo(IAlmDBInfo almDBInfo);

      /// <summary>
      /// activeOnly defaults to false here and in the two listing calls below.
      /// </summary>
      Dictionary<string, List<IDomainProject>> GetTemplatesByDomain(bool activeOnly = false);
      List<IDomainProject> GetDomainProjectList(bool activeOnly = false);
      List<string> GetProjectsInDomain(string domain, bool activeOnly = false);
      bool IsProjectActive(string domain, string project);
      void ActivateProject(string domain, string project);
      void DeactivateProject(string domain, string project);
      /// <summary>
      /// updateFunction defaults to null in all three creation calls, so callers may omit status
      /// reporting.
      /// </summary>
      void DoCreateNewAgiliProveProjectFromTemplate(IProjectCreationParams projectCreationParams, IDbCreateAlmProjectAgiliProveDB dbHelper, AdminTaskUpdateDelegate updateFunction = null);
      void DoCreateNewAgiliProveProjectFromProject(IProjectCreationParams projectCreationParams, string copyOptions, IDbCreateAlmProjectAgiliProveDB dbHelper, AdminTaskUpdateDelegate updateFunction = null);
      void DoCreateNewAgiliProveTemplateFromTemplate(IProjectCreationParams projectCreationParams, string copyOptions, IDbCreateAlmProjectAgiliProveDB dbHelper, AdminTaskUpdateDelegate updateFunction = null);
      bool IsUserInProject(string domainName, string projectName, string username);
      /// <summary>
      /// User names are passed as one string, not a list, both here and when removing users or
      /// adding them to a group.
      /// </summary>
      void AddUsersToProject(string domainName, string projectName, string userNames);
      void RemoveUsersFromProject(string domainName, string projectName, string userNames);
      void AddUsersToGroup(string domainName, string projectName, string groupName, string userNames);
      /// <summary>
      /// tableSpace and tempTableSpace default to empty strings.
      /// </summary>
      void DoCreateTemplateFromQCP(IDbCreateAlmProjectAgiliProveDB dbHelper, string domainName, string projectName, AlmDBType dbType,
                                   string dbServerName, bool versionControl, string QCPFile, string tableSpace = "", string tempTableSpace = "");

      List<IDomainProject> GetLinkedProjects(string domainName, string templateName);
      IDomainProject GetTemplateForProject(string domain, string project);

      /// <summary>
      /// Takes the site-admin user and password as arguments.
      /// </summary>
      void DeleteProject(string saUser, string saPassword, string domainName, string projectName);
      void LinkProject(string templateDomain, string templateName, string projectDomain, string projectName);

      void VerifyCreds(string almUrl, string uid, string pwd);

      void UpdateHistoryFlags(IAlmHelper targetConn);
   }
}
