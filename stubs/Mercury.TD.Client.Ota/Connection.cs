// Stand-in for the ALM client API (OTA): the connection. It logs a site user in, connects to one
// project of the in-memory site (AlmSite.Current) and hands out its factories, settings,
// customization and commands; site parameters are read through its indexer and mails are recorded.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Mercury.TD.Client.Ota.QC9
{
    public class TDConnection : ITDConnection11
    {
        AlmSite _site;
        AlmUser _user;
        AlmProject _project;
        readonly Dictionary<(Row, Type), Entity> _cache = new Dictionary<(Row, Type), Entity>();

        internal AlmProject Project => _project ?? throw new COMException("Not connected to a project");
        /// <summary>The in-memory project this connection is connected to (for examples and tests).</summary>
        public AlmProject AlmProject => _project;

        public void InitConnectionEx(string ServerName) { _site = AlmSite.Current; _site.ServerUrl = ServerName; }
        public bool Connected => _site != null;
        public string ServerURL => _site?.ServerUrl ?? "";

        public void Login(string UserName, string Password)
        {
            if (_site == null) throw new COMException("Connection is not initialized");
            if (!_site.Users.TryGetValue(UserName ?? "", out var u) || (u.Password ?? "") != (Password ?? ""))
                throw new COMException("Failed to Login: invalid user name or password");
            _user = u; LoginSessionId = _site.NextSession();
        }

        public void Connect(string DomainName, string ProjectName)
        {
            if (_user == null) throw new COMException("Not logged in");
            var p = _site.FindProject(DomainName, ProjectName);
            if (p == null || !p.Active) throw new COMException("Failed to connect to project " + DomainName + "/" + ProjectName);
            if (!p.ProjectUsers.Any(x => AlmSite.Eq(x, _user.Name))) throw new COMException("User " + _user.Name + " is not a member of project " + ProjectName);
            _project = p; ProjectSessionId = _site.NextSession(); _cache.Clear();
            if (!_site.Connections.Contains(this)) _site.Connections.Add(this);
        }

        public void Disconnect()
        {
            if (_project != null) _project.Rows("LOCKS").RemoveAll(l => Kinds.Same(l.Get("LK_SESSION_ID"), ProjectSessionId));
            _project = null; _cache.Clear(); _site?.Connections.Remove(this);
        }

        public void Logout() { if (_project != null) Disconnect(); _user = null; }
        public void ReleaseConnection() { Logout(); _site = null; }
        public bool LoggedIn => _user != null;
        public bool ProjectConnected => _project != null;
        public string UserName => _user?.Name ?? "";
        public string Password => _user?.Password ?? "";
        public string DomainName => _project?.Domain ?? "";
        public string ProjectName => _project?.Name ?? "";
        public int ProjectSessionId { get; private set; }
        public int LoginSessionId { get; private set; }
        public DateTime ServerTime => DateTime.Now;
        public bool IgnoreHtmlFormat { get; set; }

        /// <summary>Site parameters; an unset one reads as "".</summary>
        [IndexerName("TDParams")]
        public string this[string Request] => _site != null && _site.Parameters.TryGetValue(Request, out var v) ? v : "";

        public List VisibleDomains => new List(_site.Projects.Where(Visible).Select(p => p.Domain).Distinct(StringComparer.OrdinalIgnoreCase));
        public Indexer<string, List> VisibleProjects => new Indexer<string, List>(get_VisibleProjects, null);
        public List get_VisibleProjects(string DomainName) => new List(_site.Projects.Where(p => Visible(p) && AlmSite.Eq(p.Domain, DomainName)).Select(p => p.Name));
        public List GetAllVisibleProjectDescriptors() => new List(_site.Projects.Where(Visible).Select(p => new ProjectDescriptor(p)));
        bool Visible(AlmProject p) => p.Active && _user != null && p.ProjectUsers.Any(x => AlmSite.Eq(x, _user.Name));
        public bool get_ModuleVisible(int ModuleID)
        {
            var groups = Project.Groups.Where(g => g.Users.Contains(UserName)).ToList();
            return groups.Count == 0 || groups.Any(g => QC9.Customization.Perm(Project, "MODULE|" + ModuleID + "|" + g.Id, true));
        }

        public dynamic ReqFactory => new ReqFactory(this);
        public dynamic TestFactory => new TestFactory(this, null);
        public dynamic TestSetFactory => new TestSetFactory(this, null);
        public dynamic TSTestFactory => new TSTestFactory(this, null);
        public dynamic RunFactory => new RunFactory(this, null);
        public dynamic BugFactory => new BugFactory(this);
        public dynamic ComponentFactory => new ComponentFactory(this, null);
        public dynamic ComponentFolderFactory => new ComponentFolderFactory(this, null);
        public dynamic QCResourceFactory => new QCResourceFactory(this, null);
        public dynamic QCResourceFolderFactory => new QCResourceFolderFactory(this, null);
        public dynamic TestFolderFactory => new TestFolderFactory(this, null);
        public dynamic TestLabFolderFactory => new TestLabFolderFactory(this, null);
        public dynamic TestConfigFactory => new TestConfigFactory(this, null);
        public dynamic ReleaseFactory => new ReleaseFactory(this, null);
        public dynamic CycleFactory => new CycleFactory(this, null);
        public dynamic ReleaseFolderFactory => new ReleaseFolderFactory(this, null);
        public dynamic UserAssetFactory => new UserAssetFactory(this);
        public dynamic AuditRecordFactory => new AuditRecordFactory(this);
        public dynamic TreeManager => new TreeManager(this, "ALL_LISTS", typeof(SubjectNode));
        public dynamic TestSetTreeManager => new TestSetTreeManager(this);
        public dynamic Command => new Command(this);
        public dynamic Customization => new Customization(this);
        public dynamic CommonSettings => new Settings(this, true);
        public dynamic ProjectProperties => new ProjectProperties(Project);
        public dynamic TemplateManager => new TemplateManager(Project);
        public dynamic GetCommonFavoriteFolderFactory() => new Factory(this, "FAVORITE_FOLDERS", null);

        public void SendFramedMail(string SendTo, string SendFrom = "", string Subject = "", string Message = "", object attachArray = null) =>
            Project.Mails.Add(new SentMail { To = SendTo, From = string.IsNullOrEmpty(SendFrom) ? UserName : SendFrom, Subject = Subject, Body = Message, Attachments = attachArray });

        // ---- helpers of the stand-in ----

        /// <summary>The single object of the given class for this row.</summary>
        internal Entity Wrap(Type t, Row r, string table = null)
        {
            if (r == null) return null;
            if (t == typeof(Test) && r.Str("TS_TYPE") == "BUSINESS-PROCESS") t = typeof(BusinessProcess);
            if (!_cache.TryGetValue((r, t), out var e)) _cache[(r, t)] = e = ((Entity)Activator.CreateInstance(t)).Init(this, table, r);
            return e;
        }

        internal Entity Wrap(string table, Row r) => Wrap(Kinds.Of(table)?.Type ?? typeof(Entity), r, table);

        /// <summary>The row of an item made by AddItem(null) on this connection and not posted yet, by its ID.</summary>
        internal Row VirtualRow(string table, object id) => _cache.Values.FirstOrDefault(e => e.Virtual && AlmSite.Eq(e.Table, table) && Kinds.Same(e.ID, id))?.Row;

        internal Row Audit(string action, string entityType, string entityId, string description) =>
            Project.AddRow("AUDIT_LOG", new Row { ["AU_ACTION"] = action, ["AU_ENTITY_TYPE"] = entityType, ["AU_ENTITY_ID"] = entityId, ["AU_USER"] = UserName,
                ["AU_TIME"] = DateTime.Now, ["AU_DESCRIPTION"] = description, ["AU_SESSION_ID"] = ProjectSessionId });

        /// <summary>Path of the folder (or parent requirement) that holds the row, or null.</summary>
        internal string ContainerPath(string table, Row r)
        {
            var k = Kinds.Of(table);
            if (k?.Parent == null) return null;
            string parentTable = Parents.TryGetValue(table, out var pt) ? pt : table;
            var parent = Project.Find(parentTable, r.Get(k.Parent));
            return parent == null ? null : (Wrap(parentTable, parent) as TreeEntity)?.Path;
        }

        static readonly Dictionary<string, string> Parents = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["TEST"] = "ALL_LISTS", ["CYCLE"] = "CYCL_FOLD", ["COMPONENT"] = "COMPONENT_FOLDER", ["RESOURCES"] = "RESOURCE_FOLDERS",
            ["RELEASES"] = "RELEASE_FOLDERS", ["DESSTEPS"] = "TEST", ["TESTCYCL"] = "CYCLE",
        };
    }

    public class ProjectDescriptor
    {
        internal ProjectDescriptor(AlmProject p) { DomainName = p.Domain; Name = p.Name; UId = p.Uid; Type = p.IsTemplate ? "Template" : "Project"; }
        public string DomainName { get; }
        public string Name { get; }
        public string UId { get; }
        public string PUID => UId;
        public string Type { get; internal set; }
    }

    /// <summary>Project properties: VCS tells whether version control is on ("Y"/"N").</summary>
    public class ProjectProperties
    {
        readonly AlmProject _p;
        internal ProjectProperties(AlmProject p) { _p = p; }
        public dynamic this[object Name] => AlmSite.Eq(Name?.ToString(), "VCS") ? (_p.VersionControl ? "Y" : "N") : "";
    }

    /// <summary>Template links: Item[domain, project] is 0 for a project linked to this template, else 2.</summary>
    public class TemplateManager
    {
        readonly AlmProject _p;
        internal TemplateManager(AlmProject p) { _p = p; }
        public int this[string Domain, string Project] => _p.LinkedProjects.Any(l => AlmSite.Eq(l.Domain, Domain) && AlmSite.Eq(l.Name, Project)) ? 0 : 2;
        public Indexer<string, string, int> EnforcePolicy => new Indexer<string, string, int>(get_EnforcePolicy);
        public int get_EnforcePolicy(string Domain, string Project) => this[Domain, Project] == 0 ? 1 : 0;
    }

    /// <summary>CommonSettings or UserSettings: named values in categories, written on Post.</summary>
    public class Settings : ISettings2
    {
        readonly TDConnection _c; readonly bool _common;
        string _category; Dictionary<string, string> _values;
        internal Settings(TDConnection c, bool common) { _c = c; _common = common; }
        Dictionary<string, Dictionary<string, string>> Store => _c.Project.SettingsOf(_c.UserName, _common);

        public void Open(string Category)
        {
            _category = Category;
            _values = Store.TryGetValue(Category, out var v) ? new Dictionary<string, string>(v, StringComparer.OrdinalIgnoreCase) : new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        [IndexerName("Value")]
        public string this[string Name]
        {
            get => _values != null && _values.TryGetValue(Name, out var v) ? v : null;
            set { if (_values == null) throw new COMException("No settings category is open"); _values[Name] = value; }
        }

        public void Post() { if (_category != null) Store[_category] = new Dictionary<string, string>(_values, StringComparer.OrdinalIgnoreCase); }
        public void Close() { _category = null; _values = null; }
        public void Refresh(string Category) { if (AlmSite.Eq(Category, _category)) Open(Category); }
        public void DeleteCategory(string Category) { Store.Remove(Category); if (AlmSite.Eq(Category, _category)) _values.Clear(); }
        public List EnumItems => new List(_values?.Keys.Cast<object>() ?? Enumerable.Empty<object>());
    }
}
