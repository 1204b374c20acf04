// Stand-in for the ALM site-administration API (SAapi): works on the in-memory site
// (AlmSite.Current): its domains, projects, users, connections and site parameters. Queries answer
// with the XML documents the API gives (TDXItem elements with upper-case column names).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json;

namespace Mercury.TD.Client.Ota.QC9
{
    public interface SAapi
    {
        void Login(string ServerURL, string UserName, string Password);
        void Logout();
    }

    public class SAapiClass : SAapi
    {
        AlmSite _site;

        public void Login(string ServerURL, string UserName, string Password)
        {
            var site = AlmSite.Current;
            if (UserName == null || !site.Users.TryGetValue(UserName, out var u) || (u.Password ?? "") != (Password ?? "") || !u.IsSiteAdmin)
                throw new System.Runtime.InteropServices.COMException("Site administrator login failed for " + UserName);
            _site = site;
        }

        public void Logout() => _site = null;

        AlmSite Site => _site ?? throw new System.Runtime.InteropServices.COMException("Not logged in to site administration");
        AlmProject Project(string domain, string project) => Site.FindProject(domain, project) ?? throw new System.Runtime.InteropServices.COMException("Project " + domain + "/" + project + " not found");
        static string Items(string root, IEnumerable<XElement> items) => new XElement(root, items).ToString();
        static XElement Item(params (string name, object value)[] values) => new XElement("TDXItem", values.Select(v => new XElement(v.name, v.value ?? "")));
        static string[] Names(string list) => (list ?? "").Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToArray();
        static string YN(bool b) => b ? "Y" : "N";
        static XElement ProjectElement(AlmProject p, string name = "Project") => new XElement(name, new XElement("DOMAIN_NAME", p.Domain), new XElement("PROJECT_NAME", p.Name),
            new XElement("PR_IS_ACTIVE", YN(p.Active)), new XElement("IS_TEMPLATE", YN(p.IsTemplate)), new XElement("PROJECT_UID", p.Uid), new XElement("VC_ENABLED", YN(p.VersionControl)));

        public void ActivateProject(string DomainName, string ProjectName) => Project(DomainName, ProjectName).Active = true;
        public void DeactivateProject(string DomainName, string ProjectName) { DisconnectProject(DomainName, ProjectName); Project(DomainName, ProjectName).Active = false; }
        public void EnableVersionControl(string DomainName, string ProjectName) => Project(DomainName, ProjectName).VersionControl = true;
        public void DisableVersionControl(string DomainName, string ProjectName) => Project(DomainName, ProjectName).VersionControl = false;

        public void DisconnectProject(string DomainName, string ProjectName)
        {
            foreach (var c in Site.Connections.Where(c => c.AlmProject == Project(DomainName, ProjectName)).ToList()) c.Disconnect();
        }

        public string GetProject(string DomainName, string ProjectName) => ProjectElement(Project(DomainName, ProjectName)).ToString();
        public string GetAllProjects(string Filter) => Items("GetAllProjects", Site.Projects.Select(p => ProjectElement(p)));
        public string GetAllDomainProjects(string DomainName) => Items("GetAllDomainProjects", Site.Projects.Where(p => AlmSite.Eq(p.Domain, DomainName)).Select(p => ProjectElement(p, "TDXItem")));
        public string GetAllDomains() => Items("GetAllDomains", Site.Domains.Select(d => Item(("DOMAIN_NAME", d))));
        public string GetAllUsers() => Items("GetAllUsers", Site.Users.Values.Select(u => Item(("USER_NAME", u.Name), ("FULL_NAME", u.FullName), ("EMAIL", u.Email))));
        public string GetUsersInProject(string DomainName, string ProjectName) =>
            Items("GetUsersInProject", Project(DomainName, ProjectName).ProjectUsers.Select(u => Item(("USER_NAME", u))));
        public string GetRolesOfUser(string UserName) =>
            Items("GetRolesOfUser", Site.Users.TryGetValue(UserName, out var u) && u.IsSiteAdmin ? new[] { Item(("RT_ROLE_NAME", "SiteAdministrators")) } : new XElement[0]);
        public string GetConnections() => Items("GetConnections", Site.Connections.Select(c => Item(("PROJECT_SESSION_ID", c.ProjectSessionId), ("LOGIN_SESSION_ID", c.LoginSessionId),
            ("HOSTNAME", "127.0.0.1"), ("USERNAME", c.UserName), ("DOMAIN", c.DomainName), ("PROJECT", c.ProjectName), ("CLIENTTYPE", "OTA"), ("LASTACTION", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")))));
        public string GetAllDBServers() => Items("GetAllDBServers", new[] { Item(("DBSERVER_ID", 1), ("DBSERVER_NAME", "localhost"), ("DB_TYPE", 2), ("DB_CONNSTR_FORMAT", "localhost"),
            ("DB_NATIVE_AUTHENTICATION", "N"), ("DB_ADMIN_USER", "sa"), ("DB_ADMIN_PASSWORD", "")) });
        public string GetTablespaceInfo(string ConnStr, string AdminUser, string AdminPassword) => Items("GetTablespaceInfo", new XElement[0]);
        public string GetSiteSingleParam(string ParamName, int IsAdmin = 0) =>
            Items("GetSiteSingleParam", Site.Parameters.TryGetValue(ParamName, out var v) ? new[] { new XElement("PARAM_VALUE", v) } : new XElement[0]);
        public string GetLinkedProjects(string DomainName, string ProjectName, string LinkType) =>
            Items("GetLinkedProjects", Project(DomainName, ProjectName).LinkedProjects.Select(p => Item(("DOMAIN_NAME", p.Domain), ("PROJECT_NAME", p.Name), ("PROJECT_TYPE", LinkType))));

        public void LinkProjects(string TemplateDomain, string TemplateName, string DomainName, string ProjectName, string LinkType)
        {
            var t = Project(TemplateDomain, TemplateName); var p = Project(DomainName, ProjectName);
            t.IsTemplate = true;
            if (!t.LinkedProjects.Contains(p)) t.LinkedProjects.Add(p);
        }

        public void AddUsersToProject(string DomainName, string ProjectName, string UserNames) { foreach (var u in Names(UserNames)) Project(DomainName, ProjectName).AddUser(u); }
        public void RemoveUsersFromProject(string DomainName, string ProjectName, string UserNames) { foreach (var u in Names(UserNames)) new CustomizationUsers(Project(DomainName, ProjectName)).RemoveUser(u); }
        public void AddUsersToGroup(string DomainName, string ProjectName, string GroupName, string UserNames) { foreach (var u in Names(UserNames)) Project(DomainName, ProjectName).AddUser(u, GroupName); }

        /// <summary>Runs the SQL on the project's tables and gives the number of rows it touched.</summary>
        public string RunQuery(string DomainName, string ProjectName, string Query, int MaxRows = -1, int Reserved = 0)
        {
            var q = new Sql(Project(DomainName, ProjectName), Query);
            var rs = q.Run();
            return (rs.RecordCount + q.Affected).ToString();
        }

        public void DeleteProject(string DomainName, string ProjectName, string DBUser = "", string DBPassword = "")
        {
            var p = Project(DomainName, ProjectName);
            DisconnectProject(DomainName, ProjectName);
            Site.Projects.Remove(p);
            foreach (var t in Site.Projects) t.LinkedProjects.Remove(p);
        }

        /// <summary>Writes the project (tables, settings, users, groups, lists) to a file.</summary>
        public void ExportProject(string DomainName, string ProjectName, string FileName) =>
            File.WriteAllText(FileName.Replace('\\', Path.DirectorySeparatorChar), Project(DomainName, ProjectName).Snapshot());

        public void ImportProjectEx(string DomainName, string ProjectName, int DBType, string DBServerName, string DBUser, string DBPassword,
            string TableSpace, string TempTableSpace, int Reserved1, int Reserved2, int Flags, bool IsTemplate, string FileName)
        {
            if (Site.FindProject(DomainName, ProjectName) != null) throw new System.Runtime.InteropServices.COMException("Project " + ProjectName + " already exists");
            Site.AddProject(DomainName, ProjectName).Restore(File.ReadAllText(FileName.Replace('\\', Path.DirectorySeparatorChar)));
        }

        /// <summary>A new project holding a copy of the source project; null when it can't be made.</summary>
        public string CreateProjectCopy2(string DomainName, string ProjectName, bool IsTemplate, string ProjectType, int DBType, string SourceDomain, string SourceProject,
            string DBServerName, string DBUser, string DBPassword, string TableSpace, string TempTableSpace, int CopyOptions = 0, int CreateOptions = 0)
        {
            var src = Site.FindProject(SourceDomain, SourceProject);
            if (src == null || Site.FindProject(DomainName, ProjectName) != null) return null;
            var p = Site.AddProject(DomainName, ProjectName);
            p.Restore(src.Snapshot());
            p.IsTemplate = IsTemplate;
            return p.Uid;
        }
    }

    public partial class AlmProject
    {
        class Snap
        {
            public Dictionary<string, List<Dictionary<string, object>>> Tables;
            public Dictionary<string, Dictionary<string, string>> Settings;
            public List<string> Users;
            public Dictionary<string, List<string>> Groups;
            public Dictionary<string, List<string>> Lists;
            public bool VersionControl;
        }

        internal string Snapshot() => JsonConvert.SerializeObject(new Snap
        {
            Tables = TableNames.ToDictionary(t => t, t => Rows(t).Select(r => r.ToDictionary(kv => kv.Key, kv => kv.Value is Row || kv.Value is Dictionary<string, bool> ? null : kv.Value)).ToList()),
            Settings = CommonSettings, Users = ProjectUsers, Groups = Groups.ToDictionary(g => g.Name, g => g.Users.ToList()),
            Lists = Lists.ToDictionary(l => l.Key, l => Paths(l.Value.RootNode, "").ToList()), VersionControl = VersionControl,
        });

        static IEnumerable<string> Paths(CustomizationListNode n, string prefix) =>
            n.Children.Cast<CustomizationListNode>().SelectMany(c => new[] { prefix + c.Name }.Concat(Paths(c, prefix + c.Name + "\\")));

        internal void Restore(string json)
        {
            var s = JsonConvert.DeserializeObject<Snap>(json);
            foreach (var t in TableNames.ToList()) Rows(t).Clear();
            foreach (var t in s.Tables) foreach (var r in t.Value) AddRow(t.Key, new Row(r));
            foreach (var c in s.Settings) CommonSettings[c.Key] = new Dictionary<string, string>(c.Value, StringComparer.OrdinalIgnoreCase);
            foreach (var u in s.Users) AddUser(u);
            foreach (var g in s.Groups) foreach (var u in g.Value) Group(g.Key).Users.Add(u);
            Lists.Clear();
            foreach (var l in s.Lists)
            {
                var list = AddList(l.Key);
                foreach (var path in l.Value) path.Split('\\').Aggregate(list.RootNode, (node, name) => node.AddChild(name));
            }
            VersionControl = s.VersionControl;
        }
    }
}
