/*
 * Wraps one HttpClient that calls a server's site-administration REST API. It signs in; reads
 * domains, projects, users, database servers and site parameters; and creates, links, activates,
 * imports and deletes projects. Every instance call shares that client and the CookieContainer
 * behind it, so InitConn must run first. InitConn loads webadmin/, authenticates with site-admin
 * credentials taken from app settings, then opens a site session and copies the XSRF-TOKEN cookie
 * into an X-Xsrf-Token default header. Request models are serialized to JSON with Newtonsoft, and
 * responses are deserialized into *_Response models and mapped to the program's info types.
 * Dispose logs out, retrying once, before releasing the client.
 */
using log4net;
using log4net.Config;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using Telsatra.AgiliProve.ALM.Data.Rest.Model;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.Analyzer.Log;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Security.Cryptography;
using System.Configuration;
using System.Web;

namespace Telsatra.AgiliProve.ALM.Data.Rest
{
    #region Alm Conn Info

    /*  from https://almhelp.microfocus.com/GUID-5A2F7BFD-46E6-4EB5-983D-323183861172.html
     * 
     POST http://<server_name>:8080/qcbin/rest/site-session

    Set Content-Type header to application/xml or application/json.

    You receive the XSRF-TOKEN cookie in the response headers. When using a client that saves cookies, such as a browser, the XSRF-TOKEN cookie is automatically stored with other session cookies. You need to extract the value from the cookies and copy it to a new custom header X-XSRF-TOKEN. Every time you access a secured resource, advance the session timeout, or update data, you need to provide the XSRF-TOKEN value, as well as any other session cookies in each PUT, POST, PATCH, and DELETE request.

    Returned status codes:

    • 201 Created. The request succeeded and resulted in a new resource being created (a new session). The response headers include the resource's URI.
    • 500 Internal Server Error. An unexpected error occurred. An error message and a stack trace are returned.
     */

    #endregion
    
    [AnalyzeLogging]
    class RestSApi : IDisposable
    {
        /// <summary>
        /// Static, so every instance and the static VerifyCreds write to the same logger, which is
        /// named after the declaring type's full name found through reflection.
        /// </summary>
        private static ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);
      
        /// <summary>
        /// Created in the constructor with a handler bound to _cookieContainer, so cookies set by
        /// any response go out with all later requests; Dispose sets it back to null.
        /// </summary>
        HttpClient _client = null;
        /// <summary>
        /// Holds the session cookies for the client's lifetime; GetSiteSession reads the XSRF-TOKEN
        /// cookie from it and DumpCookies lists its contents.
        /// </summary>
        CookieContainer _cookieContainer = null;

        /// <summary>
        /// Base address against which the client resolves every relative request path, and the URI
        /// used to look up cookies in the container.
        /// </summary>
        Uri _baseUri;
        /// <summary>
        /// Replaced in the constructor by the ALM.Url app setting; RemoveUsers also puts it in
        /// front of its path to build an absolute URL.
        /// </summary>
        string _baseUrl = "http://alm.example/qcbin/";
        /// <summary>
        /// Relative prefix for the site-administration resources. Authentication, logout,
        /// site-session and webadmin/ paths are used without it, directly under the base address.
        /// </summary>
        string _apiUrlAdd = "v2/sa/api/";

        /// <summary>
        /// Set by GetSiteSession from the XSRF-TOKEN cookie and sent from then on as a default
        /// header with each request.
        /// </summary>
        string _xsrfToken;

        /// <summary>
        /// Only prepares the client: reads the base URL from app settings, normalizes it and wires
        /// the cookie handler. No request is sent until InitConn runs. A missing ALM.Url setting
        /// leaves _baseUrl null, and the EndsWith call then throws NullReferenceException.
        /// </summary>
        public RestSApi()
        {
            _logger.Trace($"<constructor>RestSApi::");

            _baseUrl = ConfigurationManager.AppSettings["ALM.Url"];
            if (!_baseUrl.EndsWith("/")) _baseUrl += "/";

            _baseUri = new Uri(_baseUrl);

            _cookieContainer = new CookieContainer();
            // With UseCookies on and a shared container, cookies from webadmin/, authentication
            // and site-session come back automatically on every later call.
            HttpClientHandler handler = new HttpClientHandler() { CookieContainer = _cookieContainer, UseCookies = true };
            _client = new HttpClient(handler);
            
            _baseUri = new Uri(_baseUrl);
            // All GetAsync, PostAsync, PutAsync and DeleteAsync calls below pass relative paths,
            // which resolve against this address.
            _client.BaseAddress = _baseUri;

            
        }

        /// <summary>
        /// Sends a PUT with no body to the project's activate resource. The domain and project
        /// names go into the path as written, with no URL encoding. A non-success status makes
        /// EnsureSuccessStatusCode throw HttpRequestException, so the method either returns true or
        /// throws.
        /// </summary>
        public async Task<bool> ActivateProject(string domainName, string projectName)
        {
            _logger.Trace($"ActivateProject::domainName({domainName.LogParam()})  projectName({projectName.LogParam()})");

            // PUT http://<alm_host:port>/qcbin/v2/sa/api/domains/<domain>/projects/<project>/activate
            var response = await _client.PutAsync(_apiUrlAdd + "domains/" + domainName + "/projects/" + projectName + "/activate", null); ;
            response.EnsureSuccessStatusCode();

            return true;
        }

        public async Task<bool> AddLinkedProject(string templateDomain, string templateName, string projectDomain, string projectName)
        {
            _logger.Trace($"AddLinkedProject::templateDomain({templateDomain.LogParam()})  templateName({templateName.LogParam()})  projectDomain({projectDomain.LogParam()})  projectName({projectName.LogParam()})");

            /* Request
             * <ProjectLinkList>
                <ProjectLink>
                <SourceDomain>SOURCE_DOMAIN</SourceDomain>
                <SourceProject>SOURCE_PROJECT</SourceProject>
                <TargetDomain>TARGET_DOMAIN</TargetDomain>
                <TargetProject>TARGET_PROJECT</TargetProject>
                 <LinkType>LINK_TYPE</LinkType>
            </ProjectLink>
            <ProjectLink>
                <SourceDomain>SOURCE_DOMAIN</SourceDomain>
                <SourceProject>SOURCE_PROJECT</SourceProject>
                <TargetDomain>TARGET_DOMAIN</TargetDomain>
                <TargetProject>TARGET_PROJECT</TargetProject>
                 <LinkType>LINK_TYPE</LinkType>
            </ProjectLink>
            </ProjectLinkList>
            */

            AddLinkedProject_Request req = new AddLinkedProject_Request();
            // The template is the link's source and the project is its target; the link type is
            // always 'Template'.
            AddLinkedProject_ProjectLink pl = new AddLinkedProject_ProjectLink()
             {
                 SourceDomain = templateDomain, SourceProject = templateName,
                 TargetDomain = projectDomain, TargetProject = projectName,
                 LinkType = "Template"
             };

            // Relies on the request model having already created ProjectLinkList and its
            // ProjectLinks list. Only this one link is added, so the posted list holds a single
            // entry.
            req.ProjectLinkList.ProjectLinks.Add(pl);

            string jsonText = JsonConvert.SerializeObject(req);
            var content = new StringContent(jsonText);
            // Replaces the text/plain type that StringContent assigns by default, so the server
            // reads the body as JSON.
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            // POST http://<alm_host:port>/qcbin/v2/sa/api/project-links
            var response = await _client.PostAsync(_apiUrlAdd + "project-links", content);
            // POST to project-links; returns true or throws on a non-success status.
            response.EnsureSuccessStatusCode();

            return true;
        }

        /// <summary>
        /// Adds users to a project group.
        /// </summary>
        /// <param name="domainName">Project domain.</param>
        /// <param name="projectName">Project name.</param>
        /// <param name="groupName">Group name.</param>
        /// <param name="userNames">User names.</param>
        /// <returns></returns>
        public async Task<bool> AddUsersToGroup(string domainName, string projectName, string groupName, string userNames)
        {
            _logger.Trace($"AddUsersToGroup::domainName({domainName.LogParam()})  projectName({projectName.LogParam()})  groupName({groupName.LogParam()})  userNames({userNames.LogParam()})");
            /*
             * <UserList>
                <User>
                <Name>USERNAME1</Name>
                </User>
                <User>
                <Name>USERNAME2</Name>
                </User>
                </UserList>
             */

            AddUsersToGroup_Request req = new AddUsersToGroup_Request();
            // Splits on commas and drops empty pieces but does not trim, so 'u1,,u2,' yields users
            // 'u1' and 'u2', while 'u1, u2' yields 'u1' and ' u2'. An empty string produces an
            // empty list, which is still posted. A null userNames throws at Split.
            foreach (string user in userNames.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
            {
                AddUsersToGroup_User u = new AddUsersToGroup_User() { Name = user };
                req.UserList.Users.Add(u);
            }

            string jsonText = JsonConvert.SerializeObject(req);
            var content = new StringContent(jsonText);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            // The group name, like the domain and project names, goes into the path unencoded.
            var response = await _client.PostAsync(_apiUrlAdd + "domains/" + domainName + "/projects/" + projectName + "/groups/" + groupName + "/users", content);
            response.EnsureSuccessStatusCode();

            return true;
           
        }

        /// <summary>
        /// Adds users to a project.This resource can only be used with no data (empty) on templates.
        /// https://admhelp.microfocus.com/oh/en/15.0-0/GUID-1BC8D5C4-C7F3-495F-960D-804A9293AF2C.html
        /// </summary>
        /// <param name="domainName">Project domain.</param>
        /// <param name="projectName">Project name.</param>
        /// <param name="userNames">User names.</param>
        /// <returns></returns>
        public async Task<bool> AddUsersToProject(string domainName, string projectName, string userNames)
        {
            _logger.Trace($"AddUsersToProject::domainName({domainName.LogParam()})  projectName({projectName.LogParam()})  userNames({userNames.LogParam()})");

            AddUsers_Request addUsersRequest = new AddUsers_Request();
            // Same comma splitting as the group request: empty entries are dropped and spaces are
            // kept.
            foreach (string user in userNames.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
            {
                AddUsers_User u = new AddUsers_User() { Name = user };
                addUsersRequest.UserList.Users.Add(u);
            }

            string jsonText = JsonConvert.SerializeObject(addUsersRequest);
            var content = new StringContent(jsonText);
            // This resource is sent as application/json-collection, unlike the plain
            // application/json used for the group request.
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json-collection");

            // Returns true once the POST succeeds; any other status throws from
            // EnsureSuccessStatusCode.
            var response = await _client.PostAsync(_apiUrlAdd + "domains/" + domainName + "/projects/" + projectName + "/users", content);
            response.EnsureSuccessStatusCode();


            return true;

        }

        /// <summary>
        /// Counterpart of ActivateProject: a bodyless PUT to the deactivate resource that returns
        /// true or throws.
        /// </summary>
        public async Task<bool> DeactivateProject(string domainName, string projectName)
        {
            _logger.Trace($"DeactivateProject::domainName({domainName.LogParam()})  projectName({projectName.LogParam()})");

            // PUT http://<alm_host:port>/qcbin/v2/sa/api/domains/<domain>/projects/<project>/deactivate

            var response = await _client.PutAsync(_apiUrlAdd + "domains/" + domainName + "/projects/" + projectName + "/deactivate", null); ;
            response.EnsureSuccessStatusCode();

            return true;

        }

        /// <summary>
        /// Logs out before releasing the client so the server-side session ends with the object. A
        /// second call does nothing because _client is null after the first.
        /// </summary>
        public void Dispose()
        {
            _logger.Trace($"Dispose::");

            if (_client != null)
            {
                try
                {
                    // Blocks on the logout with .Result. DoDisconnect(true) retries once on its
                    // own, and whatever still fails is dropped by the empty catch so that the
                    // client is disposed anyway.
                    var ret = DoDisconnect(true).Result;
                }
                catch { } // fail silently

                _client.Dispose();
            }

            _client = null;
        }

        /// <summary>
        /// GETs authentication-point/logout, relative to the base address. If the first try fails,
        /// it calls itself with first false and returns that result. A failure on the second try is
        /// rethrown, so there are at most two attempts.
        /// </summary>
        public async Task<bool> DoDisconnect(bool first=true)
        {
            _logger.Trace($"DoDisconnect::first({first.LogParam()})");

            // GET http://<alm_host:port>/qcbin/authentication-point/logout
            try
            {
                var response = await _client.GetAsync("authentication-point/logout");
                response.EnsureSuccessStatusCode();

                return true;
            }
            catch
            {
                if (first)
                {
                    // Waits synchronously on the retry. An exception from the retry arrives
                    // wrapped in AggregateException and leaves this catch block without being
                    // rethrown as the original.
                    var ret = DoDisconnect(false).Result;
                    return ret;
                }

                throw;
            }
        }

        /// <summary>
        /// Gets information about all of the database servers configured for use by projects on the specified Site Administration database server.
        /// </summary>
        /// <returns></returns>
        public async Task<List<Interfaces.SApiHelper.IAlmDBInfo>> GetAllDBServers()
        {
            _logger.Trace($"GetAllDBServers::");

            var response = await _client.GetAsync(_apiUrlAdd + "db-servers");
            response.EnsureSuccessStatusCode();
            // The body is read only after the status check, so an error response is never parsed
            // as a server list.
            string sRet = await response.Content.ReadAsStringAsync();

            // DbServerList and its DbServers are read without null checks, so a body missing
            // either throws NullReferenceException in the loop.
            DbServers_Response obj = JsonConvert.DeserializeObject<DbServers_Response>(sRet);

            /// create the list
            List<Interfaces.SApiHelper.IAlmDBInfo> dbInfos = new List<Interfaces.SApiHelper.IAlmDBInfo>();

            foreach (var o in obj.DbServerList.DbServers)
            {
                // The numeric Type is cast straight to AlmDBType. Native authentication is false
                // only when IsNativeAuth equals 'N' in either case, so 'Y', 'yes' or an empty
                // string all give true. A null IsNativeAuth throws.
                Data.Model.SApiHelper.AlmDBInfo almDBInfo = new Data.Model.SApiHelper.AlmDBInfo(
                    o.Id,
                    o.Name,
                    (Enums.AlmDBType)o.Type,
                    o.ConnectionString,
                    o.IsNativeAuth.Equals("N", StringComparison.OrdinalIgnoreCase) ? false : true,
                    o.AdminUser,
                    o.AdminPassword);

                dbInfos.Add(almDBInfo);
            }

            return dbInfos;
        }

        /// <summary>
        /// POSTs a fixed JSON body to collect-tablespace-info for the server whose Id is given.
        /// Returns one TablespaceInfo per tablespace in the response, holding its name, temp flag
        /// and free space.
        /// </summary>
        public async Task<List<Interfaces.SApiHelper.ITablespaceInfo>> GetOracleTablespaceInfo(Interfaces.SApiHelper.IAlmDBInfo almDBInfo)
        {
            _logger.Trace($"GetOracleTablespaceInfo::almDBInfo({almDBInfo.LogParam()})");

            // build request
            var sJson = "{\"db-server\":{}}";
            // This overload gives the content a UTF-8 encoded body. The next line replaces the
            // header with plain application/json, which has no charset parameter.
            var reqContent = new StringContent(sJson, Encoding.UTF8);
            reqContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            // build url
            var urlCmd = String.Format("db-servers/{0}/collect-tablespace-info", almDBInfo.Id);

            // POST http://<alm_host:port>/qcbin/v2/sa/api/db-servers/<db_node_id>/collect-tablespace-info
            var response = await _client.PostAsync($"{_apiUrlAdd}db-servers/{almDBInfo.Id}/collect-tablespace-info", reqContent);
            // A non-success status throws before any parsing.
            response.EnsureSuccessStatusCode();
            string sRet = await response.Content.ReadAsStringAsync();

            GetOracleTablespaceInfo_Response obj = JsonConvert.DeserializeObject<GetOracleTablespaceInfo_Response>(sRet);

            List<Interfaces.SApiHelper.ITablespaceInfo> tablespaces = new List<Interfaces.SApiHelper.ITablespaceInfo>();

            foreach (var tbl in obj.TablespaceList.Tablespaces)
            {
                // FreeSpace is passed on as the text its ToString call produces.
                Data.Model.SApiHelper.TablespaceInfo tableSpace = new Data.Model.SApiHelper.TablespaceInfo(tbl.Name, tbl.IsTemp, tbl.FreeSpace.ToString());

                tablespaces.Add(tableSpace);
            }


            return tablespaces;

        }

        /*
        <xml version="1.0" encoding="UTF-8" standalone="yes"?>
            <Domains>
                <Domain Name="DEFAULT">
                    <Link href="domains/DEFAULT" rel="self" />
                </Domain>
            </Domains>
         */
        public async Task<List<string>> GetAllDomains()
        {
            _logger.Trace($"GetAllDomains::");

            var response = await _client.GetAsync(_apiUrlAdd + "domains");
            response.EnsureSuccessStatusCode();
            string sRet = await response.Content.ReadAsStringAsync();

            // DomainList is read without a null check, so a body lacking it throws
            // NullReferenceException.
            GetAllDomains_Response obj = JsonConvert.DeserializeObject<GetAllDomains_Response>(sRet);


            // create the list
            List<string> domains = new List<string>();

            foreach (var o in obj.DomainList.Domains)
            {
                domains.Add(o.Name);
            }


            return domains;
        }

        /*
         * 
         * <SiteConnections>
            <SiteConnection>
                <domain>DOMAIN_NAME</domain>
                <project>PROJECT_NAME</project>
                <username>USER_NAME</username>
                <project-session-id>SESSION_ID</project-session-id>
                <client-type>SA RestLib Client</client-type>
                <host>HOST_NAME</host>
                <last-action>SEND_ENTITIES_BY_QUERY</last-action>
            </SiteConnection>
            </SiteConnections>
         */
        public async Task<List<Data.Model.ALMConnInfo>> GetConnectionInfos()
        {
            _logger.Trace($"GetConnectionInfos::");

            var response = await _client.GetAsync(_apiUrlAdd + "site-connections");
            response.EnsureSuccessStatusCode();
            string sRet = await response.Content.ReadAsStringAsync();


            SiteConnection_Response obj = JsonConvert.DeserializeObject<SiteConnection_Response>(sRet);

            // create the list
            List<Data.Model.ALMConnInfo> almConnInfos = new List<Data.Model.ALMConnInfo>();

            foreach (var o in obj.SiteConnectionList.SiteConnections)
            {
                // ProjectSessionId is turned into text with ToString before it is stored.
                almConnInfos.Add(new Data.Model.ALMConnInfo() { Domain = o.Domain, Project = o.Project, UserName = o.Username, ProjectSessionId = o.ProjectSessionId.ToString(), ClientType = o.ClientType, HostName = o.Host, LastAction = o.LastAction });
            }

            return almConnInfos;
        }

        /*
         * <Projects>
            <Project DomainName="DOMAIN_NAME" Name="PROJECT_NAME">
                <CreationTime>CREATION_TIME</CreationTime>
                <DbMode>Standard</DbMode>
                <DbServerName>DB_SERVER_NAME</DbServerName>
                <DbServerType>MSSQL</DbServerType>
                <IsActive>true</IsActive>
                <IsInitialized>true</IsInitialized>
                <IsTemplate>false</IsTemplate>
                <IsUpgraded>true</IsUpgraded>
                <IsVersioned>false</IsVersioned>
                <LatestUpgradeTime>UPGRADE_TIME</LatestUpgradeTime>
                <Name>PROJECT_NAME</Name>
                <Status>Active</Status>
                <Link href="/qcbin/v2/sa/api/domains/DOMAIN_NAME/projects/PROJECT_NAME" rel="self" />
            </Project>
            </Projects>
         */

        public async Task<List<Interfaces.SApiHelper.IDomainProject>> GetDomainProjectList(bool activeOnly = false)
        {
            _logger.Trace($"GetDomainProjectList::activeOnly({activeOnly.LogParam()})");

            var response = await _client.GetAsync(_apiUrlAdd + "projects");
            response.EnsureSuccessStatusCode();
            string sRet = await response.Content.ReadAsStringAsync();


            Projects_Response obj = JsonConvert.DeserializeObject<Projects_Response>(sRet);

            // create the list
            List<Interfaces.SApiHelper.IDomainProject> domainProjects = new List<Interfaces.SApiHelper.IDomainProject>();

            foreach (var o in obj.ProjectList.Projects)
            {
                Data.Model.SApiHelper.DomainProject dp = new Data.Model.SApiHelper.DomainProject() { Domain = o.DomainName, Project = o.Name, Type=o.IsTemplate?"Template":"Project" };
                domainProjects.Add(dp);
            }

            return domainProjects;
        }

        /*
         * <ProjectLinks>
            <ProjectLink>
            <SourceDomain>SOURCE_DOMAIN</SourceDomain>
            <SourceProject>SOURCE_PROJECT</SourceProject>
            <TargetDomain>TARGET_DOMAIN</TargetDomain>
            <TargetProject>TARGET_PROJECT</TargetProject>
            <LinkType>TEMPLATE</LinkType>
            </ProjectLink>
            <ProjectLink>
            <SourceDomain>SOURCE_DOMAIN</SourceDomain>
            <SourceProject>SOURCE_PROJECT</SourceProject>
            <TargetDomain>TARGET_DOMAIN</TargetDomain>
            <TargetProject>TARGET_PROJECT</TargetProject>
            <LinkType>USER_DEFINED</LinkType>
            </ProjectLink>
            </ProjectLinks>
         */

        public async Task<List<Interfaces.SApiHelper.IDomainProject>> GetLinkedProjects(string templateDomain, string templateProject)
        {
            _logger.Trace($"GetLinkedProjects::templateDomain({templateDomain.LogParam()})  templateProject({templateProject.LogParam()})");

            // ?query={source-domain[<source_domain_value>];source-project[<source_project_value>]}
            var query = "{source-domain[" + templateDomain + "];source-project[" + templateProject + "]}";

            var response = await _client.GetAsync(_apiUrlAdd + "project-links?query=" + System.Web.HttpUtility.UrlEncode(query));
            response.EnsureSuccessStatusCode();
            string sRet = await response.Content.ReadAsStringAsync();

            LinkedProject_Response obj = JsonConvert.DeserializeObject<LinkedProject_Response>(sRet);

            // create the list
            List<Interfaces.SApiHelper.IDomainProject> domainProjects = new List<Interfaces.SApiHelper.IDomainProject>();

            // A response without a link list gives an empty result rather than an exception.
            if (obj.ProjectLinkList != null)
            {
                foreach (var o in obj.ProjectLinkList.ProjectLinks)
                {
                    Data.Model.SApiHelper.DomainProject dp = new Data.Model.SApiHelper.DomainProject() { Domain = o.TargetDomain, Project = o.TargetProject, Type = "Standard" };
                    domainProjects.Add(dp);
                }
            }

            return domainProjects;
        }

        /// <summary>
        /// Reads the project resource and returns its Status text. The three create methods call
        /// this in a loop until it reads exactly 'Active'.
        /// </summary>
        async Task<string> GetProjectStatus(string domainName, string projectName)
        {
            _logger.Trace($"GetProjectStatus::domainName({domainName.LogParam()})  projectName({projectName.LogParam()})");

            var resp = await _client.GetAsync(_apiUrlAdd + "domains/" + domainName + "/projects/" + projectName);
            resp.EnsureSuccessStatusCode();
            string sRet = await resp.Content.ReadAsStringAsync();


            Project_Response obj = JsonConvert.DeserializeObject<Project_Response>(sRet);

            // A response without a Project object throws NullReferenceException here.
            return obj.Project.Status; // Active inactive
        }

        /// <summary>
        /// This routine will return a username , passwowrd and custom field used by the SA rest api - ALM.ServiceAdminApiKeyUser
        /// </summary>
        /// <returns></returns>
        public (string, string, string) GetSiteAdminCreds()
        {
            _logger.Trace($"GetSiteAdminCreds::");
            string uName = string.Empty;
            string realPwd = string.Empty;
            string customField = string.Empty;
            string tmp = string.Empty;

            // Decides which app setting holds the credential pair: ALM.ServiceAdminAPIKey when
            // API-key mode is on, ALM.ServiceAdminAccount otherwise.
            bool useApiKey = UseApiKey();

            // Service admin account to work with SApi
            if (useApiKey)
            {
                tmp = ConfigurationManager.AppSettings.Get("ALM.ServiceAdminAPIKey");
            }
            else
            {
                tmp = ConfigurationManager.AppSettings.Get("ALM.ServiceAdminAccount");
            }

            // need to split this into username  password    in the format user:pwd   /  user@pwd

            if (tmp != null && tmp.Length > 0)
            {
                // Finds the first ':' or '@'. The check nIndex > 0 requires at least one character
                // before it, so a value that starts with a separator or has none leaves the name
                // and password empty, and the final check throws.
                int nIndex = tmp.IndexOfAny(":@".ToCharArray());
                if (nIndex > 0)
                {
                    // The first separator decides the format. Example: 'a@b:c' takes the '@'
                    // branch because '@' comes first, and the text after it is used as written.
                    // 'a:b' takes the ':' branch, where the text after the colon goes through
                    // SimpleDecode with 'a' as its key.
                    char c = tmp[nIndex];
                    switch (c)
                    {
                        case '@':
                            uName = tmp.GetTextBefore("@");
                            realPwd = tmp.GetTextAfter("@");
                            break;
                        case ':':
                            uName = tmp.GetTextBefore(":");
                            realPwd = tmp.GetTextAfter(":");
                            realPwd = realPwd.SimpleDecode(uName); // default encoding key to userName
                            break;
                    }
                }

            }

            // return a custom4 field if needed
            if (useApiKey)
            {
                customField = ConfigurationManager.AppSettings.Get("ALM.ServiceAdminApiKeyUser");
            }
            else
            {
                customField = uName;
            }

            // If any of the three values is null or empty, this throws, so callers never receive a
            // partial set.
            if (string.IsNullOrEmpty(uName) || string.IsNullOrEmpty(realPwd) || string.IsNullOrEmpty(customField))
                throw new Exception("Invalid Creds for AgiliProve Site Admin Account");

            return (uName, realPwd, customField);
        }

        /// <summary>
        /// GETs site-params/{paramName}, with the name unencoded, and returns the parameter's
        /// Value. A missing SiteParameter in the body throws NullReferenceException.
        /// </summary>
        public async Task<string> GetSiteParameter(string paramName)
        {
            _logger.Trace($"GetSiteParameter::paramName({paramName.LogParam()})");

            var response = await _client.GetAsync(_apiUrlAdd + "site-params/" + paramName);
            response.EnsureSuccessStatusCode();
            string sRet = await response.Content.ReadAsStringAsync();


            GetSiteParam_Response obj = JsonConvert.DeserializeObject<GetSiteParam_Response>(sRet);

            return obj.SiteParameter.Value;

        }

        /// <summary>
        /// Reads the same project resource as GetProjectStatus, but through
        /// GetProjectInfo_Response, and returns its boolean IsActive flag instead of the Status
        /// text.
        /// </summary>
        public async Task<bool> IsProjectActive(string domainName, string projectName)
        {
            _logger.Trace($"IsProjectActive::domainName({domainName.LogParam()})  projectName({projectName.LogParam()})");

            var response = await _client.GetAsync(_apiUrlAdd + "domains/" + domainName + "/projects/" + projectName);
            response.EnsureSuccessStatusCode();
            string sRet = await response.Content.ReadAsStringAsync();


            GetProjectInfo_Response obj = JsonConvert.DeserializeObject<GetProjectInfo_Response>(sRet);

            return obj.IsProjectActive_Project.IsActive;

        }

        /// <summary>
        /// Fetches the project's whole user list and compares names case-insensitively, so 'Alice'
        /// matches 'alice'. An empty list returns false.
        /// </summary>
        public async Task<bool> IsUserInProject(string domainName, string projectName, string userName)
        {
            _logger.Trace($"IsUserInProject::domainName({domainName.LogParam()})  projectName({projectName.LogParam()})  userName({userName.LogParam()})");

            var response = await _client.GetAsync(_apiUrlAdd + "domains/" + domainName + "/projects/" + projectName + "/users");
            response.EnsureSuccessStatusCode();
            string sRet = await response.Content.ReadAsStringAsync();


            GetAllUsers_Response obj = JsonConvert.DeserializeObject<GetAllUsers_Response>(sRet);

            return obj.UserList.Users.Any(o => o.Name.Equals(userName,StringComparison.OrdinalIgnoreCase));

        }

        #region Initialize Connection

        /// <summary>
        /// Initialize the Rest Client session
        /// </summary>
        public void InitConn()
        {
            _logger.Trace($"InitConn::");

            // prime SA cookies
            GetWebAdmin();

            // Errors from the async steps reach the caller as AggregateException through .Result.
            // A false from GetSiteSession, meaning no XSRF-TOKEN cookie, passes without error and
            // leaves the header unset.
            bool auth = Authenticate().Result;

            var ret = GetSiteSession().Result;

        }
        
        /// <summary>
        /// True only when ALM.UseApiKey upper-cases to 'Y', so 'y' and 'Y' give true. A missing or
        /// empty setting, 'yes' or 'N' all give false.
        /// </summary>
        public  bool UseApiKey()
        {
            _logger.Trace($"UseApiKey::");

            var apiKey = ConfigurationManager.AppSettings.Get("ALM.UseApiKey");

            if(String.IsNullOrEmpty(apiKey)) return false;
            else return apiKey.ToUpper().Equals("Y"); // using API Key instead of default
        }

        /// <summary>
        /// Posts the site-admin user and password as alm-authentication JSON. On success the
        /// handler keeps the returned cookies for GetSiteSession and every later call; a
        /// non-success status throws after the body has been read.
        /// </summary>
        private async Task<bool> Authenticate()
        {
            _logger.Trace($"Authenticate::");

            // build request
            var (uid, pwd, userId) = GetSiteAdminCreds();
            #region Build JSON Data
            string jsonData = "{\"alm-authentication\": {\"user\": \"" + uid + "\",\"password\": \"" + pwd + "\"}}";

            var content = new StringContent(jsonData);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            #endregion
            // This path is relative to the base address and not under the v2/sa/api prefix.
            var response = await _client.PostAsync("authentication-point/alm-authenticate", content);
            string respStr = await response.Content.ReadAsStringAsync();

            response.EnsureSuccessStatusCode();

            return true;
        }

        /// <summary>
        /// Writes each cookie the container holds for the base URI to standard output, one line per
        /// cookie.
        /// </summary>
        private void DumpCookies()
        {
            _logger.Trace($"DumpCookies::");

            IEnumerable<Cookie> cookies = _cookieContainer.GetCookies(_baseUri).Cast<Cookie>();
            foreach (var cookie in cookies)
                Console.WriteLine(string.Format("Cookies: {0}", cookie));
        }


        /// <summary>
        /// POSTs an empty body to rest/site-session, then looks up the XSRF-TOKEN cookie for the
        /// base URI. If the cookie is found, its value is stored, added as a default header and
        /// true is returned; otherwise no header is added and the result is false.
        /// </summary>
        private async Task<bool> GetSiteSession()
        {
            _logger.Trace($"GetSiteSession::");

            var response = await _client.PostAsync("rest/site-session", null);
            response.EnsureSuccessStatusCode();

            // The lookup is by _baseUri, so only cookies whose domain and path match the base URL
            // are seen.
            var cookie = _cookieContainer.GetCookies(_baseUri)["XSRF-TOKEN"];
            if (cookie != null)
            {
                _xsrfToken = cookie?.Value;

                // DefaultRequestHeaders.Add appends rather than replaces, so running this again on
                // the same client would put a second value under the header.
                _client.DefaultRequestHeaders.Add("X-Xsrf-Token", _xsrfToken);

                return true;
            }

            return false;

        }

        /// <summary>
        /// Synchronous GET of webadmin/ under the base address. Only the status is checked, and any
        /// cookies it sets stay in the container for the calls that follow.
        /// </summary>
        private void GetWebAdmin()
        {
            _logger.Trace($"GetWebAdmin::");

            var ret = _client.GetAsync(@"webadmin/").Result;
            ret.EnsureSuccessStatusCode();
        }

        #endregion


        #region SA Api Routines
        // https://admhelp.microfocus.com/oh/en/15.0-0/GUID-2AC44174-179B-405A-94AC-C9CFEC204F5F.html

        internal async Task<bool> DisableVersionControl(string domainName, string projectName)
        {
            _logger.Trace($"DisableVersionControl::domainName({domainName.LogParam()})  projectName({projectName.LogParam()})");

            var response = await _client.PutAsync(_apiUrlAdd + "domains/" + domainName + "/projects/" + projectName + "/disable-versioning", null); ;
            response.EnsureSuccessStatusCode();

            return true;

        }

        /// <summary>
        /// Bodyless PUT to the enable-versioning resource; returns true or throws, like
        /// DisableVersionControl.
        /// </summary>
        internal async Task<bool> EnableVersionControl(string domainName, string projectName)
        {
            _logger.Trace($"EnableVersionControl::domainName({domainName.LogParam()})  projectName({projectName.LogParam()})");

            var response = await _client.PutAsync(_apiUrlAdd + "domains/" + domainName + "/projects/" + projectName + "/enable-versioning", null); ;
            response.EnsureSuccessStatusCode();

            return true;

        }

        /// <summary>
        /// Create a Standard project from another standard project that can be used with a particular database server and schema.
        /// </summary>
        /// <param name="sourceDomain"></param>
        /// <param name="sourceProject"></param>
        /// <param name="targetDomain"></param>
        /// <param name="targetProject"></param>
        /// <param name="almDb"></param>
        /// <param name="copyOptions"></param>
        /// <param name="oracleTableSpace"></param>
        /// <param name="oracleTempTableSpace"></param>
        /// <returns></returns>
        internal async Task<bool> CreateProjectFromProject(string sourceDomain, string sourceProject, string targetDomain, string targetProject, Interfaces.SApiHelper.IAlmDBInfo almDb, string copyOptions, string oracleTableSpace, string oracleTempTableSpace)
        {
            _logger.Trace($"CreateProjectFromProject::sourceDomain({sourceDomain.LogParam()})  sourceProject({sourceProject.LogParam()})  targetDomain({targetDomain.LogParam()})  targetProject({targetProject.LogParam()})  almDb({almDb.LogParam()})  copyOptions({copyOptions.LogParam()})  oracleTableSpace({oracleTableSpace.LogParam()})  oracleTempTableSpace({oracleTempTableSpace.LogParam()})");

            StringContent content;

            // Only MSSQL and Oracle servers are handled, and any other type throws
            // NotImplementedException before a request is sent. Both branches set the same fields,
            // except that Oracle also carries the tablespace and temp tablespace names.
            if (almDb.Type == Enums.AlmDBType.MSSQL)
            {
                CreateProjFromProj_SqlServer_Request request = new CreateProjFromProj_SqlServer_Request();

                request.CreateProject.CreateFromDomain = sourceDomain;
                request.CreateProject.CreateFromProject = sourceProject;

                request.CreateProject.CopyIsActive = true;

                // copyOptions is compared exactly and case-sensitively: 'Everything' sets CopyAll,
                // 'Fields Only' sets CopyCustomization, and any other value, such as 'everything',
                // sets neither. A null copyOptions throws NullReferenceException.
                if (copyOptions.Equals("Everything"))
                {
                    request.CreateProject.CopyOptions.CopyAll = "1";
                }
                else if (copyOptions.Equals("Fields Only"))
                {
                    request.CreateProject.CopyOptions.CopyCustomization = "1";
                }

                // <Domain>TEMPLATE_DOMAIN</Domain>
                // < Name > NEW_PROJECT_NAME </ Name >
                request.CreateProject.Domain = targetDomain;
                request.CreateProject.Name = targetProject;

                //< IsActive > true </ IsActive >
                //< HasVcsDb > true </ HasVcsDb >
                //< IsTemplate > false </ IsTemplate >
                request.CreateProject.IsActive = true;
                request.CreateProject.HasVcsDb = true;
                request.CreateProject.IsTemplate = false;

                //<DbType>1</DbType>
                //<DbServerId>1</DbServerId>
                //<DbServerName>localhost</DbServerName>
                // <DbAdminUser>admin</DbAdminUser>
                request.CreateProject.DbType = 2;
                request.CreateProject.DbServerId = almDb.Id;
                request.CreateProject.DbServerName = almDb.Name;
                request.CreateProject.DbAdminUser = almDb.AdminUser;

                //<IsUnicode>false</IsUnicode>
                //<IsOriginActive>true</IsOriginActive>
                //<IsAsyncMode>false</IsAsyncMode>
                request.CreateProject.IsUnicode = false;
                request.CreateProject.IsOriginActive = true;
                // With asynchronous mode requested, the project's readiness is tracked by the
                // status polling below rather than by the POST response itself.
                request.CreateProject.IsAsyncMode = true;


                string jsonText = JsonConvert.SerializeObject(request);
                content = new StringContent(jsonText);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            }
            else if (almDb.Type == Enums.AlmDBType.Oracle)
            {
                CreateProjFromProj_Oracle_Request request = new CreateProjFromProj_Oracle_Request();

                request.CreateProject.CreateFromDomain = sourceDomain;
                request.CreateProject.CreateFromProject = sourceProject;

                request.CreateProject.CopyIsActive = true;

                // Same exact, case-sensitive match as the MSSQL branch.
                if (copyOptions.Equals("Everything"))
                {
                    request.CreateProject.CopyOptions.CopyAll = "1";
                }
                else if (copyOptions.Equals("Fields Only"))
                {
                    request.CreateProject.CopyOptions.CopyCustomization = "1";
                }

                // <Domain>TEMPLATE_DOMAIN</Domain>
                // < Name > NEW_PROJECT_NAME </ Name >
                request.CreateProject.Domain = targetDomain;
                request.CreateProject.Name = targetProject;

                //< IsActive > true </ IsActive >
                //< HasVcsDb > true </ HasVcsDb >
                //< IsTemplate > false </ IsTemplate >
                request.CreateProject.IsActive = true;
                request.CreateProject.HasVcsDb = true;
                request.CreateProject.IsTemplate = false;

                //<DbType>3</DbType>
                //<DbServerId>1</DbServerId>
                //<DbServerName>localhost</DbServerName>
                // <DbAdminUser>admin</DbAdminUser>
                // <Tablespace>dbName</Tablespace>
                // <TempTablespace>dbNameTemp</TempTablespace>
                request.CreateProject.DbType = 3; // 2 is MS SQL
                request.CreateProject.DbServerId = almDb.Id;
                request.CreateProject.DbServerName = almDb.Name;
                request.CreateProject.DbAdminUser = almDb.AdminUser;
                request.CreateProject.Tablespace = oracleTableSpace;
                request.CreateProject.TempTablespace = oracleTempTableSpace;

                //<IsUnicode>false</IsUnicode>
                //<IsOriginActive>true</IsOriginActive>
                //<IsAsyncMode>false</IsAsyncMode>
                request.CreateProject.IsUnicode = false;
                request.CreateProject.IsOriginActive = true;
                request.CreateProject.IsAsyncMode = true;

                string jsonText = JsonConvert.SerializeObject(request);
                content = new StringContent(jsonText);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            }
            else
            {
                throw new NotImplementedException("RestSApi:CreateProjectFromTemplate for " + almDb.Type.ToString() + " is not Implemented");
            }

            // On a successful POST, the method polls GetProjectStatus every three seconds until
            // the text equals 'Active', with no cap on attempts. Each wait blocks the current
            // thread through Thread.Sleep. Every exception is written to the console and rethrown.
            try
            {
                var response = await _client.PostAsync(_apiUrlAdd + "domains/" + targetDomain + "/projects", content);

                if (response.IsSuccessStatusCode)
                {
                    var result = await response.Content.ReadAsStringAsync();

                    Console.WriteLine("< " + targetDomain + " / " + targetProject + " > waiting for completion");

                    var sStatus = await GetProjectStatus(targetDomain, targetProject);
                    // Example: statuses 'Pending', 'Pending', 'Active' print two progress lines
                    // and wait about six seconds before the method returns true.
                    while (!sStatus.Equals("Active"))
                    {
                        Console.WriteLine("< " + targetDomain + " / " + targetProject + " > current status is " + sStatus);
                        Thread.Sleep(3000); // 3 seconds give it some time then retry

                        sStatus = await GetProjectStatus(targetDomain, targetProject);
                    }

                    Console.WriteLine("< " + targetDomain + " / " + targetProject + " > complete");

                    return true;
                }
                else
                {
                    string sRet = await response.Content.ReadAsStringAsync();
                    Console.WriteLine(sRet);
                    Console.WriteLine();
                    Console.WriteLine(string.Format("Creation failed: {0}", response.StatusCode));

                    // This exception is caught by the catch below, printed there a second time,
                    // and rethrown to the caller.
                    throw new Exception(string.Format("Creation failed: {0}", response.StatusCode));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());

                throw;
            }


        }

        /// <summary>
        /// Creates a project in targetDomain from a template, with customization copied and a link
        /// to the template. Handles MSSQL and Oracle servers, where Oracle adds tablespaces, and
        /// Saas, which sends no database fields; any other type throws NotImplementedException.
        /// After the POST it polls the status until it reads 'Active', like
        /// CreateProjectFromProject, and a failed POST throws after printing the body and status.
        /// </summary>
        internal async Task<bool> CreateProjectFromTemplate(string templateDomain, string templateName, string targetDomain, string projectName, Interfaces.SApiHelper.IAlmDBInfo almDb, string oracleTableSpace, string oracleTempTableSpace, bool linkToTemplate)
        {
            _logger.Trace($"CreateProjectFromTemplate::templateDomain({templateDomain.LogParam()})  templateName({templateName.LogParam()})  targetDomain({targetDomain.LogParam()})  projectName({projectName.LogParam()})  almDb({almDb.LogParam()})  oracleTableSpace({oracleTableSpace.LogParam()})  oracleTempTableSpace({oracleTempTableSpace.LogParam()})  linkToTemplate({linkToTemplate.LogParam()})");

            StringContent content;

            if (almDb.Type == Enums.AlmDBType.MSSQL)
            {
                CreateProjFromTemp_SqlServer_Request request = new CreateProjFromTemp_SqlServer_Request();

                request.CreateProject.CreateFromDomain = templateDomain;
                request.CreateProject.CreateFromProject = templateName;

                request.CreateProject.CopyLinkChecked = true;
                request.CreateProject.CopyIsActive = true;

                request.CreateProject.CopyOptions.CopyCustomization = "1";
                request.CreateProject.CopyOptions.LinkToTemplate = true;

                // <Domain>TEMPLATE_DOMAIN</Domain>
                // < Name > NEW_PROJECT_NAME </ Name >
                request.CreateProject.Domain = targetDomain;
                request.CreateProject.Name = projectName;

                //< IsActive > true </ IsActive >
                //< HasVcsDb > true </ HasVcsDb >
                //< IsTemplate > false </ IsTemplate >
                request.CreateProject.IsActive = true;
                request.CreateProject.HasVcsDb = true;
                request.CreateProject.IsTemplate = false;

                //<DbType>1</DbType>
                //<DbServerId>1</DbServerId>
                //<DbServerName>localhost</DbServerName>
                // <DbAdminUser>admin</DbAdminUser>
                request.CreateProject.DbType = 2; // 2 is MS SQL
                request.CreateProject.DbServerId = almDb.Id;
                request.CreateProject.DbServerName = almDb.Name;
                request.CreateProject.DbAdminUser = almDb.AdminUser;

                //<IsUnicode>false</IsUnicode>
                //<IsOriginActive>true</IsOriginActive>
                //<IsAsyncMode>false</IsAsyncMode>
                request.CreateProject.IsUnicode = false;
                request.CreateProject.IsOriginActive = true;
                request.CreateProject.IsAsyncMode = true;


                string jsonText = JsonConvert.SerializeObject(request);
                content = new StringContent(jsonText);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            }
            else if (almDb.Type == Enums.AlmDBType.Oracle)
            {
                CreateProjFromTemp_Oracle_Request request = new CreateProjFromTemp_Oracle_Request();

                request.CreateProject.CreateFromDomain = templateDomain;
                request.CreateProject.CreateFromProject = templateName;

                request.CreateProject.CopyLinkChecked = true;
                request.CreateProject.CopyIsActive = true;

                request.CreateProject.CopyOptions.CopyCustomization = "1";
                request.CreateProject.CopyOptions.LinkToTemplate = true;

                // <Domain>TEMPLATE_DOMAIN</Domain>
                // < Name > NEW_PROJECT_NAME </ Name >
                request.CreateProject.Domain = targetDomain;
                request.CreateProject.Name = projectName;

                //< IsActive > true </ IsActive >
                //< HasVcsDb > true </ HasVcsDb >
                //< IsTemplate > false </ IsTemplate >
                request.CreateProject.IsActive = true;
                request.CreateProject.HasVcsDb = true;
                request.CreateProject.IsTemplate = false;

                //<DbType>3</DbType>
                //<DbServerId>1</DbServerId>
                //<DbServerName>localhost</DbServerName>
                // <DbAdminUser>admin</DbAdminUser>
                // <Tablespace>dbName</Tablespace>
                // <TempTablespace>dbNameTemp</TempTablespace>
                request.CreateProject.DbType = 3; // 2 is MS SQL
                request.CreateProject.DbServerId = almDb.Id;
                request.CreateProject.DbServerName = almDb.Name;
                request.CreateProject.DbAdminUser = almDb.AdminUser;

                //<IsUnicode>false</IsUnicode>
                //<IsOriginActive>true</IsOriginActive>
                //<IsAsyncMode>false</IsAsyncMode>
                request.CreateProject.IsUnicode = false;
                request.CreateProject.Tablespace = oracleTableSpace;
                request.CreateProject.TempTablespace = oracleTempTableSpace;
                request.CreateProject.IsOriginActive = true;
                request.CreateProject.IsAsyncMode = true;

                string jsonText = JsonConvert.SerializeObject(request);
                content = new StringContent(jsonText);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            }
            else if (almDb.Type == Enums.AlmDBType.Saas)
            {
                // This request sets only the source, names, copy settings and flags; no DbType,
                // server id, server name, admin user or tablespaces are sent.
                CreateProjFromTemp_Saas_Request request = new CreateProjFromTemp_Saas_Request();

                request.CreateProject.CreateFromDomain = templateDomain;
                request.CreateProject.CreateFromProject = templateName;

                request.CreateProject.CopyLinkChecked = true;
                request.CreateProject.CopyIsActive = true;

                request.CreateProject.CopyOptions.CopyCustomization = "1";
                request.CreateProject.CopyOptions.LinkToTemplate = true;

                // <Domain>TEMPLATE_DOMAIN</Domain>
                // < Name > NEW_PROJECT_NAME </ Name >
                request.CreateProject.Domain = targetDomain;
                request.CreateProject.Name = projectName;

                //< IsActive > true </ IsActive >
                //< HasVcsDb > true </ HasVcsDb >
                //< IsTemplate > false </ IsTemplate >
                request.CreateProject.IsActive = true;
                request.CreateProject.HasVcsDb = true;
                request.CreateProject.IsTemplate = false;

                //<IsOriginActive>true</IsOriginActive>
                //<IsAsyncMode>false</IsAsyncMode>
                request.CreateProject.IsOriginActive = true;
                request.CreateProject.IsAsyncMode = true;

                string jsonText = JsonConvert.SerializeObject(request);
                content = new StringContent(jsonText);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            }
            else
            {
                throw new NotImplementedException($"RestSApi:CreateProjectFromTemplate : Invalid DB Type < {almDb.Type} >");
            }

            try
            {
                var response = await _client.PostAsync(_apiUrlAdd + "domains/" + targetDomain + "/projects", content);

                if (response.IsSuccessStatusCode)
                {
                    var result = await response.Content.ReadAsStringAsync();

                    Console.WriteLine("< " + targetDomain + " / " + projectName + " > waiting for completion");

                    // Polls the new project every three seconds until its Status is exactly
                    // 'Active'.
                    var sStatus = await GetProjectStatus(targetDomain, projectName);
                    while (!sStatus.Equals("Active"))
                    {
                        Console.WriteLine("< " + targetDomain + " / " + projectName + " > current status is " + sStatus);
                        Thread.Sleep(3000); // 3 seconds give it some time then retry

                        sStatus = await GetProjectStatus(targetDomain, projectName);
                    }

                    Console.WriteLine("< " + targetDomain + " / " + projectName + " > complete");

                    return true;
                }
                else
                {
                    string sRet = await response.Content.ReadAsStringAsync();
                    Console.WriteLine(sRet);
                    Console.WriteLine();
                    Console.WriteLine(string.Format("Creation failed: {0}", response.StatusCode));

                    // A failed POST ends in an exception here, whereas CreateTemplateFromTemplate
                    // returns false in the same case.
                    throw new Exception(string.Format("Creation failed: {0}", response.StatusCode));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());

                throw;
            }
        }

        /// <summary>
        /// Creates a new template (IsTemplate true) from an existing one on an MSSQL or Oracle
        /// server, then polls until it reads 'Active'. A non-success POST prints the body and
        /// status and returns false. Exceptions from sending or polling are printed and rethrown,
        /// and any other database type throws NotImplementedException.
        /// </summary>
        internal async Task<bool> CreateTemplateFromTemplate(string templateDomain, string templateName, string targetDomain, string targetName, Interfaces.SApiHelper.IAlmDBInfo almDb, string oracleTableSpace, string oracleTempTableSpace)
        {
            _logger.Trace($"CreateTemplateFromTemplate::templateDomain({templateDomain.LogParam()})  templateName({templateName.LogParam()})  targetDomain({targetDomain.LogParam()})  targetName({targetName.LogParam()})  almDb({almDb.LogParam()})  oracleTableSpace({oracleTableSpace.LogParam()})  oracleTempTableSpace({oracleTempTableSpace.LogParam()})");

            StringContent content;

            //Creating a template by using a template
            if (almDb.Type == Enums.AlmDBType.MSSQL)
            {
                CreateTempFromTemp_SqlServer_Request request = new CreateTempFromTemp_SqlServer_Request();

                request.CreateProject.CreateFromDomain = templateDomain;
                request.CreateProject.CreateFromProject = templateName;

                request.CreateProject.CopyLinkChecked = true;
                request.CreateProject.CopyIsActive = true;

                request.CreateProject.CopyOptions.CopyCustomization = "1";

                // <Domain>TEMPLATE_DOMAIN</Domain>
                // < Name > NEW_PROJECT_NAME </ Name >
                request.CreateProject.Domain = targetDomain;
                request.CreateProject.Name = targetName;

                //< IsActive > true </ IsActive >
                //< HasVcsDb > true </ HasVcsDb >
                //< IsTemplate > false </ IsTemplate >
                request.CreateProject.IsActive = true;
                request.CreateProject.HasVcsDb = true;
                request.CreateProject.IsTemplate = true;

                //<DbType>1</DbType>
                //<DbServerId>1</DbServerId>
                //<DbServerName>localhost</DbServerName>
                // <DbAdminUser>admin</DbAdminUser>
                request.CreateProject.DbType = 2; // 2 is MS SQL
                request.CreateProject.DbServerId = almDb.Id;
                request.CreateProject.DbServerName = almDb.Name;
                request.CreateProject.DbAdminUser = almDb.AdminUser;

                //<IsUnicode>false</IsUnicode>
                //<IsOriginActive>true</IsOriginActive>
                //<IsAsyncMode>false</IsAsyncMode>
                request.CreateProject.IsUnicode = false;
                request.CreateProject.IsOriginActive = true;
                request.CreateProject.IsAsyncMode = true;

                string jsonText = JsonConvert.SerializeObject(request);
                content = new StringContent(jsonText);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            }
            else if (almDb.Type == Enums.AlmDBType.Oracle)
            {
                CreateTempFromTemp_Oracle_Request request = new CreateTempFromTemp_Oracle_Request();

                request.CreateProject.CreateFromDomain = templateDomain;
                request.CreateProject.CreateFromProject = templateName;

                // This branch sends CopyLinkChecked as false, whereas the MSSQL branch sends true.
                request.CreateProject.CopyLinkChecked = false;
                request.CreateProject.CopyIsActive = true;

                request.CreateProject.CopyOptions.CopyCustomization = "1";

                // <Domain>TEMPLATE_DOMAIN</Domain>
                // < Name > NEW_PROJECT_NAME </ Name >
                request.CreateProject.Domain = targetDomain;
                request.CreateProject.Name = targetName;

                //< IsActive > true </ IsActive >
                //< HasVcsDb > true </ HasVcsDb >
                //< IsTemplate > false </ IsTemplate >
                request.CreateProject.IsActive = true;
                request.CreateProject.HasVcsDb = true;
                request.CreateProject.IsTemplate = true;

                //<DbType>3</DbType>
                //<DbServerId>1</DbServerId>
                //<DbServerName>localhost</DbServerName>
                // <DbAdminUser>admin</DbAdminUser>
                // <Tablespace>dbName</Tablespace>
                // <TempTablespace>dbNameTemp</TempTablespace>
                request.CreateProject.DbType = 3; // 2 is MS SQL
                request.CreateProject.DbServerId = almDb.Id;
                request.CreateProject.DbServerName = almDb.Name;
                request.CreateProject.DbAdminUser = almDb.AdminUser;

                //<IsUnicode>false</IsUnicode>
                //<IsOriginActive>false</IsOriginActive>
                //<IsAsyncMode>false</IsAsyncMode>
                request.CreateProject.IsUnicode = false;
                request.CreateProject.Tablespace = oracleTableSpace;
                request.CreateProject.TempTablespace = oracleTempTableSpace;
                request.CreateProject.IsOriginActive = true;
                request.CreateProject.IsAsyncMode = true;

                string jsonText = JsonConvert.SerializeObject(request);
                content = new StringContent(jsonText);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            }
            else
            {
                throw new NotImplementedException("RestSApi:CreateProjectFromTemplate for Oracle is not Implemented");
            }

            try
            {
                var response = await _client.PostAsync(_apiUrlAdd + "domains/" + targetDomain + "/projects", content);

                if (response.IsSuccessStatusCode)
                {
                    var result = await response.Content.ReadAsStringAsync();

                    Console.WriteLine("< " + targetDomain + " / " + targetName + " > waiting for completion");

                    // Same three-second polling as the other create methods; the method returns
                    // true only after the status reads 'Active'.
                    var sStatus = await GetProjectStatus(targetDomain, targetName);
                    while (!sStatus.Equals("Active"))
                    {
                        Console.WriteLine("< " + targetDomain + " / " + targetName + " > current status is " + sStatus);
                        Thread.Sleep(3000); // 3 seconds give it some time then retry

                        sStatus = await GetProjectStatus(targetDomain, targetName);
                    }

                    Console.WriteLine("< " + targetDomain + " / " + targetName + " > complete");

                    return true;
                }
                else
                {
                    string sRet = await response.Content.ReadAsStringAsync();
                    Console.WriteLine(sRet);
                    Console.WriteLine();
                    Console.WriteLine(string.Format("Creation failed: {0}", response.StatusCode));

                    return false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());

                throw;
            }
        }

        /// <summary>
        /// Reads the project resource and returns the Uid field from GetProject_Response. A
        /// non-success status throws before the body is deserialized.
        /// </summary>
        public async Task<string> GetPuid(string domain, string project)
        {
            _logger.Trace($"GetPuid::domain({domain.LogParam()})  project({project.LogParam()})");

            // https://admhelp.microfocus.com/oh/en/15.0-0/GUID-5A2F7BFD-46E6-4EB5-983D-323183861172.html  at the bottom
            // GET http://<alm_host:port>/qcbin/v2/sa/api/domains/DEFAULT/projects/PROJ_NAM

            var response = await _client.GetAsync(_apiUrlAdd + "domains/" + domain + "/projects/" + project);
            string sRet = await response.Content.ReadAsStringAsync();
            response.EnsureSuccessStatusCode();

            GetProject_Response obj = JsonConvert.DeserializeObject<GetProject_Response>(sRet);

            return obj.Project.Uid;

        }

        /// <summary>
        /// Uploads a project file as multipart form data to domains/{domain}/projects/import,
        /// creating an active template on the given database server. Returns true after printing
        /// the response, or false after printing the body and status; exceptions are printed and
        /// rethrown. It returns without waiting for the import to finish.
        /// </summary>
        internal async Task<bool> ImportTemplate(string domainName, string projectName, Interfaces.SApiHelper.IAlmDBInfo dbServer, string tableSpace, string tempTableSpace, int createOptions, string qcpFile)
        {
            _logger.Trace($"ImportTemplate::domainName({domainName.LogParam()})  projectName({projectName.LogParam()})  dbServer({dbServer.LogParam()})  tableSpace({tableSpace.LogParam()})  tempTableSpace({tempTableSpace.LogParam()})  createOptions({createOptions.LogParam()})  qcpFile({qcpFile.LogParam()})");

            MultipartFormDataContent form = new MultipartFormDataContent();
            string qFile = qcpFile;

            // The file is opened before any request, so a missing path throws here. StreamContent
            // then reads the stream as the form is sent.
            FileStream fileStream = File.OpenRead(qFile);
            StreamContent fileContent = new StreamContent(fileStream);
            // The file part goes under the key 'file-name' with the file's name minus its
            // directory; for example, '/data/tmpl.qcp' is sent as 'tmpl.qcp'.
            form.Add(fileContent, "file-name", Path.GetFileName(qFile));
            form.Add(new StringContent(domainName), "domain");
            form.Add(new StringContent(projectName), "name");
            form.Add(new StringContent("true"), "is-active");
            form.Add(new StringContent("true"), "is-template");

            // db-type is sent as the decimal text of the integer behind the AlmDBType value.
            var sDBType = ((int)dbServer.Type).ToString();
            form.Add(new StringContent(sDBType), "db-type");
            form.Add(new StringContent(dbServer.Id.ToString()), "dbServerId");
            form.Add(new StringContent(dbServer.Name), "db-server-name");
            form.Add(new StringContent(dbServer.AdminUser), "db-admin-user");

            form.Add(new StringContent("false"), "is-async-mode");

            /*
             * @param file <b>required</b>
    * @param file-name <b>required</b>
    * @param domain <b>required</b>
    * @param name <b>required</b>
    * @param is-active <b>required</b>
    * @param is-template <b>required</b>
    * @param db-type <b>required</b>
    * @param db-server-name <b>required</b>
    * @param db-admin-user <b>required</b>
    * @param is-async-mode <b>required</b>
    * @param project-template
    * @param tablespace
    * @param temp-tablespace
    * @param is-origin-active
    * @param db-server-Id - use this key when you use a connection with fixed password.
             */

            try
            {
                // Sent relative to the base address under the API prefix; the multipart content
                // type and boundary come from MultipartFormDataContent.
                var response = await _client.PostAsync(_apiUrlAdd + "domains/" + domainName + "/projects/import", form);

                if (response.IsSuccessStatusCode)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    Console.WriteLine("Project imported successfully:");
                    Console.WriteLine(result);
                    Console.WriteLine();

                    // we are saying zero wait but need to take time so we don;t overload alm lock server
                    Console.WriteLine("--->  Need to wait for completion");

                    return true;
                }
                else
                {
                    string sRet = await response.Content.ReadAsStringAsync();
                    Console.WriteLine(sRet);
                    Console.WriteLine();
                    Console.WriteLine(string.Format("Import failed: {0}", response.StatusCode));

                    return false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());

                throw;
            }
        }



        /// <summary>
        /// GETs every site user and maps each one's Name to UserId, along with the email and full
        /// name. The response is parsed with GetAllUsers_Response, the same model IsUserInProject
        /// uses.
        /// </summary>
        internal async Task<List<Data.Model.AlmUserInfo>> GetAllUsers()
        {
            _logger.Trace($"GetAllUsers::");

            var response = await _client.GetAsync(_apiUrlAdd + "site-users");
            response.EnsureSuccessStatusCode();
            string sRet = await response.Content.ReadAsStringAsync();

            GetAllUsers_Response obj = JsonConvert.DeserializeObject<GetAllUsers_Response>(sRet);


            // create the list
            List<Data.Model.AlmUserInfo> users = new List<Data.Model.AlmUserInfo>();

            foreach (var o in obj.UserList.Users)
            {
                users.Add(new Data.Model.AlmUserInfo() { UserId = o.Name, Email = o.Email, UserFullName = o.FullName });
            }


            return users;
        }

        /// <summary>
        /// Removes the listed users from a project with a DELETE that carries a JSON body.
        /// HttpClient.DeleteAsync takes no content, so an HttpRequestMessage is built and sent with
        /// SendAsync. Returns true or throws on a non-success status.
        /// </summary>
        public async Task<bool> RemoveUsers(string domainName, string projectName, string userNames)
        {
            _logger.Trace($"RemoveUsers::domainName({domainName.LogParam()})  projectName({projectName.LogParam()})  userNames({userNames.LogParam()})");
            /*
             * <xml version="1.0" encoding="UTF-8" standalone="yes"?>
                 <UserList>
                 <User>
                 <Name>USERNAME1</Name>
                 </User>
                 <User>
                 <Name>USERNAME2</Name>
                 </User>
                 </UserList>
             */

            RemoveUsers_Request obj = new RemoveUsers_Request();

            // Comma splitting with empty entries dropped, so 'u1,,u2' removes two users. An empty
            // string sends an empty list.
            var arr = userNames.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            foreach (var n in arr)
            {
                // Users sits directly on this request model, not under a UserList as in the add
                // requests.
                obj.Users.Add(new RemoveUsers_User() { Name = n });
            }

            string jsonText = JsonConvert.SerializeObject(obj);
            // This overload sets the content type to application/json with a UTF-8 charset in one
            // step.
            var content = new StringContent(jsonText, Encoding.UTF8, "application/json");
            

            // The URL is made absolute from _baseUrl, so it does not depend on BaseAddress
            // resolution.
            var req = new HttpRequestMessage(HttpMethod.Delete, _baseUrl + _apiUrlAdd + "domains/" + domainName + "/projects/" + projectName + "/users");
            req.Content = content;

            var response = await _client.SendAsync(req);
            var txt = await response.Content.ReadAsStringAsync();
            response.EnsureSuccessStatusCode();

            return true;

        }

        /// <summary>
        /// Finds the link whose target is the given project and returns its source, the template,
        /// as a DomainProject labelled 'Standard'. Only the first link is used, and a response with
        /// no link list or no links ends in NullReferenceException.
        /// </summary>
        internal async Task<Interfaces.SApiHelper.IDomainProject> GetTemplateForProject(string domainName, string projectName)
        {
            _logger.Trace($"GetTemplateForProject::domainName({domainName.LogParam()})  projectName({projectName.LogParam()})");

            // v2/sa/api/project-links?query={target-domain[<target_domain_value>];target-project[<target_project_value>]}

            var query = "{target-domain[" + domainName + "];target-project[" + projectName + "]}";

            var response = await _client.GetAsync(_apiUrlAdd + "project-links?query=" + System.Web.HttpUtility.UrlEncode(query));
            string sRet = await response.Content.ReadAsStringAsync();
            response.EnsureSuccessStatusCode();

            LinkedProject_Response obj = JsonConvert.DeserializeObject<LinkedProject_Response>(sRet);

            ProjectLink projLink = obj.ProjectLinkList.ProjectLinks.FirstOrDefault();

            Data.Model.SApiHelper.DomainProject dp = new Data.Model.SApiHelper.DomainProject() { Domain = projLink.SourceDomain, Project = projLink.SourceProject, Type = "Standard" };

            return dp;
        }

        #endregion

        #region Verify Logon Creds
        /// <summary>
        /// Checks a user name and password against the server at almUrl on a new HttpClient with
        /// its own cookie container. It uses no instance state, so it works without InitConn or any
        /// RestSApi object. Returns true on success and throws HttpRequestException otherwise.
        /// </summary>
        internal static async Task<bool> VerifyCreds(string almUrl, string uid, string pwd)
        {
            // The password is written to the trace as *** so it does not appear in the log.
            _logger.Trace($"VerifyCreds::almUrl({almUrl.LogParam()})  uid({uid.LogParam()})  pwd(***)");

            var baseUrl = almUrl;
            var baseUri = new Uri(baseUrl);

            var _cookieContainer = new CookieContainer();
            HttpClientHandler handler = new HttpClientHandler() { CookieContainer = _cookieContainer, UseCookies = true };
            var client = new HttpClient(handler);

            baseUri = new Uri(baseUrl);
            client.BaseAddress = baseUri;

            string jsonData = "{\"alm-authentication\": {\"user\": \"" + uid + "\",\"password\": \"" + pwd + "\"}}";
            var content = new StringContent(jsonData);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            var response = await client.PostAsync("authentication-point/alm-authenticate", content);
            string respStr = await response.Content.ReadAsStringAsync();

            response.EnsureSuccessStatusCode();

            return true;
        }


        #endregion

        // DELETE /qcbin/v2/sa/api/domains/{domain}/projects/{project}
        public async Task<bool> DeleteProject(string domainName, string projectName)
        {
            _logger.Trace($"DeleteProject::domainName({domainName.LogParam()})  projectName({projectName.LogParam()})");

            // DELETE on the project resource under the API prefix; returns true or throws on a
            // non-success status.
            var resp = await _client.DeleteAsync(_apiUrlAdd + "domains/" + domainName + "/projects/" + projectName);

            resp.EnsureSuccessStatusCode();

            return true;
        }
    }
}
