/*
 * Wraps a site-administration COM session and an OTA project connection to manage ALM projects and
 * users. Connect must run first: it logs the shared sapi session in with the site-admin
 * credentials from app settings. Most queries call one sapi method, parse the XML it returns and
 * map elements to model objects. The three DoCreateNewAgiliProve flows copy a project, activate
 * it, adjust user and group membership, and open OTA connections to both source and target.
 * Through those connections they copy settings categories and root-requirement attachment files,
 * then record the new project's PUID through the supplied database helper.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.ALM.Data.Enums;
using Telsatra.AgiliProve.ALM.Data.Interfaces;
using Telsatra.AgiliProve.ALM.Data.Interfaces.SApiHelper;
using Telsatra.AgiliProve.ALM.Data.Model;
using Telsatra.AgiliProve.ALM.Data.Model.SApiHelper;
using Telsatra.AgiliProve.Core.API.Extensions;
using log4net;
using Mercury.TD.Client.Ota.QC9;

namespace Telsatra.AgiliProve.ALM.Data.COM
{

	/// <summary>
	/// Implements ISapiHelper on one SAapiClass session, so an instance holds a single login at a
	/// time; Dispose and the finalizer log that session out.
	/// </summary>
	[AnalyzeLogging]
	internal class SapiHelperCOM : ISapiHelper, IDisposable
	{
		private static readonly ILog _logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

		#region Constructors and Destructor
		public SapiHelperCOM()
		{
		}

		#endregion

		#region Methods
		/// <summary>
		/// The shared site-admin session. It is null until Connect runs, and Disconnect and Dispose
		/// set it back to null, so every instance method that calls sapi needs Connect first.
		/// </summary>
		private Mercury.TD.Client.Ota.QC9.SAapiClass sapi = null;

		#region ISapiHelper implementation
		public SapiImplType SapiImplType { get; } = SapiImplType.COM;

		/// <summary>
		/// Credentials come from GetSiteAdminCreds, which throws before any login is attempted when
		/// the user, password or user id is empty. The server address is read from the ALM.Url app
		/// setting.
		/// </summary>
		public void Connect()
		{
			_logger.Trace("Connect::");
			var creds = this.GetSiteAdminCreds();
			string almUser = creds.almUser;
			string almPassword = creds.almPassword;
			string almUserId = creds.almUserId;

			string almUrl = ConfigurationManager.AppSettings["ALM.Url"];

			// A new COM object is created on each call, so a second Connect replaces the reference
			// without logging the earlier session out.
			sapi = new Mercury.TD.Client.Ota.QC9.SAapiClass();
			sapi.Login(almUrl, almUser, almPassword);
		}

		public void Disconnect()
		{
			_logger.Trace("Disconnect::");
			sapi.Logout();
			sapi = null;
		}

		public void ActivateProject(string domain, string project)
		{
			_logger.Trace($"ActivateProject::domain({domain.LogParam()})  project({project.LogParam()})");
			sapi.ActivateProject(domain, project);
		}

		public void DeactivateProject(string domain, string project)
		{
			_logger.Trace($"DeactivateProject::domain({domain.LogParam()})  project({project.LogParam()})");
			sapi.DeactivateProject(domain, project);
		}

		public void AddUsersToProject(string domainName, string projectName, string userNames)
		{
			_logger.Trace($"AddUsersToProject::domainName({domainName.LogParam()})  projectName({projectName.LogParam()})  userNames({userNames.LogParam()})");
			sapi.AddUsersToProject(domainName, projectName, userNames);
		}

		public void RemoveUsersFromProject(string domainName, string projectName, string userNames)
		{
			_logger.Trace($"RemoveUsersFromProject::domainName({domainName.LogParam()})  projectName({projectName.LogParam()})  userNames({userNames.LogParam()})");
			sapi.RemoveUsersFromProject(domainName, projectName, userNames);
		}

		public void AddUsersToGroup(string domainName, string projectName, string groupName, string userNames)
		{
			_logger.Trace($"AddUsersToGroup::domainName({domainName.LogParam()})  projectName({projectName.LogParam()})  groupName({groupName.LogParam()})  userNames({userNames.LogParam()})");
			sapi.AddUsersToGroup(domainName, projectName, groupName, userNames);
		}

		public bool IsProjectActive(string domain, string project)
		{
			_logger.Trace($"IsProjectActive::domain({domain.LogParam()})  project({project.LogParam()})");
			// GetProject returns the project's fields as XML; the project counts as active only
			// when PR_IS_ACTIVE is exactly "Y", so "y" or "N" give false.
			string xml = sapi.GetProject(domain, project);
			XElement doc = XElement.Parse(xml);
			return (doc.Element("PR_IS_ACTIVE").Value.Equals("Y"));
		}

		public bool IsUserAdmin(string userId)
		{
			_logger.Trace($"IsUserAdmin::userId({userId.LogParam()})");
			// Scans the direct TDXItem children of the role list and returns true if any of them
			// has an RT_ROLE_NAME of exactly "SiteAdministrators", compared case-sensitively.
			string xml = sapi.GetRolesOfUser(userId);
			XElement doc = XElement.Parse(xml);

			var r = from m in doc.Elements("TDXItem")
					where m.Element("RT_ROLE_NAME").Value.Equals("SiteAdministrators")
					select m;

			if (r.Count() > 0) 
				return true;
			return false;
		}

		public bool IsUserInProject(string domainName, string projectName, string username)
		{
			_logger.Trace($"IsUserInProject::domainName({domainName.LogParam()})  projectName({projectName.LogParam()})  username({username.LogParam()})");
			// Descendants finds USER_NAME at any depth of the returned XML, and the match ignores
			// case under the current culture, so "JSmith" matches "jsmith".
			string xml = sapi.GetUsersInProject(domainName, projectName);
			XElement doc = XElement.Parse(xml);

			bool result = doc.Descendants("USER_NAME").Any(u => u.Value.Equals(username, StringComparison.CurrentCultureIgnoreCase));
			return result;
		}

		public List<IAlmDBInfo> GetAllDBServers()
		{
			_logger.Trace($"GetAllDBServers::");
			// Each TDXItem that has a DBSERVER_ID child becomes one AlmDBInfo. Its fields are
			// filled by switching on the child element names, so the order of the elements in the
			// XML does not matter.
			string xml = sapi.GetAllDBServers();

			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			XmlElement root = doc.DocumentElement;

			XmlNodeList nodes = root.SelectNodes("//TDXItem[DBSERVER_ID]");
			int dbServerId = 0;
			string dbServerName = "";
			string dbConnStr = "";
			string dbAdminUser = "";
			string dbAdminPassword = "";
			AlmDBType dbType = AlmDBType.MSSQL;
			bool dbNativeAuth = false;

			List<IAlmDBInfo> result = new List<IAlmDBInfo>();

			foreach (XmlNode node in nodes)
			{
				foreach (XmlNode child in node.ChildNodes)
				{
					string value = child.InnerText;
					switch (child.Name)
					{
						case "DBSERVER_ID":
							dbServerId = Int32.Parse(value);
							break;
						case "DBSERVER_NAME":
							dbServerName = value;
							break;
						case "DB_TYPE":
							switch (value)
							{
								// DB_TYPE arrives as text; "2" selects MSSQL and "3" selects
								// Oracle, and any other value leaves dbType unchanged.
								case "2":
									dbType = AlmDBType.MSSQL;
									break;
								case "3":
									dbType = AlmDBType.Oracle;
									break;
							}
							break;
						case "DB_CONNSTR_FORMAT":
							dbConnStr = value;
							break;
						case "DB_NATIVE_AUTHENTICATION":
							// Native authentication is true only for the exact value "Y".
							dbNativeAuth = value.Equals("Y");
							break;
						case "DB_ADMIN_USER":
							dbAdminUser = value;
							break;
						case "DB_ADMIN_PASSWORD":
							dbAdminPassword = value;
							break;
					}
				}
				var info = new AlmDBInfo(dbServerId, dbServerName, dbType, dbConnStr, dbNativeAuth, dbAdminUser, dbAdminPassword);
				result.Add(info);
			}

			return result;
		}

		public List<string> GetAllDomains()
		{
			_logger.Trace($"GetAllDomains::");
            string xml = sapi.GetAllDomains();
			XElement doc = XElement.Parse(xml);
			// Collects every DOMAIN_NAME element at any depth, in document order, without removing
			// duplicates.
			var o = doc.Descendants("DOMAIN_NAME");
			List<string> result = o.Select(d => d.Value).ToList();
			return result;
        }

		public List<Model.AlmUserInfo> GetAllUsers()
		{
			_logger.Trace($"GetAllUsers::");
			List <Model.AlmUserInfo>result = new List<Model.AlmUserInfo>();

			// The raw XML is fetched through GetAllUsersXml and read with XPath
			// /GetAllUsers/TDXItem, so only items directly under a GetAllUsers root are returned.
			string data = GetAllUsersXml();
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(data);

			XmlNodeList nodes = doc.SelectNodes("/GetAllUsers/TDXItem");
			foreach (XmlNode node in nodes)
			{
				Model.AlmUserInfo user = new Model.AlmUserInfo();
				// User ids are lowercased so they can be compared with the lowercase ids used
				// elsewhere; the full name keeps its case. The first USER_NAME and FULL_NAME child
				// of each item is used.
				user.UserId = node.SelectNodes("USER_NAME")[0].InnerText.ToLower();
				user.UserFullName = node.SelectNodes("FULL_NAME")[0].InnerText;
				result.Add(user);
			}

			return result;
		}

		private string GetAllUsersXml()
		{
			_logger.Trace($"GetAllUsersXml::");
			string data = sapi.GetAllUsers();
			return data;
		}

		public List<string> GetALMSessionInfo()
		{
			_logger.Trace($"GetALMSessionInfo::");
			// Returns one PROJECT_SESSION_ID per TDXItem found at any depth of the connection
			// list, in document order.
			string xml = sapi.GetConnections();
			XElement doc = XElement.Parse(xml);

			List<string> result = new List<string>();

			var connections = doc.Descendants("TDXItem");
			foreach (var conn in connections)
			{
				result.Add(conn.Element("PROJECT_SESSION_ID").Value);
			};

			return result;
		}

		public List<ALMConnInfo> GetConnectionInfos()
		{
			_logger.Trace($"GetConnectionInfos::");
			List<ALMConnInfo> result = new List<ALMConnInfo>();

			// Unlike GetALMSessionInfo, this reads only the direct TDXItem children of the root.
			// Every listed element must be present, because .Value is read from each Element call
			// without a null check.
			XElement doc = GetConnections();
			var connections = doc.Elements("TDXItem");
			foreach (var conn in connections)
			{
				ALMConnInfo info = new ALMConnInfo
				{
					ProjectSessionId = conn.Element("PROJECT_SESSION_ID").Value,
					HostName = conn.Element("HOSTNAME").Value,
					UserName = conn.Element("USERNAME").Value,
					Domain = conn.Element("DOMAIN").Value,
					Project = conn.Element("PROJECT").Value,
					ClientType = conn.Element("CLIENTTYPE").Value,
					LastAction = conn.Element("LASTACTION").Value,
				};

				result.Add(info);
			}
			return result;
		}

		private XElement GetConnections()
		{
			_logger.Trace($"GetConnections::");
			string xml = sapi.GetConnections();
			XElement doc = XElement.Parse(xml);
			return doc;
		}

		public IAlmDBInfo GetDBServer(string Name)
		{
			_logger.Trace($"GetDBServer::Name({Name.LogParam()})");
            List<IAlmDBInfo> dbServers = GetAllDBServers();
			// The name match is exact and case-sensitive. First throws InvalidOperationException
			// when no server matches, and every lookup fetches the whole server list again.
			return dbServers.Where(o => o.Name.Equals(Name)).First();
		}

		public List<IDomainProject> GetDomainProjectList(bool activeOnly = false)
		{
			_logger.Trace($"GetDomainProjectList::activeOnly({activeOnly.LogParam()})");
            // Both filters are deferred LINQ queries over the parsed XML; ToList runs them once.
            // Type is "Template" when IS_TEMPLATE is "Y" and "Project" for any other value.
            string xml = sapi.GetAllProjects("");
            XElement doc = XElement.Parse(xml);
            var projects = doc.Elements("Project");
            if (activeOnly)
                projects = projects.Where(p => p.Element("PR_IS_ACTIVE").Value == "Y");
            var results = projects.Select(p => new DomainProject
            {
                Domain = p.Element("DOMAIN_NAME").Value,
                Project = p.Element("PROJECT_NAME").Value,
                Type = p.Element("IS_TEMPLATE").Value.Equals("Y") ? "Template" : "Project"
            });
            return results.ToList<IDomainProject>();
		}


		public List<Interfaces.SApiHelper.IDomainProject> GetLinkedProjects(string domainName, string templateName)
		{
			// Passed to GetLinkedProjects as the link type, the same text that LinkProject and
			// LINK_TYPE_TEMPLATE use.
			const string TEMPLATE = "template";
			_logger.Trace($"GetLinkedProjects::domainName({domainName.LogParam()})  templateName({templateName.LogParam()})");
			string linkedProjects = sapi.GetLinkedProjects(domainName, templateName, TEMPLATE);
			XElement doc = XElement.Parse(linkedProjects);
			var projects = doc.Elements("TDXItem");
			// Type is copied from PROJECT_TYPE as returned, not mapped to the "Template"/"Project"
			// values used by GetDomainProjectList.
			var results = projects.Select(p => new DomainProject
			{
				Domain = p.Element("DOMAIN_NAME").Value,
				Project = p.Element("PROJECT_NAME").Value,
				Type = p.Element("PROJECT_TYPE").Value
			});
			return results.ToList<IDomainProject>();
		}

		public List<ITablespaceInfo> GetOracleTablespaceInfo(IAlmDBInfo almDBInfo)
		{
			_logger.Trace($"GetOracleTablespaceInfo::almDBInfo({almDBInfo.LogParam()})");
			// Passes the server's connection string and admin credentials exactly as stored, with
			// no decoding of the password.
			string xml = sapi.GetTablespaceInfo(almDBInfo.ConnStr, almDBInfo.AdminUser, almDBInfo.AdminPassword);

			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			XmlElement root = doc.DocumentElement;

			XmlNodeList nodes = root.SelectNodes("//TDXItem[TABLESPACE_NAME]");
			List<ITablespaceInfo> result = new List<ITablespaceInfo>();

			foreach (XmlNode node in nodes)
			{
				// These defaults are reset for each tablespace node, so a node without IS_TEMP
				// gets false and a node without FREE_SPACE_IN_MB gets an empty status.
				string name = "";
				string spaceStatus = "";
				bool isTemp = false;

				foreach (XmlNode child in node.ChildNodes)
				{
					string value = child.InnerText;
					switch (child.Name)
					{
						case "TABLESPACE_NAME":
							name = value;
							break;
						case "IS_TEMP":
							isTemp = value.Equals("Y") ? true : false;
							break;
						case "FREE_SPACE_IN_MB":
							// For example, FREE_SPACE_IN_MB "512" gives the status text "(512 Mb
							// Free)".
							spaceStatus = $"({value} Mb Free)";
							break;
					}
				}
				var info = new TablespaceInfo(name, isTemp, spaceStatus);
				result.Add(info);
			}

			return result;
		}

		public string GetProjectPUID(string domainName, string projectName)
		{
			_logger.Trace($"GetProjectPUID::domainName({domainName.LogParam()})  projectName({projectName.LogParam()})");
			string xml = sapi.GetProject(domainName, projectName);
			// An empty reply gives "" rather than an exception. A non-empty reply without
			// PROJECT_UID would fail on .Value.
			if (xml.Length > 0)
			{
				XElement doc = XElement.Parse(xml);
				string puid = doc.Element("PROJECT_UID").Value;
				return puid;
			}
			return "";
		}

		public List<string> GetProjectsInDomain(string domain, bool activeOnly = false)
		{
			_logger.Trace($"GetProjectsInDomain::domain({domain.LogParam()})  activeOnly({activeOnly.LogParam()})");
			string xml = sapi.GetAllDomainProjects(domain);
			if (xml.Length > 0)
			{
				XElement doc = XElement.Parse(xml);
				// With activeOnly, each PROJECT_NAME is kept only when its parent element has
				// PR_IS_ACTIVE "Y". The null-conditional drops names whose parent has no
				// PR_IS_ACTIVE at all.
				var ps = doc.Descendants("PROJECT_NAME");
				if (activeOnly)
					ps = ps.Where(p => p.Parent.Element("PR_IS_ACTIVE")?.Value == "Y");
				List<string> result = ps.Select(d => d.Value).ToList();
				return result;
			}
			return new List<string>();
		}

		public string GetSiteSingleParam(string paramName)
		{
			_logger.Trace($"GetSiteSingleParam::paramName({paramName.LogParam()})");
			try
			{
				// The second argument to GetSiteSingleParam is passed as 1 under this name.
				const int IS_ADMIN = 1;
				string xml = sapi.GetSiteSingleParam(paramName, IS_ADMIN);
				XElement doc = XElement.Parse(xml);
				var r = doc.Elements("PARAM_VALUE");
				// Returns the first PARAM_VALUE child, or "" when there is none. Any exception,
				// including a parse error or a missing session, also gives "", so callers cannot
				// tell a missing parameter from a failed call.
				if (r.Count() > 0)
				{
					return r.First().Value;
				}
				return "";
			}
			catch
			{
        		return "";
			}
		}

		public IDomainProject GetTemplateForProject(string domain, string project)
		{
			_logger.Trace($"GetTemplateForProject::domain({domain.LogParam()})  project({project.LogParam()})");
			// Scans every template on the site and fetches the linked projects of each one (one
			// sapi call per template). It returns the first template whose links contain the exact
			// domain and project, compared case-sensitively, or null when none does.
			List<IDomainProject> projects = GetDomainProjectList(false);
			foreach (var p in projects)
			{
				if (p.Type.Equals("Template"))
				{
					List<IDomainProject> linked = GetLinkedProjects(p.Domain, p.Project);
					foreach (IDomainProject linkedP in linked)
					{
						if (linkedP.Domain.Equals(domain) && linkedP.Project.Equals(project))
						{
							return p;
						}
					}
				}
			}
			return null;
		}

		public Dictionary<string, List<IDomainProject>> GetTemplatesByDomain(bool activeOnly = false)
		{
			_logger.Trace($"GetTemplatesByDomain::activeOnly({activeOnly.LogParam()})");
			string xml = sapi.GetAllProjects("");
			XElement doc = XElement.Parse(xml);
			// Templates are filtered on IS_TEMPLATE "Y" first, then optionally on PR_IS_ACTIVE
			// "Y".
			var templates = doc.Elements("Project").Where(p => p.Element("IS_TEMPLATE").Value.Equals("Y"));
			if (activeOnly)
				templates = templates.Where(p => p.Element("PR_IS_ACTIVE").Value.Equals("Y"));

			var results = templates.Select(p => new DomainProject
			{
				Domain = p.Element("DOMAIN_NAME").Value,
				Project = p.Element("PROJECT_NAME").Value,
				Type = "Template"
			});

			// Groups by domain name. A domain with no matching templates has no key, so callers
			// must use ContainsKey or TryGetValue rather than the indexer.
			Dictionary<string, List<IDomainProject>> lookup = results.GroupBy(project => project.Domain).ToDictionary(dp => dp.Key, dp => dp.ToList<IDomainProject>());
			return lookup;
		}

		public void LinkProject(string templateDomain, string templateName, string projectDomain, string projectName)
		{
			const string TEMPLATE = "template";
			_logger.Trace($"LinkProject::templateDomain({templateDomain.LogParam()})  templateName({templateName.LogParam()})  projectDomain({projectDomain.LogParam()})  projectName({projectName.LogParam()})");
			// Links the project to the template with the "template" link type; the template pair
			// comes first and the target pair second.
			sapi.LinkProjects(templateDomain, templateName, projectDomain, projectName, TEMPLATE);
		}

		public void RunDeleteSql(string domainName, string projectName, string Sql)
		{
			_logger.Trace($"RunDeleteSql::domainName({domainName.LogParam()})  projectName({projectName.LogParam()})  Sql({Sql.LogParam()})");
			// The query runs through RunQuery with -1 and 0 as its last two arguments; the
			// returned string is not used.
			string uid = sapi.RunQuery(domainName, projectName, Sql, -1, 0);
		}

		public bool VerifyUserSessionConnected(string almUrl, string saUser, string saPass, string username, string domainName, string projectName, string loginSessionID, string projectSessionID)
		{
			_logger.Trace($"VerifyUserSessionConnected::almUrl({almUrl.LogParam()})  saUser({saUser.LogParam()})  saPass(***)  username({username.LogParam()})  domainName({domainName.LogParam()})  projectName({projectName.LogParam()})  loginSessionID({loginSessionID.LogParam()})  projectSessionID({projectSessionID.LogParam()})");
			// Checks the existing sapi session's connection list. A match needs all five fields to
			// agree: user, domain and project ignore case, while both session ids must match
			// exactly.
			string xml = sapi.GetConnections();
			XElement doc = XElement.Parse(xml);
			var conns = doc.Descendants("TDXItem");
			bool found = conns.Any((c) =>
								  c.Element("USERNAME").Value.ToLower().Equals(username.ToLower()) &&
								  c.Element("DOMAIN").Value.Equals(domainName, StringComparison.OrdinalIgnoreCase) &&
								  c.Element("PROJECT").Value.Equals(projectName, StringComparison.OrdinalIgnoreCase) &&
								  c.Element("LOGIN_SESSION_ID").Value.Equals(loginSessionID) &&
								  c.Element("PROJECT_SESSION_ID").Value.Equals(projectSessionID));
			return found;
		}
		#endregion


		#region Taken from CrossOver File

		/// <summary>
		/// Project type passed to CreateProjectCopy2 for every copy.
		/// </summary>
		private const string PROJ_TYPE_STANDARD				= "Standard";
		/// <summary>
		/// Link type used when CreateProjectFromTemplate links the new project to its source.
		/// </summary>
		private const string LINK_TYPE_TEMPLATE				= "template";
		/// <summary>
		/// When a caller's copyOptions string equals this value, the numeric copy option becomes
		/// 2048 instead of 1.
		/// </summary>
		private const string TASK_COPY_PROJ_OPTIONS_Everything	= "Everything";

		/// <summary>
		/// Index into an Attachment's name indexer: 0 gives the name stored in the repository, 1
		/// the attachment's original file name.
		/// </summary>
		private enum OTA_ATTACH_NAME_TYPE {
		  REPOSITORY_NAME = 0,
		  ORIGINAL_NAME = 1
		};

		public void CopyProject(
			string sourceDomain, 
			string sourceProjectName, 
			string targetDomain,
			string newProjectName, 
			bool createAsTemplate, 
			int createOptions, 
			int copyOptions, 
			AlmDBType dbType, 
			string dbServer, 
			string dbAdminUser, 
			string dbAdminPassword, 
			string oracleTableSpace, 
			string oracleTempTableSpace)
		{
			_logger.Trace($"CopyProject::sourceDomain({sourceDomain.LogParam()})  sourceProjectName({sourceProjectName.LogParam()})  targetDomain({targetDomain.LogParam()})  newProjectName({newProjectName.LogParam()})  createAsTemplate({createAsTemplate.LogParam()})  " +
						  $"createOptions({createOptions.LogParam()})  copyOptions({copyOptions.LogParam()})  dbType({dbType.LogParam()})  dbServer({dbServer.LogParam()})  dbAdminUser({dbAdminUser.LogParam()})  " +
						  $"dbAdminPassword(***)  oracleTableSpace({oracleTableSpace.LogParam()})  oracleTempTableSpace({oracleTempTableSpace.LogParam()})");
			// Create a project copy with provided parameters
			sapi.DisconnectProject(sourceDomain, sourceProjectName);
			// The source is disconnected and deactivated before CreateProjectCopy2 runs. The
			// finally block reactivates it even when the copy throws, so a failed copy does not
			// leave the source offline.
			sapi.DeactivateProject(sourceDomain, sourceProjectName);
			string ok;
			try
			{
				ok = sapi.CreateProjectCopy2(targetDomain, newProjectName, createAsTemplate, PROJ_TYPE_STANDARD,
					(int)dbType,
					sourceDomain, sourceProjectName,
					dbServer, dbAdminUser, dbAdminPassword,
					oracleTableSpace, oracleTempTableSpace,
					copyOptions,
					createOptions);
			}
			finally
			{
				sapi.ActivateProject(sourceDomain, sourceProjectName);
			}

			// A null result from CreateProjectCopy2 is turned into an ApplicationException after
			// the source has been reactivated.
			if (ok == null)
				throw new ApplicationException("Create project by copy failed.");
		}

		public void CopyProject(
			string saUser,
			string saPassword,
			string sourceDomain,
			string sourceName,
			string targetDomain,
			string targetName,
			AlmDBType dbType,
			string dbServer,
			string dbAdminUser,
			string dbAdminPassword,
			string oracleTableSpace = "",
			string oracleTempTableSpace = "")
		{
			_logger.Trace($"CopyProject::saUser({saUser.LogParam()})  saPassword(***)  sourceDomain({sourceDomain.LogParam()})  sourceName({sourceName.LogParam()})  targetDomain({targetDomain.LogParam()})  targetName({targetName.LogParam()})  dbType({dbType.LogParam()})  dbServer({dbServer.LogParam()})  dbAdminUser({dbAdminUser.LogParam()})  dbAdminPassword(***)  oracleTableSpace({oracleTableSpace.LogParam()})  oracleTempTableSpace({oracleTempTableSpace.LogParam()})");
			// Fixed options for a plain copy: createOptions 0 and copyOptions 1, with
			// createAsTemplate false.
			int createOptions	= 0;
			int copyOptions		= 1;
			string almUser		= dbAdminUser;
			string almPass		= dbAdminPassword;

			// A password starting with "TWO:" is passed through AlmDecodePassword first. If the
			// result is empty, the caller's site-admin user and password replace both DB admin
			// values; for example, an empty dbAdminPassword makes the copy use saUser and
			// saPassword.
			if (dbAdminPassword.StartsWith("TWO:"))
			{
				almPass = AlmDecodePassword(dbAdminPassword);
			}
			if (almPass.Equals(""))
			{
				almUser = saUser;
				almPass = saPassword;
			}

			CopyProject(sourceDomain, sourceName,
						targetDomain, targetName, false, createOptions, copyOptions,
						dbType, dbServer, almUser, almPass,
						oracleTableSpace, oracleTempTableSpace);
			// The new copy is activated explicitly; the inner CopyProject only reactivates the
			// source.
			sapi.ActivateProject(targetDomain, targetName);
		}

		public void CopyTemplate(
			string saUser,
			string saPassword,
			string sourceDomain,
			string sourceName,
			string targetDomain,
			string targetName,
			AlmDBType dbType,
			string dbServer,
			string dbAdminUser,
			string dbAdminPassword,
			string oracleTableSpace = "",
			string oracleTempTableSpace = "")
		{
			_logger.Trace($"CopyTemplate::saUser({saUser.LogParam()})  saPassword(***)  sourceDomain({sourceDomain.LogParam()})  sourceName({sourceName.LogParam()})  targetDomain({targetDomain.LogParam()})  targetName({targetName.LogParam()})  dbType({dbType.LogParam()})  dbServer({dbServer.LogParam()})  dbAdminUser({dbAdminUser.LogParam()})  dbAdminPassword(***)  oracleTableSpace({oracleTableSpace.LogParam()})  oracleTempTableSpace({oracleTempTableSpace.LogParam()})");
			int createOptions	= 0;
			int copyOptions		= 1;
			string almUser		= dbAdminUser;
			string almPass		= dbAdminPassword;

			// Follows the same credential fallback as CopyProject; the only differences are
			// createAsTemplate true in the call below.
			if (dbAdminPassword.StartsWith("TWO:"))
			{
				almPass = AlmDecodePassword(dbAdminPassword);
			}
			if (almPass.Equals(""))
			{
				almUser		= saUser;
				almPass		= saPassword;
			}

			CopyProject(sourceDomain, sourceName,
						targetDomain, targetName, true, createOptions, copyOptions,
						dbType, dbServer, almUser, almPass,
						oracleTableSpace, oracleTempTableSpace);
			sapi.ActivateProject(targetDomain, targetName);
		}

		public void CreateProjectFromProject(
			string templateDomain,
			string templateName,
			string targetDomain,
			string projectName,
			IAlmDBInfo almDb,
			string copyOptions,
			string oracleTableSpace = "",
			string oracleTempTableSpace = "")
		{
			_logger.Trace($"CreateProjectFromProject::templateDomain({templateDomain.LogParam()})  templateName({templateName.LogParam()})  targetDomain({targetDomain.LogParam()})  projectName({projectName.LogParam()})  almDb({almDb.LogParam()})  copyOptions({copyOptions.LogParam()})  oracleTableSpace({oracleTableSpace.LogParam()})  oracleTempTableSpace({oracleTempTableSpace.LogParam()})");
			int createOptions = 0;
			// The copy option is 1 unless copyOptions equals "Everything", which gives 2048. Any
			// other text, including differences in case, keeps 1.
			int copyOptionIndex = 1;
			if (copyOptions.Equals(TASK_COPY_PROJ_OPTIONS_Everything))
			{
				copyOptionIndex = 2048;
			}

			// Get the site credentials if the almDb Admin User/Password is not available
			string almUser = almDb.AdminUser;
			string almPass = almDb.AdminPassword;
			if (almDb.AdminPassword.StartsWith("TWO:"))
			{
				almPass = AlmDecodePassword(almDb.AdminPassword);
			}
			// When the DB admin password is empty after the optional decode, the site-admin
			// credentials from configuration are used, and GetSiteAdminCreds throws if those are
			// incomplete.
			if (almPass.Equals(""))
			{
				var creds = this.GetSiteAdminCreds();
				almUser = creds.almUser;
				almPass = creds.almPassword;
			}

			// Copies as a regular project using the DB server's Type and Name. The new project is
			// not activated here; the DoCreate flow activates it afterwards.
			CopyProject(templateDomain, templateName,
						targetDomain, projectName, false, createOptions, copyOptionIndex,
						almDb.Type, almDb.Name, almUser, almPass,
						oracleTableSpace, oracleTempTableSpace);
        }

		public void CreateProjectFromTemplate(
			string templateDomain,
			string templateName,
			string targetDomain,
			string projectName,
			IAlmDBInfo almDb,
			string oracleTableSpace = "",
			string oracleTempTableSpace = "",
			bool LinkToTemplate = true)
		{
			_logger.Trace($"CreateProjectFromTemplate::templateDomain({templateDomain.LogParam()})  templateName({templateName.LogParam()})  targetDomain({targetDomain.LogParam()})  projectName({projectName.LogParam()})  almDb({almDb.LogParam()})  oracleTableSpace({oracleTableSpace.LogParam()})  oracleTempTableSpace({oracleTempTableSpace.LogParam()})  LinkToTemplate({LinkToTemplate.LogParam()})");
			int createOptions = 0;
			// Always uses copy option 1 and createOptions 0; there is no "Everything" choice for
			// template-based creation.
			int copyOptionIndex = 1;
			string almUser = almDb.AdminUser;
			string almPass = almDb.AdminPassword;
			if (almDb.AdminPassword.StartsWith("TWO:"))
			{
				almPass = AlmDecodePassword(almDb.AdminPassword);
			}
			if (almPass.Equals(""))
			{
				var creds = this.GetSiteAdminCreds();
				almUser = creds.almUser;
				almPass = creds.almPassword;
			}

			CopyProject(templateDomain, templateName,
						targetDomain, projectName, false, createOptions, copyOptionIndex,
						almDb.Type, almDb.Name, almUser, almPass,
						oracleTableSpace, oracleTempTableSpace);

			// Linking happens only after a successful copy, because CopyProject throws on failure.
			// The link uses the template pair as the source and the new project as the target.
			if (LinkToTemplate)
			{
				sapi.LinkProjects(templateDomain, templateName, targetDomain, projectName, LINK_TYPE_TEMPLATE);
			}
		}

		public void CreateTemplateFromTemplate(
			string templateDomain,
			string templateName,
			string targetDomain,
			string projectName,
			IAlmDBInfo almDb,
			string copyOptions,
			string oracleTableSpace = "",
			string oracleTempTableSpace = "")
		{
			_logger.Trace($"CreateTemplateFromTemplate::templateDomain({templateDomain.LogParam()})  templateName({templateName.LogParam()})  targetDomain({targetDomain.LogParam()})  projectName({projectName.LogParam()})  almDb({almDb.LogParam()})  copyOptions({copyOptions.LogParam()})  oracleTableSpace({oracleTableSpace.LogParam()})  oracleTempTableSpace({oracleTempTableSpace.LogParam()})");
			int createOptions = 0;
			// Same option and credential rules as CreateProjectFromProject, except that
			// createAsTemplate is true and no link is made.
			int copyOptionIndex = 1;
			if (copyOptions.Equals(TASK_COPY_PROJ_OPTIONS_Everything))
			{
				copyOptionIndex = 2048;
			}

			// Get the site credentials if the almDb Admin User/Password is not available
			string almUser = almDb.AdminUser;
			string almPass = almDb.AdminPassword;
			if (almDb.AdminPassword.StartsWith("TWO:"))
			{
				almPass = AlmDecodePassword(almDb.AdminPassword);
			}
			if (almPass.Equals(""))
			{
				var creds = this.GetSiteAdminCreds();
				almUser = creds.almUser;
				almPass = creds.almPassword;
			}

			CopyProject(templateDomain, templateName,
						targetDomain,
						projectName, true, createOptions, copyOptionIndex,
						almDb.Type, almDb.Name, almUser, almPass,
						oracleTableSpace, oracleTempTableSpace);
		}

		public void DeleteProject(string saUser, string saPassword, string domainName, string projectName)
		{
			_logger.Trace($"DeleteProject::saUser({saUser.LogParam()})  saPassword(***)  domainName({domainName.LogParam()})  projectName({projectName.LogParam()})");
			// The site-admin user and password are passed with the call instead of relying on the
			// current session's login.
			sapi.DeleteProject(domainName, projectName, saUser, saPassword);
		}

		public void ExportQcpFile(string domainName, string projectName, string fileName)
		{
			_logger.Trace($"ExportQcpFile::domainName({domainName.LogParam()})  projectName({projectName.LogParam()})  fileName({fileName.LogParam()})");
			// The project is deactivated before the export and is left deactivated afterwards.
			sapi.DeactivateProject(domainName, projectName);
			sapi.ExportProject(domainName, projectName, fileName);
		}

		// Dispose any objects in memory
		public void Dispose()
		{
			// Logout errors are ignored and sapi is set to null, so repeated calls, including the
			// one from the finalizer, do nothing after the first.
			_logger.Trace($"Dispose::");
			if (sapi != null)
			{
				try
				{
					sapi.Logout();
				}
				catch { }
				sapi = null;
			}
		}

		~SapiHelperCOM()
		{
			// Runs Dispose when the object is collected, so a session that was never disposed is
			// still logged out.
			Dispose();
		}

		public void DoCreateNewAgiliProveProjectFromProject(
			IProjectCreationParams projectCreationParams,
			string copyOptions,
			IDbCreateAlmProjectAgiliProveDB dbHelper,
			AdminTaskUpdateDelegate updateFunction = null)
		{
			_logger.Trace($"DoCreateNewAgiliProveProjectFromProject::projectCreationParams({projectCreationParams.LogParam()})  copyOptions({copyOptions.LogParam()})  dbHelper({dbHelper.LogParam()})  updateFunction({updateFunction.LogParam()})");
			string templateDomain   = projectCreationParams.SourceDomain;
			string templateName     = projectCreationParams.SourceTemplate;
			string targetDomain     = projectCreationParams.TargetDomain;
			string projectName      = projectCreationParams.ProjectName;
			bool versionControl     = projectCreationParams.VersionControl;
			string almUser          = projectCreationParams.SiteAdminUser;
			string almPass          = projectCreationParams.SiteAdminPass;
			string almUserId        = projectCreationParams.SiteAdminUserId;
			string oraTablespace    = projectCreationParams.OraTablespace;
			string oraTempTablespace= projectCreationParams.OraTempTablespace;
			string tdAdminUsers     = projectCreationParams.TDAdminUsers;

			// Both connections are created before the try so the finally block always has objects
			// to clean up, even when the project copy fails.
			TDConnection tdConnection = new TDConnection();
			TDConnection otaTDConn = new TDConnection();
			try
			{
				if (updateFunction != null)
					updateFunction($"Creating project {projectCreationParams.TargetDomain}/{projectCreationParams.ProjectName}");
				// Oracle tablespaces are passed only for Oracle servers; other database types get
				// empty tablespace names.
				if (projectCreationParams.AlmDb.Type == AlmDBType.Oracle)
				{
					CreateProjectFromProject(templateDomain, templateName, targetDomain, projectName, projectCreationParams.AlmDb,
													copyOptions, oraTablespace, oraTempTablespace);
				}
				else
				{
					CreateProjectFromProject(templateDomain, templateName, targetDomain, projectName, projectCreationParams.AlmDb,
													copyOptions, "", "");
				}

				if (updateFunction != null)
					updateFunction($"Disabling Version Control :: {projectCreationParams.TargetDomain}/{projectCreationParams.ProjectName}");
				// Any failure to disable version control on the fresh copy is ignored so that
				// creation continues.
				try { sapi.DisableVersionControl(targetDomain, projectName); } catch {}

				if (updateFunction != null)
					updateFunction($"Activate Project :: {projectCreationParams.TargetDomain}/{projectCreationParams.ProjectName}");
				sapi.ActivateProject(targetDomain, projectName);

				bool addedToTemplateProject			= false;
				bool addedUserToTemplateAsAdmin		= false;

				// Checks whether the site-admin user id already belongs to the source project. If
				// not, it is added to the project and to TDAdmin, and both flags are set so the
				// cleanup step below removes the project membership again.
				bool currentTDAdmin					= IsUserInProject(templateDomain, templateName, almUserId);
				bool addedUserToGroup				= false;
				if (currentTDAdmin == false)
				{
					if (updateFunction != null)
						updateFunction($"Add User toProject :: {projectCreationParams.TargetDomain}/{projectCreationParams.ProjectName} - {almUser}");
					addedToTemplateProject			= true;
					addedUserToTemplateAsAdmin		= true;

					AddUsersToProject(templateDomain, templateName, almUserId);
					AddUsersToGroup(templateDomain, templateName, "TDAdmin", almUserId);
					addedUserToGroup				= true;
				}

				// Opens an OTA connection to the source project as the site admin; this connection
				// is read by the copy steps below.
				string SAApiServer			= ConfigurationManager.AppSettings["ALM.Url"];
				tdConnection				= new TDConnection();
				tdConnection.InitConnectionEx(SAApiServer);
				tdConnection.Login(almUser, almPass);
				tdConnection.Connect(templateDomain, templateName);

				// When the user was already a project member, TDAdmin membership is read through
				// Customization. A lookup that throws counts as "not a member".
				if (addedToTemplateProject == false)
				{
					addedUserToGroup = false;
					try
					{
						addedUserToGroup = tdConnection.Customization.Users[almUserId]["TDAdmin"];
					}
					catch {}
					// After adding the user to TDAdmin, the source connection is fully closed and
					// reopened, so the session in use is created after the group change.
					if (addedUserToGroup == false)
					{
						// Adds almUserId here, as the other steps do.
						AddUsersToGroup(templateDomain, templateName, "TDAdmin", almUserId);
						addedUserToTemplateAsAdmin		= true;
						tdConnection.Disconnect();
						tdConnection.Logout();
						tdConnection.ReleaseConnection();

						tdConnection					= new TDConnection();
						tdConnection.InitConnectionEx(SAApiServer);
						tdConnection.Login(almUser, almPass);
						tdConnection.Connect(templateDomain, templateName);
					}
				}

				// The site-admin user id and the configured tdAdminUsers are both added to the new
				// project and to its TDAdmin group, before the target connection is opened.
				AddUsersToProject(targetDomain, projectName, almUserId);
				AddUsersToGroup(targetDomain, projectName, "TDAdmin", almUserId);
				AddUsersToProject(targetDomain, projectName, tdAdminUsers);
				AddUsersToGroup(targetDomain, projectName, "TDAdmin", tdAdminUsers);

				// A second OTA connection, to the new project, is the write side of the ruleset,
				// parameter and engine-file copies.
				otaTDConn					= new TDConnection();
				otaTDConn.InitConnectionEx(SAApiServer);
				otaTDConn.Login(almUser, almPass);
				otaTDConn.Connect(targetDomain, projectName);

				if (updateFunction != null)
					updateFunction($"Copy Ruleset :: {projectCreationParams.TargetDomain}/{projectCreationParams.ProjectName}");
				// Order matters here: settings, then project parameters, then engine files, all
				// read from the source connection and written to the target.
				CopyRuleset(tdConnection, otaTDConn);

				if (updateFunction != null)
					updateFunction($"Copy Project Params :: {projectCreationParams.TargetDomain}/{projectCreationParams.ProjectName}");
				CopyProjectParams(tdConnection, otaTDConn);

				if (updateFunction != null)
					updateFunction($"Copy Engine Files :: {projectCreationParams.TargetDomain}/{projectCreationParams.ProjectName}");
				CopyEngineFilesToProject(tdConnection, otaTDConn);

				try
				{
					// Version control is enabled only while deactivated; failure is rethrown and
					// the project is always reactivated.
					if (versionControl)
					{
						sapi.DeactivateProject(targetDomain, projectName);
						sapi.EnableVersionControl(targetDomain, projectName);
					}
				}
				catch { throw; }
				finally
				{
					sapi.ActivateProject(targetDomain, projectName);
				}

				if (updateFunction != null)
					updateFunction($"Create AgiliProve Project :: {projectCreationParams.TargetDomain}/{projectCreationParams.ProjectName}");
				// Records the new project by the PUID read through the target connection, with
				// almUserId as the other two flows do.
				dbHelper.CreateAlmProjectAgiliProveDB(GetProjectPUID(otaTDConn), targetDomain, projectName, almUserId);

				// Undoes only what this run changed in the source: it removes the project
				// membership it added, or else removes just the TDAdmin group membership. A user
				// who was already an admin keeps every membership.
				if (addedToTemplateProject)
				{
					RemoveUsersFromProject(templateDomain, templateName, almUserId);
				}
				else if (addedUserToTemplateAsAdmin)
				{
					var customization = tdConnection.Customization;
					var customUser = customization.Users[almUserId];
					customization.Load();
					customUser.RemoveFromGroup("TDAdmin");
					customization.Commit();
				}

				// UpdateHistoryFlags casts the helper back to AlmHelperCOM to reach its OTA
				// connection, so the factory must return that type for this connection.
				IAlmHelper targetHelper = AlmHelperFactory.Get(otaTDConn);
				UpdateHistoryFlags(targetHelper);
				targetHelper = null;
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				// Both connections are cleaned up whether or not creation succeeded;
				// CleanupTDConnection ignores its own errors.
				CleanupTDConnection(tdConnection);
				CleanupTDConnection(otaTDConn);
			}
		}

		public void DoCreateNewAgiliProveProjectFromTemplate(
			IProjectCreationParams projectCreationParams,
			IDbCreateAlmProjectAgiliProveDB dbHelper,
			AdminTaskUpdateDelegate updateFunction = null)
		{
			_logger.Trace($"DoCreateNewAgiliProveProjectFromTemplate::projectCreationParams({projectCreationParams.LogParam()})  dbHelper({dbHelper.LogParam()})  updateFunction({updateFunction.LogParam()})");
			string templateDomain		= projectCreationParams.SourceDomain;
			string templateName			= projectCreationParams.SourceTemplate;
			string targetDomain			= projectCreationParams.TargetDomain;
			string projectName			= projectCreationParams.ProjectName;
			bool versionControl			= projectCreationParams.VersionControl;
			string almUser				= projectCreationParams.SiteAdminUser;
			string almPass				= projectCreationParams.SiteAdminPass;
			string almUserId			= projectCreationParams.SiteAdminUserId;
			string oraTablespace		= projectCreationParams.OraTablespace;
			string oraTempTablespace	= projectCreationParams.OraTempTablespace;
			string tdAdminUsers			= projectCreationParams.TDAdminUsers;

			TDConnection tdConnection	= new TDConnection();
			TDConnection otaTDConn		= new TDConnection();
			try
			{
				if (updateFunction != null)
					updateFunction($"Creating project {projectCreationParams.TargetDomain}/{projectCreationParams.ProjectName}");
				
				// Non-Oracle servers use the default empty tablespaces. CreateProjectFromTemplate
				// links the new project to its template because LinkToTemplate defaults to true.
				if (projectCreationParams.AlmDb.Type == AlmDBType.Oracle)
				{
					CreateProjectFromTemplate(templateDomain, templateName, targetDomain, projectName, projectCreationParams.AlmDb,
						oraTablespace, oraTempTablespace);
				}
				else
				{
					CreateProjectFromTemplate(templateDomain, templateName, targetDomain, projectName, projectCreationParams.AlmDb);
				}

				if (updateFunction != null)
					updateFunction($"Disabling Version Control :: {projectCreationParams.TargetDomain}/{projectCreationParams.ProjectName}");
				try { sapi.DisableVersionControl(targetDomain, projectName); } catch {}

				if (updateFunction != null)
					updateFunction($"Activate Project :: {projectCreationParams.TargetDomain}/{projectCreationParams.ProjectName}");
				sapi.ActivateProject(targetDomain, projectName);

				bool addedToTemplateProject			= false;
				bool addedUserToTemplateAsAdmin		= false;

				// The membership handling below matches the from-project flow: temporary access to
				// the source is added when missing and removed after the copy steps.
				bool currentTDAdmin					= IsUserInProject(templateDomain, templateName, almUserId);
				bool addedUserToGroup				= false;
				if (currentTDAdmin == false)
				{
					if (updateFunction != null)
						updateFunction($"Add User toProject :: {projectCreationParams.TargetDomain}/{projectCreationParams.ProjectName} - {almUser}");
					addedToTemplateProject			= true;
					addedUserToTemplateAsAdmin		= true;

					AddUsersToProject(templateDomain, templateName, almUserId);
					AddUsersToGroup(templateDomain, templateName, "TDAdmin", almUserId);
					addedUserToGroup				= true;
				}

				string SAApiServer			= ConfigurationManager.AppSettings["ALM.Url"];
				tdConnection				= new TDConnection();
				tdConnection.InitConnectionEx(SAApiServer);
				tdConnection.Login(almUser, almPass);
				tdConnection.Connect(templateDomain, templateName);

				if (addedToTemplateProject == false)
				{
					addedUserToGroup = false;
					try
					{
						addedUserToGroup = tdConnection.Customization.Users[almUserId]["TDAdmin"];
					}
					catch {}
					if (addedUserToGroup == false)
					{
						AddUsersToGroup(templateDomain, templateName, "TDAdmin", almUserId);
						addedUserToTemplateAsAdmin		= true;
						tdConnection.Disconnect();
						tdConnection.Logout();
						tdConnection.ReleaseConnection();

						tdConnection					= new TDConnection();
						tdConnection.InitConnectionEx(SAApiServer);
						tdConnection.Login(almUser, almPass);
						tdConnection.Connect(templateDomain, templateName);
					}
				}

				if (updateFunction != null)
					updateFunction($"Cross Project Customization :: {projectCreationParams.TargetDomain}/{projectCreationParams.ProjectName}");
				// Reads the template manager's policy for the new project through the source
				// connection before users are added to the target.
				int enforcePolicy			= PerformCrossProjectCustomization(tdConnection, targetDomain, projectName);
				AddUsersToProject(targetDomain, projectName, almUserId);
				AddUsersToGroup(targetDomain, projectName, "TDAdmin", almUserId);
				AddUsersToProject(targetDomain, projectName, tdAdminUsers);
				AddUsersToGroup(targetDomain, projectName, "TDAdmin", tdAdminUsers);

				otaTDConn					= new TDConnection();
				otaTDConn.InitConnectionEx(SAApiServer);
				otaTDConn.Login(almUser, almPass);
				otaTDConn.Connect(targetDomain, projectName);

				if (updateFunction != null)
					updateFunction($"Copy Ruleset :: {projectCreationParams.TargetDomain}/{projectCreationParams.ProjectName}");
				CopyRuleset(tdConnection, otaTDConn);

				if (updateFunction != null)
					updateFunction($"Copy Project Params :: {projectCreationParams.TargetDomain}/{projectCreationParams.ProjectName}");
				CopyProjectParams(tdConnection, otaTDConn);

				if (updateFunction != null)
					updateFunction($"Copy Engine Files :: {projectCreationParams.TargetDomain}/{projectCreationParams.ProjectName}");
				CopyEngineFilesToProject(tdConnection, otaTDConn);

				try
				{
					if (versionControl)
					{
						sapi.DeactivateProject(targetDomain, projectName);
						sapi.EnableVersionControl(targetDomain, projectName);
					}
				}
				catch { throw; }
				finally
				{
					sapi.ActivateProject(targetDomain, projectName);
				}

				if (updateFunction != null)
					updateFunction($"Create AgiliProve Project :: {projectCreationParams.TargetDomain}/{projectCreationParams.ProjectName}");
				// The PUID comes from the target OTA connection's visible project list;
				// GetProjectPUID throws when it cannot be found, so the database record is not
				// written without one.
				dbHelper.CreateAlmProjectAgiliProveDB(GetProjectPUID(otaTDConn), targetDomain, projectName, almUserId);

				if (addedToTemplateProject)
				{
					RemoveUsersFromProject(templateDomain, templateName, almUserId);
				}
				else if (addedUserToTemplateAsAdmin)
				{
					var customization = tdConnection.Customization;
					var customUser = customization.Users[almUserId];
					customization.Load();
					customUser.RemoveFromGroup("TDAdmin");
					customization.Commit();
				}

				IAlmHelper targetHelper = AlmHelperFactory.Get(otaTDConn);
				UpdateHistoryFlags(targetHelper);
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				CleanupTDConnection(tdConnection);
				CleanupTDConnection(otaTDConn);
			}
		}

		public void DoCreateNewAgiliProveTemplateFromTemplate(
			IProjectCreationParams projectCreationParams,
			string copyOptions,
			IDbCreateAlmProjectAgiliProveDB dbHelper,
			AdminTaskUpdateDelegate updateFunction = null)
		{
			_logger.Trace($"DoCreateNewAgiliProveTemplateFromTemplate::projectCreationParams({projectCreationParams.LogParam()})  copyOptions({copyOptions.LogParam()})  dbHelper({dbHelper.LogParam()})  updateFunction({updateFunction.LogParam()})");
			string templateDomain		= projectCreationParams.SourceDomain;
			string templateName			= projectCreationParams.SourceTemplate;
			string targetDomain			= projectCreationParams.TargetDomain;
			string projectName			= projectCreationParams.ProjectName;
			bool versionControl			= projectCreationParams.VersionControl;
			string almUser				= projectCreationParams.SiteAdminUser;
			string almPass				= projectCreationParams.SiteAdminPass;
			string almUserId			= projectCreationParams.SiteAdminUserId;
			string oraTablespace		= projectCreationParams.OraTablespace;
			string oraTempTablespace	= projectCreationParams.OraTempTablespace;
			string tdAdminUsers			= projectCreationParams.TDAdminUsers;

			TDConnection tdConnection	= new TDConnection();
			TDConnection otaTDConn		= new TDConnection();
			try
			{
				if (updateFunction != null)
					updateFunction($"Creating project {projectCreationParams.TargetDomain}/{projectCreationParams.ProjectName}");
				// Same sequence as DoCreateNewAgiliProveProjectFromProject, but the copy is
				// created as a template through CreateTemplateFromTemplate.
				if (projectCreationParams.AlmDb.Type == AlmDBType.Oracle)
				{
					CreateTemplateFromTemplate(templateDomain, templateName, targetDomain, projectName, projectCreationParams.AlmDb,
													copyOptions, oraTablespace, oraTempTablespace);
				}
				else
				{
					CreateTemplateFromTemplate(templateDomain, templateName, targetDomain, projectName, projectCreationParams.AlmDb,
													copyOptions, "", "");
				}

				if (updateFunction != null)
					updateFunction($"Disabling Version Control :: {projectCreationParams.TargetDomain}/{projectCreationParams.ProjectName}");
				try { sapi.DisableVersionControl(targetDomain, projectName); } catch {}

				if (updateFunction != null)
					updateFunction($"Activate Project :: {projectCreationParams.TargetDomain}/{projectCreationParams.ProjectName}");
				sapi.ActivateProject(targetDomain, projectName);

				bool addedToTemplateProject			= false;
				bool addedUserToTemplateAsAdmin		= false;

				bool currentTDAdmin					= IsUserInProject(templateDomain, templateName, almUserId);
				bool addedUserToGroup				= false;
				if (currentTDAdmin == false)
				{
					if (updateFunction != null)
						updateFunction($"Add User toProject :: {projectCreationParams.TargetDomain}/{projectCreationParams.ProjectName} - {almUser}");
					addedToTemplateProject			= true;
					addedUserToTemplateAsAdmin		= true;

					AddUsersToProject(templateDomain, templateName, almUserId);
					AddUsersToGroup(templateDomain, templateName, "TDAdmin", almUserId);
					addedUserToGroup				= true;
				}

				string SAApiServer					= ConfigurationManager.AppSettings["ALM.Url"];
				tdConnection						= new TDConnection();
				tdConnection.InitConnectionEx(SAApiServer);
				tdConnection.Login(almUser, almPass);
				tdConnection.Connect(templateDomain, templateName);

				// Checks the existing user's TDAdmin membership and, if it is missing, adds it and
				// reconnects, exactly as in the other two flows.
				if (addedToTemplateProject == false)
				{
					addedUserToGroup = false;
					try
					{
						addedUserToGroup = tdConnection.Customization.Users[almUserId]["TDAdmin"];
					}
					catch {}
					if (addedUserToGroup == false)
					{
		                AddUsersToGroup(templateDomain, templateName, "TDAdmin", almUserId);
						addedUserToTemplateAsAdmin		= true;
						tdConnection.Disconnect();
						tdConnection.Logout();
						tdConnection.ReleaseConnection();

						tdConnection					= new TDConnection();
						tdConnection.InitConnectionEx(SAApiServer);
						tdConnection.Login(almUser, almPass);
						tdConnection.Connect(templateDomain, templateName);
					}
				}

				AddUsersToProject(targetDomain, projectName, almUserId);
				AddUsersToGroup(targetDomain, projectName, "TDAdmin", almUserId);
				AddUsersToProject(targetDomain, projectName, tdAdminUsers);
				AddUsersToGroup(targetDomain, projectName, "TDAdmin", tdAdminUsers);

				otaTDConn					= new TDConnection();
				otaTDConn.InitConnectionEx(SAApiServer);
				otaTDConn.Login(almUser, almPass);
				otaTDConn.Connect(targetDomain, projectName);

				if (updateFunction != null)
					updateFunction($"Copy Ruleset :: {projectCreationParams.TargetDomain}/{projectCreationParams.ProjectName}");
				CopyRuleset(tdConnection, otaTDConn);

				if (updateFunction != null)
					updateFunction($"Copy Project Params :: {projectCreationParams.TargetDomain}/{projectCreationParams.ProjectName}");
				CopyProjectParams(tdConnection, otaTDConn);

				if (updateFunction != null)
					updateFunction($"Copy Engine Files :: {projectCreationParams.TargetDomain}/{projectCreationParams.ProjectName}");
				CopyEngineFilesToProject(tdConnection, otaTDConn);

				try
				{
					// Version control is enabled only while the project is deactivated. The
					// finally block reactivates the project whether or not enabling succeeds.
					if (versionControl)
					{
						sapi.DeactivateProject(targetDomain, projectName);
						sapi.EnableVersionControl(targetDomain, projectName);
					}
				}
				catch { throw; }
				finally
				{
					sapi.ActivateProject(targetDomain, projectName);
				}

				if (updateFunction != null)
					updateFunction($"Create AgiliProve Project :: {projectCreationParams.TargetDomain}/{projectCreationParams.ProjectName}");
				// Records the new template the same way as a project: by PUID, domain, name and
				// site-admin user id.
				dbHelper.CreateAlmProjectAgiliProveDB(GetProjectPUID(otaTDConn), targetDomain, projectName, almUserId);

				if (addedToTemplateProject)
				{
					RemoveUsersFromProject(templateDomain, templateName, almUserId);
				}
				else if (addedUserToTemplateAsAdmin)
				{
					var customization = tdConnection.Customization;
					var customUser = customization.Users[almUserId];
					customization.Load();
					customUser.RemoveFromGroup("TDAdmin");
					customization.Commit();
				}

				IAlmHelper targetHelper = AlmHelperFactory.Get(otaTDConn);
				UpdateHistoryFlags(targetHelper);
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				CleanupTDConnection(tdConnection);
				CleanupTDConnection(otaTDConn);
			}
		}

		public void DoCreateTemplateFromQCP(
                                    IDbCreateAlmProjectAgiliProveDB dbHelper,
                                    string domainName,
                                    string projectName,
                                    AlmDBType dbType,
                                    string dbServerName,
                                    bool versionControl,
                                    string QCPFile,
                                    string tableSpace = "",
                                    string tempTableSpace = "")
		{
			_logger.Trace($"DoCreateTemplateFromQCP::dbHelper({dbHelper.LogParam()})  domainName({domainName.LogParam()})  projectName({projectName.LogParam()})  dbType({dbType.LogParam()})  dbServerName({dbServerName.LogParam()})  versionControl({versionControl.LogParam()})  QCPFile({QCPFile.LogParam()})  tableSpace({tableSpace.LogParam()})  tempTableSpace({tempTableSpace.LogParam()})");
			// Imports the QCP file first, then looks up the PUID through the sapi session and
			// records it with the site-admin user id from configuration.
			DoCreateTemplateFromQCP(domainName, projectName, dbType, dbServerName, versionControl, QCPFile, tableSpace, tempTableSpace);

			var creds			= this.GetSiteAdminCreds();
			string almUser      = creds.almUser;
			string almPass      = creds.almPassword;
			string almUserId    = creds.almUserId;

			// GetProjectPUID returns "" when the project XML is empty, so the record would then be
			// written with an empty PUID.
			string puid = this.GetProjectPUID(domainName, projectName);
			dbHelper.CreateAlmProjectAgiliProveDB(puid, domainName, projectName, almUserId);
		}

		private void DoCreateTemplateFromQCP(
			string domainName,
			string projectName,
			AlmDBType dbType,
			string dbServerName,
			bool versionControl,
			string QCPFile,
			string tableSpace = "",
			string tempTableSpace = "")
		{
			_logger.Trace($"DoCreateTemplateFromQCP::domainName({domainName.LogParam()})  projectName({projectName.LogParam()})  dbType({dbType.LogParam()})  dbServerName({dbServerName.LogParam()})  versionControl({versionControl.LogParam()})  QCPFile({QCPFile.LogParam()})  tableSpace({tableSpace.LogParam()})  tempTableSpace({tempTableSpace.LogParam()})");
			// GetDBServer throws when no server has exactly this name, before anything is
			// imported.
			var dbServer				= GetDBServer(dbServerName);
			int reserved				= 0;
			int flags					= 1;
			// flags is 1 without version control and 3 with it; reserved (0) fills two argument
			// positions of ImportProjectEx.
			if (versionControl) flags	+= 2;

			var creds					= this.GetSiteAdminCreds();
			string almUser				= creds.almUser;
			string almPass				= creds.almPassword;
			string almUserId			= creds.almUserId;

			string dbAdminUser			= dbServer.AdminUser;
			string dbAdminPassword		= dbServer.AdminPassword;

			// DB admin credentials follow the same rule as the copy methods: decode a "TWO:"
			// password, and fall back to the site-admin credentials when it is empty.
			if (dbAdminPassword.StartsWith("TWO:"))
			{
				dbAdminPassword			= AlmDecodePassword(dbAdminPassword);
			}
			if (dbAdminPassword.Equals(""))
			{
				dbAdminUser				= almUser;
				dbAdminPassword			= almPass;
			}

			sapi.ImportProjectEx(domainName, projectName, (int)dbType, dbServerName, dbAdminUser, dbAdminPassword,
								tableSpace, tempTableSpace, reserved, reserved, flags, false, QCPFile);
			string puid = this.GetProjectPUID(domainName, projectName);
		}

		public void VerifyCreds(string almUrl, string uid, string pwd)
		{
			_logger.Trace($"VerifyCreds::almUrl({almUrl.LogParam()})  uid({uid.LogParam()})  pwd(***)");
			// Uses a local session that shadows the sapi field, so checking credentials does not
			// disturb the instance's current login.
			SAapi sapi = new SAapiClass();
			sapi.Login(almUrl, uid, pwd);
			sapi.Logout();
		}

		#region CrossProjectCustomization Helpers
		public int PerformCrossProjectCustomization(TDConnection templateConnection, string targetDomain, string targetProject)
		{
			_logger.Trace($"PerformCrossProjectCustomization::templateConnection({templateConnection.LogParam()})  targetDomain({targetDomain.LogParam()})  targetProject({targetProject.LogParam()})");
			dynamic templateMgr = templateConnection.TemplateManager;

			// The template manager is accessed through dynamic, so the indexer and EnforcePolicy
			// are resolved at run time against the COM object.
			int checkIsTemplateResult = templateMgr[targetDomain, targetProject];
			// Defaults to 2. EnforcePolicy is read only when the indexer returns 0 or 1; for
			// example, a result of 3 returns 2 unchanged.
			int enforcePolicy = 2;
			if (checkIsTemplateResult == 0 || checkIsTemplateResult == 1)
			{
				enforcePolicy = templateMgr.EnforcePolicy[targetDomain, targetProject];
			}

			return enforcePolicy;
		}

		public void UpdateHistoryFlags(IAlmHelper targetHelper)
		{
			_logger.Trace($"UpdateHistoryFlags::targetHelper({targetHelper.LogParam()})");
			// Reaches the OTA connection held by the COM helper; any other IAlmHelper
			// implementation throws InvalidCastException here.
			TDConnection tdConnection = ((AlmHelperCOM)targetHelper).otaTDConn;

			dynamic cmd = tdConnection.Command;
			StringBuilder sbUpdate = new StringBuilder();
			// Sets SF_IS_HISTORY to 'Y' for active, non-virtual system fields, limited by the IN
			// list that follows to the STEP, DESSTEPS and COMPONENT_STEP tables.
			sbUpdate.Append("Update SYSTEM_FIELD SET SF_IS_HISTORY = 'Y' WHERE SF_IS_ACTIVE = 'Y' AND SF_IS_VIRTUAL = 'N'");
			if ("STEP,DESSTEPS,COMPONENT_STEP" != "*")
			{
				string Del = "";
				sbUpdate.Append("AND SF_TABLE_NAME IN (");
				// Builds the quoted list from the comma-separated table names, with the separator
				// written before every name except the first: 'STEP','DESSTEPS','COMPONENT_STEP'.
				var TableList = "STEP,DESSTEPS,COMPONENT_STEP".Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
				foreach (string tb in TableList)
				{
					sbUpdate.Append($"{Del}'{tb}'");
					Del = ",";
				}
				sbUpdate.Append(")");
			}
			cmd.CommandText = sbUpdate.ToString();
			cmd.Execute();

			dynamic customization = tdConnection.Customization;
			customization.Load();
			dynamic fields = customization.Fields;
			dynamic tsTypeField = fields["TEST", "TS_TYPE"];
			// Toggles TEST.TS_TYPE's history flag, commits, reloads, restores the original value
			// and commits again. For example, true becomes false for one commit and then true
			// again, so the field ends where it started after two commits.
			bool orgHistoryFlag = tsTypeField.IsHistory;
			if (orgHistoryFlag)
				tsTypeField.IsHistory = false;
			else
				tsTypeField.IsHistory = true;
			customization.Commit();
			customization.Load();
			tsTypeField.IsHistory = orgHistoryFlag;
			customization.Commit();
			customization.Load();
		}

		private static void CleanupTDConnection(TDConnection tdc)
		{
			_logger.Trace($"CleanupTDConnection::tdc({tdc.LogParam()})");
			try
			{
				// Disconnect and Logout run only while logged in, and ReleaseConnection only while
				// connected. Any COM error is swallowed so the cleanup can run in finally blocks.
				if (tdc.LoggedIn)
				{
					tdc.Disconnect();
					tdc.Logout();
				}
				if (tdc.Connected)
				{
					tdc.ReleaseConnection();
				}
			}
			catch
			{
				// ignore
			}
		}
		#endregion
		#endregion
		#region SiteAdmin Credential Methods
		public bool UseApiKey()
		{
			_logger.Trace($"UseApiKey::");
			// True only when ALM.UseApiKey is "Y" in either case; a missing or empty setting gives
			// false.
			string uka = ConfigurationManager.AppSettings.Get("ALM.UseApiKey");
			if (String.IsNullOrEmpty(uka))
				return false;
			return uka.ToUpper().Equals("Y");
		}

		public (string almUser, string almPassword, string almUserId) GetSiteAdminCreds()
		{
			_logger.Trace($"GetSiteAdminCreds::");
			string almUser			= string.Empty;
			string almPassword      = string.Empty;
			string almUserId        = string.Empty;

			string svcAdmin			= string.Empty;
			// The API-key mode selects which setting holds the "user<sep>secret" string:
			// ALM.ServiceAdminAPIKey or ALM.ServiceAdminAccount.
			bool apiKey				= UseApiKey();
			if (apiKey)
			{
				svcAdmin = ConfigurationManager.AppSettings.Get("ALM.ServiceAdminAPIKey");
			}
			else
			{
				svcAdmin = ConfigurationManager.AppSettings.Get("ALM.ServiceAdminAccount");
			}

			if (svcAdmin != null && svcAdmin.Length > 0)
			{
				// The first ':' or '@' decides the format. A separator at index 0, or none at all,
				// leaves the user and password empty, which leads to the exception below. For
				// example, "svc:xyz" finds ':' at index 3, so the ':' branch runs.
				int found = svcAdmin.IndexOfAny(":@".ToCharArray());
				if (found > 0)
				{
					char sep = svcAdmin[found];
					switch (sep)
					{
						case '@':
							almUser = svcAdmin.GetTextBefore("@");
							almPassword = svcAdmin.GetTextAfter("@");
							break;
						case ':':
							almUser = svcAdmin.GetTextBefore(":");
							almPassword = svcAdmin.GetTextAfter(":");
							// Only the ':' form stores the password encoded; SimpleDecode is keyed
							// with the user name just parsed.
							almPassword = almPassword.SimpleDecode(almUser);
							break;
					}
				}
			}

			if (apiKey)
			{
				// In API-key mode the user id comes from its own setting; otherwise it is the
				// parsed user name.
				almUserId = ConfigurationManager.AppSettings.Get("ALM.ServiceAdminApiKeyUser");
			}
			else
			{
				almUserId = almUser;
			}

			// All three values must be non-empty, so callers never receive partial credentials.
			if (string.IsNullOrEmpty(almUser) || string.IsNullOrEmpty(almPassword) || string.IsNullOrEmpty(almUserId))
				throw new Exception("Invalid Creds for AgiliProve Site Admin Account");

			return (almUser, almPassword, almUserId);
		}

		private static string AlmDecodePassword(string encodedPassword)
		{
			_logger.Trace($"AlmDecodePassword::encodedPassword(***)");
			// Passes the stored value, "TWO:" prefix included, straight to
			// AlmEncodeDecode.decodePwd.
			AlmEncodeDecode decoder = new AlmEncodeDecode();
			var result = decoder.decodePwd(encodedPassword);
			return result;
		}
		#endregion
		#region File Methods (taken from TDConnModel)
		private void CopyRuleset(TDConnection sourceConnection, TDConnection targetConnection)
		{
			_logger.Trace($"CopyRuleset::sourceConnection({sourceConnection.LogParam()})  targetConnection({targetConnection.LogParam()})");
			// Copies the named settings category from source to target, always overwriting values
			// that differ.
			CopyCommonSettingsCategory(sourceConnection, targetConnection, "BravoTia_AgiliProve_ALM_Config", true);
		}

		private void CopyCommonSettingsCategory(TDConnection sourceConnection, TDConnection targetConnection, string categoryName, bool force = true)
		{
			_logger.Trace($"CopyCommonSettingsCategory::sourceConnection({sourceConnection.LogParam()})  targetConnection({targetConnection.LogParam()})  categoryName({categoryName.LogParam()})  force({force.LogParam()})");
			try
			{
				var settingsSource				= sourceConnection.CommonSettings;
				var settingsTarget				= targetConnection.CommonSettings;
				settingsSource.Open(categoryName);
				settingsTarget.Open(categoryName);
				// Walks the source category's keys; null values count as "". A key is written and
				// posted only when its value differs and force is true, so force false writes
				// nothing. Keys that exist only in the target are kept.
				foreach (string key in settingsSource.EnumItems)
				{
					string sourceValue = settingsSource[key] ?? "";
					string targetValue = settingsTarget[key] ?? "";
					if (!targetValue.Equals(sourceValue) & force)
					{
						settingsTarget[key] = sourceValue;
						settingsTarget.Post();
					}
				}
				settingsSource.Close();
				settingsTarget.Close();
			}
			catch (Exception)
			{
				throw;
			}
		}

		private void CopyProjectParams(TDConnection sourceConnection, TDConnection targetConnection, bool forceProjectParams = true)
		{
			_logger.Trace($"CopyProjectParams::sourceConnection({sourceConnection.LogParam()})  targetConnection({targetConnection.LogParam()})  forceProjectParams({forceProjectParams.LogParam()})");
			try
			{
				var settingsSource									= sourceConnection.CommonSettings;
				var settingsTarget									= targetConnection.CommonSettings;
				// GetAllSettings leaves each category open, so the three reads run one after
				// another on their own settings objects before any write.
				Dictionary<string, string> sourceProjectParams		= GetAllSettings(settingsSource, "ProjectParams");
				Dictionary<string, string> targetProjectParams		= GetAllSettings(settingsTarget, "ProjectParams");
				Dictionary<string, string> targetTemplateParams		= GetAllSettings(settingsTarget, "TemplateParams");
				var projectParams									= new Dictionary<string, string>();
				// With the default forceProjectParams true, every source ProjectParams value is
				// copied to the target.
				if (forceProjectParams)
				{
					foreach (KeyValuePair<string, string> pair in sourceProjectParams)
					{
						projectParams.Add(pair.Key, pair.Value);
					}
				}
				else
				{
					foreach (KeyValuePair<string, string> pair in sourceProjectParams)
					{
						// Without force, a key is copied only when the target's ProjectParams
						// value equals its TemplateParams value, with missing keys read as "". For
						// example, with project "x" and template "x" the key is overwritten; with
						// project "y" and template "x" the target keeps "y".
						string targetProjectValue	= targetProjectParams.ContainsKey(pair.Key)		? targetProjectParams[pair.Key]		: "";
						string targetTempValue		= targetTemplateParams.ContainsKey(pair.Key)	? targetTemplateParams[pair.Key]	: "";
						if (targetProjectValue.Equals(targetTempValue))
						{
							projectParams.Add(pair.Key, pair.Value);
						}
					}
				}

				// TemplateParams on the target is deleted and rebuilt from the source's
				// ProjectParams, so it mirrors the source exactly.
				settingsTarget.DeleteCategory("TemplateParams");
				settingsTarget.Post();
				settingsTarget.Open("TemplateParams");
				foreach (KeyValuePair<string, string> pair in sourceProjectParams)
				{
					settingsTarget[pair.Key] = pair.Value;
				}
				settingsTarget.Post();
				settingsTarget.Close();
				// ProjectParams is not deleted; selected keys are overwritten and keys that exist
				// only in the target are kept.
				settingsTarget.Open("ProjectParams");
				foreach (KeyValuePair<string, string> pair in projectParams)
				{
					settingsTarget[pair.Key] = pair.Value;
				}
				settingsTarget.Post();
				settingsSource.Close();
				settingsTarget.Close();
			}
			catch (Exception)
			{
				throw;
			}
		}

		private Dictionary<string, string> GetAllSettings(Settings settings, string categoryName)
		{
			_logger.Trace($"GetAllSettings::settings({settings.LogParam()})  categoryName({categoryName.LogParam()})");
			var result = new Dictionary<string, string>();
			// Opens the category and leaves it open; the caller is responsible for Close. Null
			// values are stored as "". A repeated key would make Dictionary.Add throw.
			settings.Open(categoryName);
			foreach (string key in settings.EnumItems)
			{
				string value = settings[key] ?? "";
				result.Add(key, value);
			}
			return result;
		}

		private void CopyEngineFilesToProject(TDConnection sourceConn, TDConnection targetConn)
		{
			_logger.Trace($"CopyEngineFilesToProject::sourceConn({sourceConn.LogParam()})  targetConn({targetConn.LogParam()})");
			// The source root requirement's attachments define which plugin files are copied. When
			// it has none, the method returns before the target's attachments are touched.
			var rootReq = GetRootRequirementReference(sourceConn);
			var attachments = GetRequirementAttachments(rootReq);
			if (attachments.Count <= 0)
				return;
			List<string> validEnginePluginFileNames = new List<string>();
			foreach (Attachment att in attachments)
			{
				// Collects each attachment's original file name; uploads use these names because
				// DownloadFile renames each downloaded file to it.
				string repositoryName = att[(int)OTA_ATTACH_NAME_TYPE.ORIGINAL_NAME];
				validEnginePluginFileNames.Add(repositoryName);
			}

			string localPath = GetExtendedLocalPath();
			// Every source attachment is downloaded into the temp folder before the target is
			// cleared, so a download failure leaves the target's existing files in place.
			DownloadFilesFromRequirementsRootFolder(sourceConn, localPath);

			// Remove all engine plugins from target (Rule plugin host folder)
			ClearRootRequirementAttachments(targetConn);

			// Upload each engine plugin dll to Root Requirement folder
			foreach (string pluginFileName in validEnginePluginFileNames)
			{
				// localPath ends with a backslash, so the file name is appended directly to form
				// the full path.
				UploadFileToRootRequirement(targetConn, $"{localPath}{pluginFileName}");
			}
		}

		private Req GetRootRequirementReference(TDConnection tdConn)
		{
			_logger.Trace($"GetRootRequirementReference::tdConn({tdConn.LogParam()})");
			ReqFactory tdOtaRequirementFactory = tdConn.ReqFactory;
			// Reads requirement 0 through the factory indexer; every attachment operation in this
			// class goes through that requirement.
			Req tdOtaRequirement = tdOtaRequirementFactory[0];
			return tdOtaRequirement;
		}

		private void ClearRootRequirementAttachments(TDConnection tdConn)
		{
			_logger.Trace($"ClearRootRequirementAttachments::tdConn({tdConn.LogParam()})");
			var otaReq = GetRootRequirementReference(tdConn);
			var otaAttFactory = otaReq.Attachments;
			// The list is taken before any removal, and each listed attachment is then removed
			// through the factory.
			var attachments = GetRequirementAttachments(otaReq);
			// Now delete all the attachments
			foreach (Attachment toDelete in attachments)
			{
				otaAttFactory.RemoveItem(toDelete);
			}
		}

		private List GetRequirementAttachments(Req otaReq)
		{
			_logger.Trace($"GetRequirementAttachments::otaReq({otaReq.LogParam()})");
			var attachments = otaReq.Attachments;
			// Returns the list that the attachment factory's NewList produces.
			var list = attachments.NewList("");
			return list;
		}

		private void UploadFileToRootRequirement(TDConnection tdConn, string fileName)
		{
			_logger.Trace($"UploadFileToRootRequirement::tdConn({tdConn.LogParam()})  fileName({fileName.LogParam()})");
			Req otaReq = GetRootRequirementReference(tdConn);
			var attachments = otaReq.Attachments;
			// Adds a new attachment, points it at the local file, marks it as a file attachment
			// and posts it, which uploads the file.
			Attachment attachment = attachments.AddItem(DBNull.Value);
			attachment.FileName = fileName;
			attachment.Type = (int)tagTDAPI_ATTACH_TYPE.TDATT_FILE;
			attachment.Post();
		}

		private string GetExtendedLocalPath()
		{
			_logger.Trace($"GetExtendedLocalPath::");
			// Builds <temp>\TD_AgiliProve\UploadPluginTmp\ and creates it when missing; a creation
			// failure is wrapped with the path in the message. The trailing backslash lets callers
			// append file names.
			string localPath = Path.GetTempPath() + "TD_AgiliProve\\";

			localPath += "UploadPluginTmp\\";
			if (!Directory.Exists(localPath))
			{
				try
				{
					Directory.CreateDirectory(localPath);
				}
				catch (Exception ex)
				{
					throw new Exception("GetExtendedLocalPath unable to create directory:\n" + localPath, ex);
				}
			}

			return localPath;
		}

		private int DownloadFilesFromRequirementsRootFolder(TDConnection tdConn, string filePath)
		{
			_logger.Trace($"DownloadFilesFromRequirementsRootFolder::tdConn({tdConn.LogParam()})  filePath({filePath.LogParam()})");
			var otaReq = GetRootRequirementReference(tdConn);
			var attachments = GetRequirementAttachments(otaReq);
			foreach (Attachment otaAtt in attachments)
			{
				string repoOrigName = otaAtt[(int)OTA_ATTACH_NAME_TYPE.ORIGINAL_NAME];
				string pluginFileSpec = $"{filePath}{repoOrigName}";
				// Deletes any local file with the original name first, because DownloadFile
				// renames the downloaded file to that name and File.Move throws when the
				// destination exists.
				DeleteLocalFileIfExists(pluginFileSpec);
				DownloadFile(otaAtt, filePath);
			}
			// Always returns 0; download failures surface as exceptions from DownloadFile.
			return 0;
		}

		private void DeleteLocalFileIfExists(string pluginFileSpec)
		{
			_logger.Trace($"DeleteLocalFileIfExists::pluginFileSpec({pluginFileSpec.LogParam()})");
			if (!File.Exists(pluginFileSpec))
				return;

			try
			{
				File.Delete(pluginFileSpec);
			}
			catch
			{
				// Delete errors such as a locked file are rethrown, which stops the engine-file
				// copy.
				throw;
			}
		}


		private void DownloadFile(Attachment otaAttachment, string filePath)
		{
			_logger.Trace($"DownloadFile::otaAttachment({otaAttachment.LogParam()})  filePath({filePath.LogParam()})");
			ExtendedStorage otaStorage = otaAttachment.AttachmentStorage;
			// Downloads into filePath under the repository name; on success the file is renamed to
			// the original name.
			otaStorage.ClientPath = filePath;
			List tempPath = null;
			string repositoryName = otaAttachment[(int)OTA_ATTACH_NAME_TYPE.REPOSITORY_NAME];
			bool bFileError = false;
			string filenameDownloaded = otaStorage.LoadEx(repositoryName, true, out tempPath, out bFileError);
			// On a reported error, any partial file under the repository name is deleted before
			// the exception is thrown.
			if (bFileError)
			{
				if (File.Exists(filePath + repositoryName))
					File.Delete(filePath + repositoryName);

				throw new InvalidOperationException($"ALM reported an error occurred when downloading file: {repositoryName}");
			}
			string originalName = otaAttachment[(int)OTA_ATTACH_NAME_TYPE.ORIGINAL_NAME];
			File.Move(filePath + repositoryName, filePath + originalName);
		}

		public static string GetProjectPUID(TDConnection otaTDConn)
		{
			_logger.Trace($"GetProjectPUID::otaTDConn({otaTDConn.LogParam()})");
			// Uses the connection's own current domain and project names.
			return GetProjectPUID(otaTDConn, otaTDConn.DomainName, otaTDConn.ProjectName);
		}

		public static string GetProjectPUID(TDConnection otaTDConn, string domain, string project)
		{
			_logger.Trace($"GetProjectPUID::otaTDConn({otaTDConn.LogParam()})  domain({domain.LogParam()})  project({project.LogParam()})");
            List projectDescriptorList = otaTDConn.GetAllVisibleProjectDescriptors();
            string sPUID = "";

            // Takes the first visible project descriptor whose domain and name both match,
            // ignoring case. If none matches or its UId is empty, the error is logged and thrown,
            // so callers never receive an empty PUID.
            foreach (ProjectDescriptor descriptor in projectDescriptorList)
            {
                if (descriptor.DomainName.Equals(domain, StringComparison.OrdinalIgnoreCase) &&
                    descriptor.Name.Equals(project, StringComparison.OrdinalIgnoreCase))
                {
                    sPUID = descriptor.UId;
                    break;
                }
            }
            if (string.IsNullOrEmpty(sPUID))
            {
				var ex = new InvalidOperationException($"Could not retrieve PUID for {domain} / {project}.");
				_logger.Error(ex.Message, ex);
				throw ex;
            }
            return sPUID;
		}
		#endregion
		#endregion
	}
}
