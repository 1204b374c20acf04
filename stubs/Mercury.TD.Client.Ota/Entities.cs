// Stand-in for the ALM client API (OTA): the entities. Every entity wraps one row of its table and
// keeps its fields by ALM column name; indexer writes wait in the object until Post, which stores
// them (and writes AUDIT_LOG rows for fields marked for history). Locks are LOCKS rows, attachments
// CROS_REF rows with their files, links LINK rows, coverage REQ_COVER rows, traces REQ_TRACE rows.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace Mercury.TD.Client.Ota.QC9
{
    /// <summary>Table, ID, name and parent columns of each entity class.</summary>
    internal static class Kinds
    {
        internal class K { public Type Type; public string Table, Id, Name, Parent; }
        static readonly List<K> All = new List<K>();
        static void Add(Type t, string table, string id, string name, string parent) =>
            All.Add(new K { Type = t, Table = table, Id = id, Name = name, Parent = parent });

        static Kinds()
        {
            Add(typeof(Req), "REQ", "RQ_REQ_ID", "RQ_REQ_NAME", "RQ_FATHER_ID");
            Add(typeof(Test), "TEST", "TS_TEST_ID", "TS_NAME", "TS_SUBJECT");
            Add(typeof(BusinessProcess), "TEST", "TS_TEST_ID", "TS_NAME", "TS_SUBJECT");
            Add(typeof(DesignStep), "DESSTEPS", "DS_ID", "DS_STEP_NAME", "DS_TEST_ID");
            Add(typeof(TestConfig), "TEST_CONFIGS", "TSC_ID", "TSC_NAME", "TSC_TEST_ID");
            Add(typeof(TestParameter), "TEST_PARAMS", "TP_ID", "TP_NAME", "TP_TEST_ID");
            Add(typeof(TestFolder), "ALL_LISTS", "AL_ITEM_ID", "AL_DESCRIPTION", "AL_FATHER_ID");
            Add(typeof(SubjectNode), "ALL_LISTS", "AL_ITEM_ID", "AL_DESCRIPTION", "AL_FATHER_ID");
            Add(typeof(TestSet), "CYCLE", "CY_CYCLE_ID", "CY_CYCLE", "CY_FOLDER_ID");
            Add(typeof(TestLabFolder), "CYCL_FOLD", "CF_ITEM_ID", "CF_ITEM_NAME", "CF_FATHER_ID");
            Add(typeof(TestSetFolder), "CYCL_FOLD", "CF_ITEM_ID", "CF_ITEM_NAME", "CF_FATHER_ID");
            Add(typeof(TSTest), "TESTCYCL", "TC_TESTCYCL_ID", null, "TC_CYCLE_ID");
            Add(typeof(Run), "RUN", "RN_RUN_ID", "RN_RUN_NAME", "RN_TESTCYCL_ID");
            Add(typeof(Step), "STEP", "ST_ID", "ST_STEP_NAME", "ST_RUN_ID");
            Add(typeof(ParameterValue), "RUN_PARAMS", "RUP_ID", "RUP_PARAM_NAME", "RUP_RUN_ID");
            Add(typeof(Bug), "BUG", "BG_BUG_ID", "BG_SUMMARY", null);
            Add(typeof(Component), "COMPONENT", "CO_ID", "CO_NAME", "CO_FOLDER_ID");
            Add(typeof(ComponentStep), "COMPONENT_STEP", "CS_STEP_ID", "CS_STEP_NAME", "CS_COMPONENT_ID");
            Add(typeof(ComponentParam), "FRAMEWORK_PARAM", "FP_ID", "FP_NAME", "FP_COMPONENT_ID");
            Add(typeof(ComponentFolder), "COMPONENT_FOLDER", "FC_ID", "FC_NAME", "FC_FATHER_ID");
            Add(typeof(BPComponent), "BP_COMPONENT", "BC_ID", "BC_NAME", "BC_BPT_ID");
            Add(typeof(QCResource), "RESOURCES", "RSC_ID", "RSC_NAME", "RSC_PARENT_ID");
            Add(typeof(QCResourceFolder), "RESOURCE_FOLDERS", "RFO_ID", "RFO_NAME", "RFO_PARENT_ID");
            Add(typeof(Release), "RELEASES", "REL_ID", "REL_NAME", "REL_PARENT_ID");
            Add(typeof(Cycle), "RELEASE_CYCLES", "RCYC_ID", "RCYC_NAME", "RCYC_PARENT_ID");
            Add(typeof(ReleaseFolder), "RELEASE_FOLDERS", "RF_ID", "RF_NAME", "RF_PARENT_ID");
            Add(typeof(Attachment), "CROS_REF", "CR_REF_ID", "CR_REFERENCE", "CR_KEY_1");
            Add(typeof(Link), "LINK", "LN_LINK_ID", null, null);
            Add(typeof(Trace), "REQ_TRACE", "RT_ID", null, null);
            Add(typeof(Coverage), "REQ_COVER", "RC_ITEM_ID", null, null);
            Add(typeof(AssetRelation), "ASSET_RELATIONS", "ASR_ID", null, null);
            Add(typeof(UserAsset), "USER_ASSETS", "UAS_ID", "UAS_NAME", null);
            Add(typeof(AuditRecord), "AUDIT_LOG", "AU_ACTION_ID", null, null);
            Add(typeof(Baseline), "BASELINES", "BLN_ID", "BLN_NAME", null);
            Add(typeof(Entity), "AUDIT_PROPERTIES", "AP_PROPERTY_ID", null, null);
            Add(typeof(Entity), "SMART_REPOSITORY_LOGICAL_FILE", "SRLF_ID", "SRLF_NAME", null);
            Add(typeof(Entity), "SMART_REPOSITORY_PHYSICAL_FILE", "SRPF_ID", null, null);
            Add(typeof(Entity), "REQ_TYPE", "TPR_TYPE_ID", "TPR_NAME", null);
        }

        internal static K Of(Type t) => t == null ? null : All.FirstOrDefault(k => k.Type == t) ?? Of(t.BaseType);
        internal static K Of(string table) => All.FirstOrDefault(k => AlmSite.Eq(k.Table, table));
        internal static string IdColumn(string table) => Of(table)?.Id;

        internal static int ToInt(object v)
        {
            if (v is Entity e) v = e.ID;
            return v != null && int.TryParse(v.ToString(), out var i) ? i : int.MinValue;
        }

        /// <summary>Loose equality of two field values: numbers as numbers, else text ignoring case.</summary>
        internal static bool Same(object a, object b)
        {
            if (a is Entity ea) a = ea.ID; if (b is Entity eb) b = eb.ID;
            string sa = a?.ToString() ?? "", sb = b?.ToString() ?? "";
            if (decimal.TryParse(sa, out var da) && decimal.TryParse(sb, out var db)) return da == db;
            return string.Equals(sa, sb, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>What every entity shares: fields, ID, Post, locks, attachments, links, mail, versions.</summary>
    public class Entity : IBaseFieldEx, IVersionedEntity, IMailableEntity, ILinkable
    {
        internal TDConnection Conn;
        internal Row Row;
        internal string Table;
        internal Kinds.K Kind;
        readonly Row _pending = new Row();
        internal int Version; // set on version snapshots

        internal Entity Init(TDConnection conn, string table, Row row)
        {
            Conn = conn; Row = row; Kind = (table == null ? null : Kinds.Of(table)) ?? Kinds.Of(GetType()); Table = table ?? Kind.Table;
            return this;
        }

        internal AlmProject P => Conn.Project;
        internal string IdCol => Kinds.IdColumn(Table) ?? Kind.Id;

        [IndexerName("Field")]
        public dynamic this[string FieldName] { get => GetField(FieldName); set => SetField(FieldName, value); }

        internal virtual object GetField(string f)
        {
            var v = _pending.TryGetValue(f, out var p) ? p : Row.Get(f);
            // With IgnoreHtmlFormat set, a memo field reads as its plain text.
            return Conn.IgnoreHtmlFormat && v is string s && P.Rows("SYSTEM_FIELD").Any(r => AlmSite.Eq(r.Str("SF_TABLE_NAME"), Table)
                && AlmSite.Eq(r.Str("SF_COLUMN_NAME"), f) && r.Str("SF_COLUMN_TYPE") == "memo")
                ? System.Net.WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(s, @"<br\s*/?>", "\r\n", RegexOptions.IgnoreCase), "<[^>]*>", ""))
                : v;
        }

        internal virtual void SetField(string f, object v)
        {
            if (Version > 0) throw new InvalidOperationException("A stored version can't be changed.");
            if (v is Entity e) v = e.ID;
            _pending[f] = v;
        }

        /// <summary>Indexed property FieldValue[name], as the field indexer.</summary>
        public Indexer<object, dynamic> FieldValue => new Indexer<object, dynamic>(k => GetField(k.ToString()), (k, v) => SetField(k.ToString(), v));
        public dynamic get_FieldValue(object key) => GetField(key.ToString());

        public dynamic ID => Row.Get(IdCol);
        public dynamic Id => ID;
        internal int IntId => Kinds.ToInt(ID);
        public virtual string Name { get => Kind.Name == null ? "" : GetField(Kind.Name)?.ToString() ?? ""; set => SetField(Kind.Name, value); }
        /// <summary>Made by AddItem(null) and not posted yet: not in its table.</summary>
        public bool Virtual { get; internal set; }

        public virtual void Post()
        {
            if (Virtual) { P.Rows(Table).Add(Row); Virtual = false; }
            if (_pending.Count == 0) return;
            var history = new HashSet<string>(P.Rows("SYSTEM_FIELD").Where(r => AlmSite.Eq(r.Str("SF_TABLE_NAME"), Table) && r.Str("SF_IS_HISTORY") == "Y")
                .Select(r => r.Str("SF_COLUMN_NAME")), StringComparer.OrdinalIgnoreCase);
            Row audit = null;
            foreach (var kv in _pending)
            {
                var old = Row.Get(kv.Key);
                if (history.Contains(kv.Key) && !Kinds.Same(old, kv.Value))
                {
                    audit = audit ?? Conn.Audit("UPDATE", Table, ID?.ToString(), "");
                    P.AddRow("AUDIT_PROPERTIES", new Row { ["AP_ACTION_ID"] = audit["AU_ACTION_ID"], ["AP_TABLE_NAME"] = Table, ["AP_FIELD_NAME"] = kv.Key,
                        ["AP_OLD_VALUE"] = old?.ToString(), ["AP_NEW_VALUE"] = kv.Value?.ToString(), ["AP_OLD_LONG_VALUE"] = null, ["AP_NEW_LONG_VALUE"] = null });
                }
                Row[kv.Key] = kv.Value;
            }
            _pending.Clear();
        }

        public virtual void Refresh() => _pending.Clear();
        public void Refresh(string category) => Refresh();

        // ---- locks (LOCKS rows) ----
        IEnumerable<Row> Locks() => P.Rows("LOCKS").Where(r => AlmSite.Eq(r.Str("LK_OBJECT_TYPE"), Table) && Kinds.Same(r.Get("LK_OBJECT_KEY"), ID));
        bool Mine(Row l) => Kinds.Same(l.Get("LK_SESSION_ID"), Conn.ProjectSessionId);

        public bool LockObject()
        {
            var locks = Locks().ToList();
            if (locks.Any(l => !Mine(l))) return false;
            if (locks.Count == 0)
                P.AddRow("LOCKS", new Row { ["LK_OBJECT_TYPE"] = Table, ["LK_OBJECT_KEY"] = ID?.ToString(), ["LK_USER"] = Conn.UserName,
                    ["LK_SESSION_ID"] = Conn.ProjectSessionId, ["LK_LOCK_TIME"] = DateTime.Now.ToString("yyyy,MM,dd,HH,mm,ss") });
            return true;
        }

        public void UnLockObject() => P.Rows("LOCKS").RemoveAll(l => Locks().Contains(l) && Mine(l));
        public bool IsLocked => Locks().Any(l => !Mine(l));

        // ---- attachments, links, mail ----
        public dynamic Attachments => new AttachmentFactory(Conn, this);
        public bool HasAttachment => P.Rows("CROS_REF").Any(r => AlmSite.Eq(r.Str("CR_ENTITY"), Table) && Kinds.Same(r.Get("CR_KEY_1"), ID));
        public dynamic BugLinkFactory => new LinkFactory(Conn, new Row { ["LN_ENTITY_TYPE"] = Table, ["LN_ENTITY_ID"] = ID }, "LN_BUG_ID");
        public dynamic LinkFactory => new LinkFactory(Conn, new Row { ["LN_BUG_ID"] = ID }, null);

        public void Mail(string SendTo, string SendCc = "", int Option = 0, string Subject = "", string Comment = "") =>
            Conn.Project.Mails.Add(new SentMail { To = SendTo, Cc = SendCc, From = Conn.UserName, Subject = string.IsNullOrEmpty(Subject) ? Table + " " + ID : Subject, Body = Comment });

        // ---- version control ----
        public dynamic VC => new VersionControl(this);
        public int VersionNumber => Version > 0 ? Version : Math.Max(1, Kinds.ToInt(GetField(Prefix + "_VC_VERSION_NUMBER")));
        public dynamic VersionData => new VersionData(this);
        internal string Prefix => IdCol.Substring(0, IdCol.IndexOf('_'));

        public override string ToString() => Name;
    }

    /// <summary>Parent/children of entities that sit in a tree (folders, requirements).</summary>
    public class TreeEntity : Entity, ISysTreeNode2
    {
        public dynamic ParentId { get => Kinds.ToInt(GetField(Kind.Parent)); set => SetField(Kind.Parent, value); }
        public int NodeID => IntId;
        public int FolderId => ParentId;
        internal virtual Type ParentType => GetType();
        internal virtual string ParentTable => Table;
        internal TreeEntity ParentNode => Conn.Wrap(ParentType, P.Find(ParentTable, GetField(Kind.Parent)), ParentTable) as TreeEntity;
        public dynamic Father => ParentNode;
        ISysTreeNode ISysTreeNode.Father => ParentNode;
        ISysTreeNode ISysTreeNode2.Father => ParentNode;
        /// <summary>Names from the root down, joined with '\'.</summary>
        public string Path { get { var p = ParentNode; return p == null || p.Row == Row ? Name : p.Path + "\\" + Name; } }
        internal List<Row> ChildRows(string table, string parentCol) => P.Rows(table).Where(r => Kinds.Same(r.Get(parentCol), ID)).ToList();
        public int Count => ChildRows(Table, Kind.Parent).Count;
    }

    public class Req : TreeEntity, ICoverableReq2, IReq3
    {
        /// <summary>The type's name; RQ_TYPE_ID holds the name (a type ID written to it is turned into its name).</summary>
        public string TypeId { get => this["RQ_TYPE_ID"]?.ToString() ?? ""; set => this["RQ_TYPE_ID"] = value; }
        internal override void SetField(string f, object v)
        {
            if (AlmSite.Eq(f, "RQ_TYPE_ID") && Kinds.ToInt(v) != int.MinValue) v = P.Find("REQ_TYPE", v)?.Str("TPR_NAME") ?? v;
            base.SetField(f, v);
        }
        /// <summary>RQ_REQ_PATH is the position code in the tree: three letters per level.</summary>
        internal override object GetField(string f)
        {
            if (!AlmSite.Eq(f, "RQ_REQ_PATH") || ParentNode == null) return base.GetField(f);
            int i = ParentNode.ChildRows("REQ", "RQ_FATHER_ID").OrderBy(r => Kinds.ToInt(r["RQ_REQ_ID"])).ToList().IndexOf(Row);
            return ParentNode.GetField("RQ_REQ_PATH") + new string(new[] { (char)('A' + i / 676 % 26), (char)('A' + i / 26 % 26), (char)('A' + i % 26) });
        }
        public string Comment { get => this["RQ_REQ_COMMENT"]?.ToString() ?? ""; set => this["RQ_REQ_COMMENT"] = value; }
        public Indexer<int, ReqTraceFactory> ReqTraceFactory => new Indexer<int, ReqTraceFactory>(get_ReqTraceFactory, null);
        public ReqTraceFactory get_ReqTraceFactory(int TraceDirection) => new ReqTraceFactory(Conn, this, TraceDirection);
        public Indexer<int, bool> HasReqTraceability => new Indexer<int, bool>(get_HasReqTraceability, null);
        public bool get_HasReqTraceability(int TraceDirection) => get_ReqTraceFactory(TraceDirection).NewList("").Count > 0;
        public dynamic RequirementCoverageFactory => new ReqCoverageFactory(Conn, new Row { ["RC_REQ_ID"] = ID });
        public bool HasCoverage => P.Rows("REQ_COVER").Any(r => Kinds.Same(r.Get("RC_REQ_ID"), ID));
        public List GetCoverList(bool GetRecursive = false) => new List(P.Rows("REQ_COVER").Where(r => Kinds.Same(r.Get("RC_REQ_ID"), ID))
            .Select(r => Conn.Wrap(typeof(Test), P.Find("TEST", r.Get("RC_ENTITY_ID")))).Where(t => t != null));
        public void RemoveCoverage(object Test, bool Recursive = false, bool RemoveFromChildren = false) =>
            P.Rows("REQ_COVER").RemoveAll(r => Kinds.Same(r.Get("RC_REQ_ID"), ID) && Kinds.Same(r.Get("RC_ENTITY_ID"), Test));
        public void Move(int NewFatherId, int NewOrder) => Row["RQ_FATHER_ID"] = NewFatherId;
    }

    public class Test : Entity, ISupportTestParameters, ISupportAssetRelations3, ICoverable
    {
        internal override object GetField(string f)
        {
            var v = base.GetField(f);
            return AlmSite.Eq(f, "TS_SUBJECT") && v != null && !(v is Entity) ? Conn.Wrap(typeof(SubjectNode), P.Find("ALL_LISTS", v)) : v;
        }
        public int FolderId => Kinds.ToInt(base.GetField("TS_SUBJECT"));
        public string FullPath => ((TreeEntity)Conn.Wrap(typeof(SubjectNode), P.Find("ALL_LISTS", FolderId)))?.Path + "\\" + Name;
        public string Type { get => this["TS_TYPE"]?.ToString() ?? "MANUAL"; set => this["TS_TYPE"] = value; }
        public dynamic DesignStepFactory => new DesignStepFactory(Conn, new Row { ["DS_TEST_ID"] = ID });
        public dynamic TestConfigFactory => new TestConfigFactory(Conn, new Row { ["TSC_TEST_ID"] = ID });
        public ITestParameterFactory TestParameterFactory => new TestParameterFactory(Conn, new Row { ["TP_TEST_ID"] = ID });
        public dynamic CoverageFactory => new CoverageFactory(Conn, new Row { ["RC_ENTITY_ID"] = ID, ["RC_ENTITY_TYPE"] = "TEST" });
        public int DesStepsNum => P.Rows("DESSTEPS").Count(r => Kinds.Same(r.Get("DS_TEST_ID"), ID));
        public int NumOfConfigurations => P.Rows("TEST_CONFIGS").Count(r => Kinds.Same(r.Get("TSC_TEST_ID"), ID));
        public bool HasCoverage => P.Rows("REQ_COVER").Any(r => Kinds.Same(r.Get("RC_ENTITY_ID"), ID));
        public List GetCoverList() => new List(P.Rows("REQ_COVER").Where(r => Kinds.Same(r.Get("RC_ENTITY_ID"), ID))
            .Select(r => Conn.Wrap(typeof(Req), P.Find("REQ", r.Get("RC_REQ_ID")))).Where(t => t != null));
        public void CoverRequirement(object Req, int Order = 0, bool Recursive = false) => Coverage.Add(Conn, Req, this);
        public dynamic LastRun => Conn.Wrap(typeof(Run), P.Rows("RUN").Where(r => Kinds.Same(r.Get("RN_TEST_ID"), ID)).OrderBy(r => Kinds.ToInt(r["RN_RUN_ID"])).LastOrDefault());
        public dynamic VCS => new VCS(this);
        public List Using => AssetRelation.Of(Conn, "ASR_OWNER", this);
        public List UsedBy => AssetRelation.Of(Conn, "ASR_RELATED", this);
    }

    public class BusinessProcess : Test
    {
        public dynamic BPComponentFactory => new BPComponentFactory(Conn, new Row { ["BC_BPT_ID"] = ID });
    }

    public class BPComponent : Entity
    {
        public dynamic Component => Conn.Wrap(typeof(Component), P.Find("COMPONENT", this["BC_CO_ID"]));
    }

    public class DesignStep : Entity, IDesignStep
    {
        public string StepName { get => Name; set => Name = value; }
        public string StepDescription { get => this["DS_DESCRIPTION"]?.ToString() ?? ""; set => this["DS_DESCRIPTION"] = value; }
        public string StepExpectedResult { get => this["DS_EXPECTED"]?.ToString() ?? ""; set => this["DS_EXPECTED"] = value; }
        public int Order { get => Kinds.ToInt(this["DS_STEP_ORDER"]); set => this["DS_STEP_ORDER"] = value; }
        public dynamic LinkTest { get => base.GetField("DS_LINK_TEST") == null ? null : Conn.Wrap(typeof(Test), P.Find("TEST", base.GetField("DS_LINK_TEST"))); set => this["DS_LINK_TEST"] = value; }
    }

    public class TestConfig : Entity { public dynamic Test => Conn.Wrap(typeof(Test), P.Find("TEST", this["TSC_TEST_ID"])); }
    public class TestParameter : Entity { public string DefaultValue { get => this["TP_DEFAULT_VALUE"]?.ToString() ?? ""; set => this["TP_DEFAULT_VALUE"] = value; } }

    public class ParameterValue : Entity
    {
        public string ActualValue { get => this["RUP_ACTUAL_VALUE"]?.ToString() ?? ""; set => this["RUP_ACTUAL_VALUE"] = value; }
        public string DefaultValue { get => this["RUP_DEFAULT_VALUE"]?.ToString() ?? ""; set => this["RUP_DEFAULT_VALUE"] = value; }
    }

    /// <summary>A node of the test plan tree (ALL_LISTS) or the test lab tree (CYCL_FOLD).</summary>
    public class SysTreeNode : TreeEntity
    {
        public dynamic TestFactory => new TestFactory(Conn, new Row { ["TS_SUBJECT"] = ID });
        public dynamic AddNode(string NodeName)
        {
            return Conn.Wrap(GetType(), P.AddRow(Table, new Row { [Kind.Name] = NodeName, [Kind.Parent] = ID }));
        }
        public List NewList() => new List(ChildRows(Table, Kind.Parent).Select(r => Conn.Wrap(GetType(), r)));
    }

    public class SubjectNode : SysTreeNode { }

    public class TestFolder : SysTreeNode
    {
        public dynamic TestFolderFactory => new TestFolderFactory(Conn, new Row { ["AL_FATHER_ID"] = ID });
        public string Description { get => this["AL_MEMO"]?.ToString() ?? ""; set => this["AL_MEMO"] = value; }
    }

    public class TestSetFolder : SysTreeNode
    {
        public dynamic TestSetFactory => new TestSetFactory(Conn, new Row { ["CY_FOLDER_ID"] = ID });
        public dynamic TestLabFolderFactory => new TestLabFolderFactory(Conn, new Row { ["CF_FATHER_ID"] = ID });
    }

    public class TestLabFolder : TestSetFolder { }

    public class TestSet : Entity
    {
        public int FolderId => Kinds.ToInt(this["CY_FOLDER_ID"]);
        public dynamic TestSetFolder => Conn.Wrap(typeof(TestSetFolder), P.Find("CYCL_FOLD", FolderId));
        public dynamic TSTestFactory => new TSTestFactory(Conn, new Row { ["TC_CYCLE_ID"] = ID });
        public string Status { get => this["CY_STATUS"]?.ToString() ?? "Open"; set => this["CY_STATUS"] = value; }
    }

    public class TSTest : Entity, ITSTest4
    {
        public override string Name { get => "[" + (this["TC_TEST_INSTANCE"] ?? 1) + "]" + (TestEntity?.Name ?? ""); set { } }
        string ITSTest4.Name => Name;
        Test TestEntity => Conn.Wrap(typeof(Test), P.Find("TEST", this["TC_TEST_ID"])) as Test;
        public dynamic Test => TestEntity;
        public int TestId => Kinds.ToInt(this["TC_TEST_ID"]);
        public dynamic TestSet => Conn.Wrap(typeof(TestSet), P.Find("CYCLE", this["TC_CYCLE_ID"]));
        public dynamic TestConfiguration => Conn.Wrap(typeof(TestConfig), P.Find("TEST_CONFIGS", this["TC_TEST_CONFIG_ID"]));
        public string Status { get => this["TC_STATUS"]?.ToString() ?? "No Run"; set => this["TC_STATUS"] = value; }
        public dynamic RunFactory => new RunFactory(Conn, new Row { ["RN_TESTCYCL_ID"] = ID, ["RN_CYCLE_ID"] = this["TC_CYCLE_ID"], ["RN_TEST_ID"] = this["TC_TEST_ID"], ["RN_TEST_CONFIG_ID"] = this["TC_TEST_CONFIG_ID"] });
        public dynamic LastRun => Conn.Wrap(typeof(Run), P.Rows("RUN").Where(r => Kinds.Same(r.Get("RN_TESTCYCL_ID"), ID)).OrderBy(r => Kinds.ToInt(r["RN_RUN_ID"])).LastOrDefault());
    }

    public class Run : Entity, IRun4, ISupportParameterValues
    {
        public string Status { get => this["RN_STATUS"]?.ToString() ?? ""; set => this["RN_STATUS"] = value; }
        public dynamic StepFactory => new StepFactory(Conn, new Row { ["ST_RUN_ID"] = ID });
        public int TestId => Kinds.ToInt(this["RN_TEST_ID"]);
        public int TestSetID => Kinds.ToInt(this["RN_CYCLE_ID"]);
        public int TestInstanceID => Kinds.ToInt(this["RN_TESTCYCL_ID"]);
        public int TestInstance => Kinds.ToInt(P.Find("TESTCYCL", TestInstanceID)?.Get("TC_TEST_INSTANCE") ?? 1);
        public ParameterValueFactory ParameterValueFactory => new ParameterValueFactory(Conn, new Row { ["RUP_RUN_ID"] = ID });

        /// <summary>Makes a run step for each design step of the run's test (steps of called tests included).</summary>
        public void CopyDesignSteps()
        {
            int order = P.Rows("STEP").Count(r => Kinds.Same(r.Get("ST_RUN_ID"), ID));
            void Copy(object testId)
            {
                foreach (var ds in P.Rows("DESSTEPS").Where(r => Kinds.Same(r.Get("DS_TEST_ID"), testId)).OrderBy(r => Kinds.ToInt(r.Get("DS_STEP_ORDER"))).ThenBy(r => Kinds.ToInt(r["DS_ID"])).ToList())
                {
                    if (ds.Get("DS_LINK_TEST") != null) { Copy(ds["DS_LINK_TEST"]); continue; }
                    P.AddRow("STEP", new Row { ["ST_RUN_ID"] = ID, ["ST_TEST_ID"] = testId, ["ST_DESSTEP_ID"] = ds["DS_ID"], ["ST_STEP_NAME"] = ds.Get("DS_STEP_NAME"),
                        ["ST_DESCRIPTION"] = ds.Get("DS_DESCRIPTION"), ["ST_EXPECTED"] = ds.Get("DS_EXPECTED"), ["ST_STATUS"] = "No Run", ["ST_STEP_ORDER"] = ++order });
                }
            }
            Copy(this["RN_TEST_ID"]);
        }
    }

    public class Step : Entity, IStep2
    {
        public string Status { get => this["ST_STATUS"]?.ToString() ?? ""; set => this["ST_STATUS"] = value; }
        public dynamic Run => Conn.Wrap(typeof(Run), P.Find("RUN", this["ST_RUN_ID"]));
    }

    public class Bug : Entity, IBug2
    {
        public string Summary { get => Name; set => Name = value; }
        public string DetectedBy { get => this["BG_DETECTED_BY"]?.ToString() ?? ""; set => this["BG_DETECTED_BY"] = value; }
        public string Status { get => this["BG_STATUS"]?.ToString() ?? ""; set => this["BG_STATUS"] = value; }
    }

    public class Component : Entity, ISupportAssetRelations3
    {
        public dynamic ComponentStepFactory => new ComponentStepFactory(Conn, new Row { ["CS_COMPONENT_ID"] = ID });
        public dynamic ComponentParamFactory => new ComponentParamFactory(Conn, new Row { ["FP_COMPONENT_ID"] = ID });
        public dynamic Folder => Conn.Wrap(typeof(ComponentFolder), P.Find("COMPONENT_FOLDER", this["CO_FOLDER_ID"]));
        public string ScriptType { get => this["CO_SCRIPT_TYPE"]?.ToString() ?? ""; set => this["CO_SCRIPT_TYPE"] = value; }
        public List Using => AssetRelation.Of(Conn, "ASR_OWNER", this);
        public List UsedBy => new List(P.Rows("BP_COMPONENT").Where(r => Kinds.Same(r.Get("BC_CO_ID"), ID))
            .Select(r => Conn.Wrap(typeof(BusinessProcess), P.Find("TEST", r.Get("BC_BPT_ID")))).Where(t => t != null)
            .Concat(AssetRelation.Of(Conn, "ASR_RELATED", this).Cast<object>()));
    }

    public class ComponentStep : Entity, IComponentStep { public string StepName { get => Name; set => Name = value; } }
    public class ComponentParam : Entity, IComponentParam3 { }

    public class ComponentFolder : TreeEntity, IComponentFolder
    {
        public dynamic ComponentFactory => new ComponentFactory(Conn, new Row { ["CO_FOLDER_ID"] = ID });
        public dynamic ComponentFolderFactory => new ComponentFolderFactory(Conn, new Row { ["FC_FATHER_ID"] = ID });
    }

    public class QCResource : TreeEntity, IQCResource2
    {
        public string ResourceType { get => this["RSC_TYPE"]?.ToString() ?? ""; set => this["RSC_TYPE"] = value; }
        internal override Type ParentType => typeof(QCResourceFolder);
        internal override string ParentTable => "RESOURCE_FOLDERS";
    }

    public class QCResourceFolder : TreeEntity, IQCResourceFolder
    {
        public dynamic QCResourceFolderFactory => new QCResourceFolderFactory(Conn, new Row { ["RFO_PARENT_ID"] = ID });
        public dynamic QCResourceFactory => new QCResourceFactory(Conn, new Row { ["RSC_PARENT_ID"] = ID });
    }

    public class ReleaseFolder : TreeEntity
    {
        public dynamic Parent => ParentNode;
        public dynamic ReleaseFolderFactory => new ReleaseFolderFactory(Conn, new Row { ["RF_PARENT_ID"] = ID });
        public dynamic ReleaseFactory => new ReleaseFactory(Conn, new Row { ["REL_PARENT_ID"] = ID });
    }

    public class Release : Entity, IRelease
    {
        public dynamic Parent => Conn.Wrap(typeof(ReleaseFolder), P.Find("RELEASE_FOLDERS", this["REL_PARENT_ID"]));
        public dynamic CycleFactory => new CycleFactory(Conn, new Row { ["RCYC_PARENT_ID"] = ID });
    }

    public class Cycle : Entity, ICycle { public dynamic Parent => Conn.Wrap(typeof(Release), P.Find("RELEASES", this["RCYC_PARENT_ID"])); }
    public class Baseline : Entity { }
    public class AuditRecord : Entity { }

    /// <summary>A bug link: the bug (TargetEntity) and the entity it is linked with (LinkedByEntity).</summary>
    public class Link : Entity, ILink
    {
        public dynamic TargetEntity { get => Conn.Wrap(typeof(Bug), P.Find("BUG", this["LN_BUG_ID"])); set => this["LN_BUG_ID"] = value; }
        object ILink.TargetEntity { get => TargetEntity; set => TargetEntity = value; }
        public dynamic LinkedByEntity => Conn.Wrap(LinkedEntityType, P.Find(LinkedEntityType, this["LN_ENTITY_ID"]));
        public string LinkedEntityType => this["LN_ENTITY_TYPE"]?.ToString() ?? "";
        public string Comment { get => this["LN_COMMENT"]?.ToString() ?? ""; set => this["LN_COMMENT"] = value; }
        public string LinkType { get => this["LN_LINK_TYPE"]?.ToString() ?? "Related"; set => this["LN_LINK_TYPE"] = value; }
    }

    public class Trace : Entity
    {
        public dynamic FromReq => Conn.Wrap(typeof(Req), P.Find("REQ", this["RT_FROM_REQ_ID"]));
        public dynamic ToReq => Conn.Wrap(typeof(Req), P.Find("REQ", this["RT_TO_REQ_ID"]));
    }

    /// <summary>A requirement covered by a test (REQ_COVER row).</summary>
    public class Coverage : Entity
    {
        public dynamic Requirement => Conn.Wrap(typeof(Req), P.Find("REQ", this["RC_REQ_ID"]));
        public dynamic TargetEntity => Conn.Wrap(typeof(Test), P.Find("TEST", this["RC_ENTITY_ID"]));
        internal static void Add(TDConnection c, object req, object test)
        {
            if (!c.Project.Rows("REQ_COVER").Any(r => Kinds.Same(r.Get("RC_REQ_ID"), req) && Kinds.Same(r.Get("RC_ENTITY_ID"), test)))
                c.Project.AddRow("REQ_COVER", new Row { ["RC_REQ_ID"] = Kinds.ToInt(req), ["RC_ENTITY_ID"] = Kinds.ToInt(test), ["RC_ENTITY_TYPE"] = "TEST" });
        }
    }

    /// <summary>An attachment: CROS_REF row; its file sits in the project's attach folder under the stored name.</summary>
    public class Attachment : Entity, IAttachment3
    {
        string _local;
        /// <summary>A number key is a name format (0: stored name, 1: file name alone, as Name[]); "FileName" is the stored name; other text keys are fields.</summary>
        [IndexerName("Field")]
        public dynamic this[object key] { get => key is string s ? (s == "FileName" ? Stored : GetField(s)) : Name[Convert.ToInt32(key)]; set => SetField(key.ToString(), value); }
        string IAttachment3.this[object Property] => Property is string s ? GetField(s)?.ToString() : Name[Convert.ToInt32(Property)];
        /// <summary>Local path of the file: set before Post to upload; after it, the stored file.</summary>
        public string FileName
        {
            get => _local ?? System.IO.Path.Combine(P.AttachFolder, Stored);
            set => _local = value;
        }
        public dynamic Type { get => Kinds.ToInt(this["CR_REF_TYPE_ID"] ?? 1); set => this["CR_REF_TYPE_ID"] = Convert.ToInt32(value); }
        public string Description { get => this["CR_DESCRIPTION"]?.ToString() ?? ""; set => this["CR_DESCRIPTION"] = value; }
        /// <summary>Name[0] is the stored name ("{TABLE}_{id}_{file}"), Name[1] the file name alone.</summary>
        public new AttachmentName Name => new AttachmentName(this);
        internal string Stored => GetField("CR_REFERENCE")?.ToString() ?? "";
        public long FileSizeEx => System.IO.File.Exists(FileName) ? new System.IO.FileInfo(FileName).Length : 0;
        public DateTime LastModified => System.IO.File.Exists(FileName) ? System.IO.File.GetLastWriteTime(FileName) : DateTime.MinValue;
        public string ServerFileName => System.IO.Path.Combine(P.AttachFolder, Stored);
        public dynamic AttachmentStorage => new ExtendedStorage(this);

        /// <summary>Stores the file given in FileName under "{TABLE}_{id}_{file}", with its repository rows.</summary>
        public override void Post()
        {
            if (_local != null && Type == 1)
            {
                string owner = Row.Str("CR_ENTITY") == "TESTCYCL" ? "TSTESTS" : Row.Str("CR_ENTITY");
                string name = System.IO.Path.GetFileName(_local.Replace('\\', System.IO.Path.DirectorySeparatorChar));
                string stored = name.StartsWith(owner + "_" + Row.Str("CR_KEY_1") + "_") ? name : owner + "_" + Row.Str("CR_KEY_1") + "_" + name;
                string target = System.IO.Path.Combine(P.AttachFolder, stored);
                if (!string.Equals(System.IO.Path.GetFullPath(_local.Replace('\\', System.IO.Path.DirectorySeparatorChar)), target)) System.IO.File.Copy(_local.Replace('\\', System.IO.Path.DirectorySeparatorChar), target, true);
                this["CR_REFERENCE"] = stored;
                P.Rows("SMART_REPOSITORY_LOGICAL_FILE").RemoveAll(r => r.Str("SRLF_NAME") == stored);
                byte[] data = System.IO.File.ReadAllBytes(target);
                var phys = P.AddRow("SMART_REPOSITORY_PHYSICAL_FILE", new Row { ["SRPF_HASHCODE"] = BitConverter.ToString(System.Security.Cryptography.MD5.Create().ComputeHash(data)).Replace("-", "") });
                P.AddRow("SMART_REPOSITORY_LOGICAL_FILE", new Row { ["SRLF_NAME"] = stored, ["SRLF_SIZE"] = data.LongLength, ["SRLF_PHYSICAL_ID"] = phys["SRPF_ID"], ["SRLF_PARENT_PATH"] = ".\\attach\\" });
                _local = null;
            }
            this["CR_LAST_MODIFIED"] = DateTime.Now;
            base.Post();
        }

        /// <summary>The file is kept locally already: gives the folder that holds it.</summary>
        public void Load(bool synchronize, ref string RootPath) => RootPath = P.AttachFolder;
        public void Save(bool synchronize) => Post();
        public string Data => FileName;
    }

    public class AttachmentName
    {
        readonly Attachment _a;
        internal AttachmentName(Attachment a) { _a = a; }
        public string this[int NameFormat]
        {
            get
            {
                var s = _a.Stored; var prefix = (_a.Row.Str("CR_ENTITY") == "TESTCYCL" ? "TSTESTS" : _a.Row.Str("CR_ENTITY")) + "_" + _a.Row.Str("CR_KEY_1") + "_";
                return NameFormat == 1 && s.StartsWith(prefix) ? s.Substring(prefix.Length) : s;
            }
        }
        public static implicit operator string(AttachmentName n) => n[0];
        public bool Contains(string value, StringComparison comparison = StringComparison.Ordinal) => this[0].IndexOf(value, comparison) >= 0;
        public override string ToString() => this[0];
        public override bool Equals(object obj) => obj?.ToString() == this[0];
        public override int GetHashCode() => this[0].GetHashCode();
    }

    /// <summary>Attachment storage: copies the stored file into ClientPath.</summary>
    public class ExtendedStorage
    {
        readonly Attachment _a;
        internal ExtendedStorage(Attachment a) { _a = a; }
        public string ClientPath { get; set; }
        public string LoadEx(string FSysFilter, bool synchronize, out List NonFatalErrors, out bool IsFatalErrorOccurred)
        {
            NonFatalErrors = new List(); IsFatalErrorOccurred = false;
            var dir = (ClientPath ?? System.IO.Path.GetTempPath()).Replace('\\', System.IO.Path.DirectorySeparatorChar);
            System.IO.Directory.CreateDirectory(dir);
            string target = System.IO.Path.Combine(dir, _a.Stored);
            System.IO.File.Copy(_a.ServerFileName, target, true);
            return target;
        }
        public void Load(string FSysFilter, bool synchronize) { LoadEx(FSysFilter, synchronize, out _, out _); }
    }

    /// <summary>Version control of one entity: check-out marks it, check-in keeps a numbered copy of its fields.</summary>
    public class VersionControl : IVCS2
    {
        internal readonly Entity E;
        internal VersionControl(Entity e) { E = e; }
        string Col(string s) => E.Prefix + "_VC_" + s;
        public bool IsCheckedOut => E.Row.Str(Col("STATUS")) == "Checked_Out";
        public string CheckedOutBy => IsCheckedOut ? E.Row.Str(Col("CHECKOUT_USER_NAME")) : "";
        public string LockedBy => CheckedOutBy;
        public int Version => E.VersionNumber;

        public void CheckOut(string Version = "-1", string Comment = "", bool GetLocalCopy = false, bool IsSharedCheckOut = false, bool SynchronizeLinked = true)
        {
            if (IsCheckedOut && !AlmSite.Eq(CheckedOutBy, E.Conn.UserName)) throw new InvalidOperationException("Entity is checked out by " + CheckedOutBy);
            E.Row[Col("STATUS")] = "Checked_Out"; E.Row[Col("CHECKOUT_USER_NAME")] = E.Conn.UserName; E.Row[Col("CHECKOUT_COMMENTS")] = Comment;
        }

        public void CheckIn(string Version = "", string Comment = "", bool OverrideVersion = false, bool SynchronizeLinked = true)
        {
            if (!IsCheckedOut) throw new InvalidOperationException("Entity is not checked out");
            E.Post();
            int next = Math.Max(0, Kinds.ToInt(E.Row.Get(Col("VERSION_NUMBER")))) + 1;
            E.Row[Col("VERSION_NUMBER")] = next; E.Row[Col("CHECKIN_COMMENTS")] = Comment; E.Row[Col("CHECKIN_USER_NAME")] = E.Conn.UserName;
            E.Row[Col("STATUS")] = "Checked_In"; E.Row[Col("CHECKOUT_USER_NAME")] = null;
            E.P.Rows("VC_VERSIONS").Add(new Row { ["VC_TABLE"] = E.Table, ["VC_ID"] = E.ID, ["VC_NUMBER"] = next, ["VC_DATA"] = new Row(E.Row) });
        }

        public void UndoCheckout(bool Synchronize = false) { E.Refresh(); E.Row[Col("STATUS")] = "Checked_In"; E.Row[Col("CHECKOUT_USER_NAME")] = null; }

        /// <summary>The checked-in versions: entities of the same kind holding the stored fields.</summary>
        public List Versions() => new List(E.P.Rows("VC_VERSIONS").Where(r => AlmSite.Eq(r.Str("VC_TABLE"), E.Table) && Kinds.Same(r["VC_ID"], E.ID))
            .Select(r => { var v = ((Entity)Activator.CreateInstance(E.GetType())).Init(E.Conn, E.Table, (Row)r["VC_DATA"]); v.Version = (int)r["VC_NUMBER"]; return v; }));
        public List VersionsEx2() => Versions();
        public void Refresh() { }
    }

    public class VCS : VersionControl { internal VCS(Entity e) : base(e) { } }

    public class VersionData : IVersionData
    {
        readonly VersionControl _vc;
        internal VersionData(Entity e) { _vc = new VersionControl(e); }
        public bool IsCheckedOut => _vc.IsCheckedOut;
        public string CheckedOutBy => _vc.CheckedOutBy;
        public int Version => _vc.Version;
    }
}
