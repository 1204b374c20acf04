// Stand-in for the ALM client API (OTA): the ALM server side, kept in memory. A site holds site
// parameters, users and projects; a project holds its database as tables of rows keyed by ALM
// column name (REQ, TEST, CYCLE, LOCKS, AUDIT_LOG, SYSTEM_FIELD ...), its settings, customization
// and the mails sent from it. Attachment files live in a temporary folder per project.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Mercury.TD.Client.Ota.QC9
{
    /// <summary>One database row: values by column name, case-insensitive.</summary>
    public class Row : Dictionary<string, object>
    {
        public Row() : base(StringComparer.OrdinalIgnoreCase) { }
        public Row(IDictionary<string, object> values) : base(StringComparer.OrdinalIgnoreCase)
        {
            foreach (var kv in values) this[kv.Key] = kv.Value is long l && l >= int.MinValue && l <= int.MaxValue ? (int)l : kv.Value;
        }
        public object Get(string column) => TryGetValue(column, out var v) ? v : null;
        public string Str(string column) => Get(column)?.ToString() ?? "";
    }

    public class AlmUser
    {
        public string Name, FullName, Email, Password = "";
        public bool IsSiteAdmin;
    }

    public class AlmGroup
    {
        public int Id; public string Name; public readonly HashSet<string> Users = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    }

    public class SentMail
    {
        public string To, From, Cc, Subject, Body; public object Attachments; public DateTime Time = DateTime.Now;
    }

    /// <summary>The ALM server: site parameters, users, domains and projects.</summary>
    public class AlmSite
    {
        public static AlmSite Current = new AlmSite();
        public readonly Dictionary<string, string> Parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<string, AlmUser> Users = new Dictionary<string, AlmUser>(StringComparer.OrdinalIgnoreCase);
        public readonly List<AlmProject> Projects = new List<AlmProject>();
        public readonly List<string> Domains = new List<string>();
        public readonly List<TDConnection> Connections = new List<TDConnection>();
        public string ServerUrl = "http://127.0.0.1:8080/qcbin";
        int _session;
        internal int NextSession() => ++_session;

        public AlmProject FindProject(string domain, string project) =>
            Projects.FirstOrDefault(p => Eq(p.Domain, domain) && Eq(p.Name, project));

        public AlmUser AddUser(string name, string password = "", string fullName = null, string email = null)
        {
            if (!Users.TryGetValue(name, out var u)) Users[name] = u = new AlmUser { Name = name };
            u.Password = password ?? ""; u.FullName = fullName ?? name; u.Email = email ?? name + "@localhost";
            return u;
        }

        public AlmProject AddProject(string domain, string project)
        {
            var p = FindProject(domain, project);
            if (p != null) return p;
            if (!Domains.Any(d => Eq(d, domain))) Domains.Add(domain);
            Projects.Add(p = new AlmProject(this, domain, project));
            return p;
        }

        internal static bool Eq(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>One ALM project: its tables, settings, customization and mails.</summary>
    public partial class AlmProject
    {
        public readonly AlmSite Site;
        public string Domain, Name;
        public bool Active = true;
        public bool VersionControl;
        public bool IsTemplate;
        public readonly string Uid = Guid.NewGuid().ToString();
        readonly Dictionary<string, List<Row>> _tables = new Dictionary<string, List<Row>>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, int> _ids = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<string, Dictionary<string, string>> CommonSettings = NewCategories();
        public readonly Dictionary<string, Dictionary<string, Dictionary<string, string>>> UserSettings =
            new Dictionary<string, Dictionary<string, Dictionary<string, string>>>(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<string, CustomizationList> Lists = new Dictionary<string, CustomizationList>(StringComparer.OrdinalIgnoreCase);
        public readonly List<AlmGroup> Groups = new List<AlmGroup>();
        public readonly List<string> ProjectUsers = new List<string>();
        public readonly List<SentMail> Mails = new List<SentMail>();
        public readonly List<AlmProject> LinkedProjects = new List<AlmProject>();
        /// <summary>Permissions and group settings by key ("ADD|table|group", "ACTION|name|group", "MODULE|id|group" ...).</summary>
        public readonly Dictionary<string, object> Permissions = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        public readonly string Folder;

        public AlmProject(AlmSite site, string domain, string name)
        {
            Site = site; Domain = domain; Name = name;
            Folder = Path.Combine(Path.GetTempPath(), "ota-standin", domain + "_" + name + "_" + Uid.Substring(0, 8));
            Directory.CreateDirectory(AttachFolder);
            foreach (var g in new[] { "TDAdmin", "Project Manager", "QATester", "Developer", "Viewer" }) Group(g);
            AddRow("REQ", new Row { ["RQ_REQ_ID"] = 0, ["RQ_REQ_NAME"] = "Requirements", ["RQ_FATHER_ID"] = -1, ["RQ_TYPE_ID"] = "Folder", ["RQ_REQ_PATH"] = "" });
            AddRow("ALL_LISTS", new Row { ["AL_ITEM_ID"] = 2, ["AL_DESCRIPTION"] = "Subject", ["AL_FATHER_ID"] = 0 });
            AddRow("CYCL_FOLD", new Row { ["CF_ITEM_ID"] = 0, ["CF_ITEM_NAME"] = "Root", ["CF_FATHER_ID"] = -1 });
            AddRow("COMPONENT_FOLDER", new Row { ["FC_ID"] = 1, ["FC_NAME"] = "Components", ["FC_FATHER_ID"] = 0 });
            AddRow("RESOURCE_FOLDERS", new Row { ["RFO_ID"] = 1, ["RFO_NAME"] = "Resources", ["RFO_PARENT_ID"] = 0 });
            AddRow("RELEASE_FOLDERS", new Row { ["RF_ID"] = 1, ["RF_NAME"] = "Releases", ["RF_PARENT_ID"] = 0 });
            foreach (var t in new[] { "Folder", "Functional", "Business", "Testing", "Undefined" }) AddRow("REQ_TYPE", new Row { ["TPR_NAME"] = t, ["TPR_HAS_DIRECT_COVERAGE"] = t == "Folder" ? "N" : "Y", ["TPR_RISK_ANALYSIS_TYPE"] = 0 });
            Customization.SeedFields(this);
        }

        public string AttachFolder => Path.Combine(Folder, "attach");

        static Dictionary<string, Dictionary<string, string>> NewCategories() =>
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        internal Dictionary<string, Dictionary<string, string>> SettingsOf(string user, bool common)
        {
            if (common) return CommonSettings;
            if (!UserSettings.TryGetValue(user ?? "", out var s)) UserSettings[user ?? ""] = s = NewCategories();
            return s;
        }

        public List<Row> Rows(string table)
        {
            if (!_tables.TryGetValue(table, out var rows)) _tables[table] = rows = new List<Row>();
            return rows;
        }

        public IEnumerable<string> TableNames => _tables.Keys;

        /// <summary>Adds a row; its ID column (first column named *_ID) gets the next number when unset.</summary>
        public Row AddRow(string table, Row row, string idColumn = null)
        {
            idColumn = idColumn ?? Kinds.IdColumn(table);
            if (idColumn != null)
            {
                _ids.TryGetValue(table, out var last);
                if (row.Get(idColumn) == null) row[idColumn] = last = Math.Max(last, Rows(table).Select(r => Kinds.ToInt(r.Get(idColumn))).DefaultIfEmpty(0).Max()) + 1;
                else last = Math.Max(last, Kinds.ToInt(row[idColumn]));
                _ids[table] = last;
            }
            Rows(table).Add(row);
            return row;
        }

        public Row Find(string table, object id)
        {
            var col = Kinds.IdColumn(table); var key = Kinds.ToInt(id);
            return Rows(table).FirstOrDefault(r => Kinds.ToInt(r.Get(col)) == key);
        }

        // ---- seeding helpers for examples and tests ----

        public AlmProject AddUser(string user, params string[] groups)
        {
            if (!Site.Users.ContainsKey(user)) Site.AddUser(user);
            if (!ProjectUsers.Any(u => AlmSite.Eq(u, user))) ProjectUsers.Add(user);
            foreach (var g in groups) Group(g).Users.Add(user);
            return this;
        }

        public AlmGroup Group(string name)
        {
            var g = Groups.FirstOrDefault(x => AlmSite.Eq(x.Name, name));
            if (g == null) Groups.Add(g = new AlmGroup { Id = Groups.Select(x => x.Id).DefaultIfEmpty(0).Max() + 1, Name = name });
            return g;
        }

        public AlmProject SetCommonSetting(string category, string name, string value)
        {
            if (!CommonSettings.TryGetValue(category, out var c)) CommonSettings[category] = c = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            c[name] = value;
            return this;
        }

        /// <summary>Adds a user field (or changes a system one) to the customization of a table.</summary>
        public Row AddField(string table, string column, string label, string type = "char", string list = null, bool required = false, string editStyle = null)
        {
            var f = Rows("SYSTEM_FIELD").FirstOrDefault(r => AlmSite.Eq(r.Str("SF_TABLE_NAME"), table) && AlmSite.Eq(r.Str("SF_COLUMN_NAME"), column));
            if (f == null) f = AddRow("SYSTEM_FIELD", Customization.NewFieldRow(table, column, label, type));
            f["SF_USER_LABEL"] = label; f["SF_COLUMN_TYPE"] = type; f["SF_IS_REQUIRED"] = required ? "Y" : "N";
            if (list != null) { AddList(list); f["SF_ROOT_ID"] = list; f["SF_EDIT_STYLE"] = "ListCombo"; }
            if (editStyle != null) f["SF_EDIT_STYLE"] = editStyle;
            return f;
        }

        public CustomizationList AddList(string name, params string[] items)
        {
            if (!Lists.TryGetValue(name, out var l)) Lists[name] = l = new CustomizationList(name);
            foreach (var i in items) l.RootNode.AddChild(i);
            return l;
        }
    }

    /// <summary>A short way for examples and tests to make a site with one project and a logged-in connection.</summary>
    public static class OtaSeed
    {
        /// <summary>
        /// Makes a fresh site (AlmSite.Current) holding domain/project with the user in TDAdmin, sets the
        /// site parameters, the CommonSettings values (category → name → value) and returns a connection
        /// that is logged in and connected to the project.
        /// </summary>
        public static TDConnection CreateConnection(string domain = "DEFAULT", string project = "Demo", string user = "alex_alm",
            IDictionary<string, string> siteParameters = null, IDictionary<string, IDictionary<string, string>> commonSettings = null,
            string password = "")
        {
            var site = AlmSite.Current = new AlmSite();
            site.AddUser(user, password);
            var p = site.AddProject(domain, project).AddUser(user, "TDAdmin");
            foreach (var kv in siteParameters ?? new Dictionary<string, string>()) site.Parameters[kv.Key] = kv.Value;
            foreach (var c in commonSettings ?? new Dictionary<string, IDictionary<string, string>>())
                foreach (var kv in c.Value) p.SetCommonSetting(c.Key, kv.Key, kv.Value);
            var conn = new TDConnection();
            conn.InitConnectionEx(site.ServerUrl);
            conn.Login(user, password);
            conn.Connect(domain, project);
            return conn;
        }
    }
}
