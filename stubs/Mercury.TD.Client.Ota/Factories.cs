// Stand-in for the ALM client API (OTA): lists, filters and factories. A factory serves the rows of
// one table within its scope (e.g. the design steps of one test); NewList and TDFilter select rows by
// field conditions written as ALM filter expressions ("'a' Or 'b'", "> 3", "x*", "^folder path^").
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace Mercury.TD.Client.Ota.QC9
{
    /// <summary>An indexed property (Name[key]) as the COM API has them.</summary>
    public sealed class Indexer<TKey, TValue>
    {
        readonly Func<TKey, TValue> _get; readonly Action<TKey, TValue> _set;
        public Indexer(Func<TKey, TValue> get, Action<TKey, TValue> set) { _get = get; _set = set; }
        public TValue this[TKey key] { get => _get(key); set => _set(key, value); }
    }

    public sealed class Indexer<TKey1, TKey2, TValue>
    {
        readonly Func<TKey1, TKey2, TValue> _get;
        public Indexer(Func<TKey1, TKey2, TValue> get) { _get = get; }
        public TValue this[TKey1 a, TKey2 b] => _get(a, b);
    }

    /// <summary>The API's collection: 1-based, enumerable.</summary>
    public class List : IList
    {
        readonly List<object> _items;
        public List() { _items = new List<object>(); }
        public List(IEnumerable<object> items) { _items = items.ToList(); }
        public int Count => _items.Count;
        [IndexerName("Item")]
        public dynamic this[object Index] => _items[Convert.ToInt32(Index) - 1];
        public void Add(object Item) => _items.Add(Item);
        public void Insert(int Pos, object Item) => _items.Insert(Pos - 1, Item);
        public void Remove(object Index) => _items.RemoveAt(Convert.ToInt32(Index) - 1);
        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    public class TDField
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    /// <summary>A filter bound to its factory; Text round-trips through NewList(text).</summary>
    public class TDFilter : ITDFilter2
    {
        internal readonly Factory F;
        internal Dictionary<string, string> Conditions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        internal Dictionary<string, int> Orders = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        internal Dictionary<string, short> Directions = new Dictionary<string, short>(StringComparer.OrdinalIgnoreCase);
        internal List<object[]> Cross = new List<object[]>();
        internal TDFilter(Factory f) { F = f; }

        [IndexerName("Filter")]
        public string this[string FieldName]
        {
            get => Conditions.TryGetValue(FieldName, out var v) ? v : "";
            set { if (string.IsNullOrEmpty(value)) Conditions.Remove(FieldName); else Conditions[FieldName] = value; }
        }
        public Indexer<string, int> Order => new Indexer<string, int>(get_Order, set_Order);
        public int get_Order(string FieldName) => Orders.TryGetValue(FieldName, out var v) ? v : 0;
        public void set_Order(string FieldName, int pVal) => Orders[FieldName] = pVal;
        public short get_OrderDirection(string FieldName) => Directions.TryGetValue(FieldName, out var v) ? v : (short)0;
        public void set_OrderDirection(string FieldName, short pVal) => Directions[FieldName] = pVal;
        public void Clear() { Conditions.Clear(); Orders.Clear(); Directions.Clear(); Cross.Clear(); }
        public List NewList() => F.NewList(this);
        public List Fields => new List(Conditions.Select(kv => (object)new TDField { Name = kv.Key, Value = kv.Value }));
        public void SetXFilter(string CrossEntities, bool Inclusive, string FilterText) => Cross.Add(new object[] { CrossEntities, Inclusive, FilterText });

        public string Text
        {
            get => JsonConvert.SerializeObject(new object[] { Conditions, Orders, Directions, Cross });
            set
            {
                Clear();
                if (string.IsNullOrWhiteSpace(value) || !value.TrimStart().StartsWith("[")) return;
                var a = JsonConvert.DeserializeObject<object[]>(value);
                Conditions = new Dictionary<string, string>(((Newtonsoft.Json.Linq.JToken)a[0]).ToObject<Dictionary<string, string>>(), StringComparer.OrdinalIgnoreCase);
                Orders = new Dictionary<string, int>(((Newtonsoft.Json.Linq.JToken)a[1]).ToObject<Dictionary<string, int>>(), StringComparer.OrdinalIgnoreCase);
                Directions = new Dictionary<string, short>(((Newtonsoft.Json.Linq.JToken)a[2]).ToObject<Dictionary<string, short>>(), StringComparer.OrdinalIgnoreCase);
                Cross = ((Newtonsoft.Json.Linq.JToken)a[3]).ToObject<List<object[]>>();
            }
        }

        public override string ToString() => Text;

        /// <summary>Does the row meet every field condition and cross filter?</summary>
        internal bool Match(Row r)
        {
            foreach (var c in Conditions)
                if (!Expr.Parse(c.Value).Eval(F.Conn, F.Table, r, c.Key)) return false;
            foreach (var x in Cross)
                if (CrossMatch(r, x[0].ToString(), x[2]?.ToString()) != Convert.ToBoolean(x[1])) return false;
            return true;
        }

        /// <summary>"THIS-Other[-config]": the row is related to some row of the other entity meeting the inner filter.</summary>
        bool CrossMatch(Row r, string name, string inner)
        {
            var parts = name.Split('-');
            string other = parts.Length > 2 && AlmSite.Eq(parts[2], "config") ? "TEST_CONFIGS" : AlmSite.Eq(parts[1], "Test") ? "TEST" : parts[1].ToUpperInvariant();
            var f = new Factory(F.Conn, other, null); var filter = new TDFilter(f) { Text = inner };
            var ids = new HashSet<int>(F.Conn.Project.Rows(other).Where(filter.Match).Select(o => Kinds.ToInt(o.Get(Kinds.IdColumn(other)))));
            var p = F.Conn.Project; var id = r.Get(Kinds.IdColumn(F.Table));
            bool In(object v) => ids.Contains(Kinds.ToInt(v));
            switch (F.Table.ToUpperInvariant() + ">" + other)
            {
                case "CYCLE>TEST": return p.Rows("TESTCYCL").Any(t => Kinds.Same(t.Get("TC_CYCLE_ID"), id) && In(t.Get("TC_TEST_ID")));
                case "CYCLE>TEST_CONFIGS": return p.Rows("TESTCYCL").Any(t => Kinds.Same(t.Get("TC_CYCLE_ID"), id) && In(t.Get("TC_TEST_CONFIG_ID")));
                case "TESTCYCL>TEST": return In(r.Get("TC_TEST_ID"));
                case "RUN>TEST": return In(r.Get("RN_TEST_ID"));
                case "COMPONENT>TEST": return p.Rows("BP_COMPONENT").Any(b => Kinds.Same(b.Get("BC_CO_ID"), id) && In(b.Get("BC_BPT_ID")));
                case "TEST>REQ": return p.Rows("REQ_COVER").Any(c => Kinds.Same(c.Get("RC_ENTITY_ID"), id) && In(c.Get("RC_REQ_ID")));
                case "REQ>TEST": return p.Rows("REQ_COVER").Any(c => Kinds.Same(c.Get("RC_REQ_ID"), id) && In(c.Get("RC_ENTITY_ID")));
                default: // a bug linked with the other entity
                    return p.Rows("LINK").Any(l => Kinds.Same(l.Get("LN_BUG_ID"), id) && AlmSite.Eq(l.Str("LN_ENTITY_TYPE"), other) && In(l.Get("LN_ENTITY_ID")));
            }
        }
    }

    /// <summary>An ALM filter expression: terms joined by And/Or/Not and brackets.</summary>
    internal abstract class Expr
    {
        internal abstract bool Eval(TDConnection c, string table, Row r, string field);

        static readonly Regex Tok = new Regex(@"\s*(\(|\)|""[^""]*""|'[^']*'|\^[^\^]*\^|<>|<=|>=|=|<|>|[^\s()""'<>=]+)");

        internal static Expr Parse(string text)
        {
            var toks = Tok.Matches(text ?? "").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
            int i = 0;
            Expr Or()
            {
                var e = And();
                while (i < toks.Count && toks[i] != ")")
                {
                    if (AlmSite.Eq(toks[i], "or")) i++;
                    var r = And(); var l = e; e = new Fn((c, t, row, f) => l.Eval(c, t, row, f) || r.Eval(c, t, row, f));
                }
                return e;
            }
            Expr And()
            {
                var e = Not();
                while (i < toks.Count && AlmSite.Eq(toks[i], "and")) { i++; var r = Not(); var l = e; e = new Fn((c, t, row, f) => l.Eval(c, t, row, f) && r.Eval(c, t, row, f)); }
                return e;
            }
            Expr Not()
            {
                if (i < toks.Count && AlmSite.Eq(toks[i], "not")) { i++; var e = Not(); return new Fn((c, t, row, f) => !e.Eval(c, t, row, f)); }
                if (i < toks.Count && toks[i] == "(") { i++; var e = Or(); i++; return e; }
                string op = "=";
                if (i < toks.Count && Regex.IsMatch(toks[i], "^(<>|<=|>=|=|<|>)$")) op = toks[i++];
                string v = i < toks.Count ? toks[i++] : "";
                return new Term(op, v);
            }
            return toks.Count == 0 ? new Fn((c, t, row, f) => true) : Or();
        }

        class Fn : Expr
        {
            readonly Func<TDConnection, string, Row, string, bool> _f;
            public Fn(Func<TDConnection, string, Row, string, bool> f) { _f = f; }
            internal override bool Eval(TDConnection c, string t, Row r, string f) => _f(c, t, r, f);
        }

        class Term : Expr
        {
            readonly string _op, _v; readonly bool _path;
            public Term(string op, string v)
            {
                _op = op; _path = v.Length > 1 && v[0] == '^' && v[v.Length - 1] == '^';
                _v = v.Length > 1 && (v[0] == '"' || v[0] == '\'' || _path) ? v.Substring(1, v.Length - 2) : v;
            }

            internal override bool Eval(TDConnection c, string table, Row r, string field)
            {
                if (_path)
                {
                    var path = c.ContainerPath(table, r);
                    return path != null && (AlmSite.Eq(path, _v) || path.StartsWith(_v + "\\", StringComparison.OrdinalIgnoreCase));
                }
                object actual = r.Get(field);
                if (actual == null && (field.EndsWith("FATHER_NAME", StringComparison.OrdinalIgnoreCase) || field.EndsWith("FOLDER_NAME", StringComparison.OrdinalIgnoreCase)))
                    actual = c.ContainerPath(table, r)?.Split('\\').Last();
                string a = actual is DateTime d ? d.ToString("yyyy-MM-dd") : actual?.ToString() ?? "";
                if (_op == "=" && _v.Contains("*"))
                    return Regex.IsMatch(a, "^" + Regex.Escape(_v).Replace("\\*", ".*") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                int cmp = decimal.TryParse(a, out var da) && decimal.TryParse(_v, out var dv) ? da.CompareTo(dv) : string.Compare(a, _v, StringComparison.OrdinalIgnoreCase);
                switch (_op)
                {
                    case "<>": return cmp != 0;
                    case "<": return cmp < 0;
                    case ">": return cmp > 0;
                    case "<=": return cmp <= 0;
                    case ">=": return cmp >= 0;
                    default: return cmp == 0;
                }
            }
        }
    }

    /// <summary>The rows of one table within a scope (column values the rows share, set on AddItem too).</summary>
    public class Factory : IBaseFactory, ISupportCopyPaste
    {
        internal readonly TDConnection Conn;
        internal readonly string Table;
        internal readonly Row Scope;
        internal Type ItemType;

        internal Factory(TDConnection conn, string table, Row scope, Type itemType = null)
        {
            Conn = conn; Table = table; Scope = scope ?? new Row(); ItemType = itemType ?? Kinds.Of(table)?.Type ?? typeof(Entity);
        }

        internal AlmProject P => Conn.Project;
        internal IEnumerable<Row> ScopeRows() => P.Rows(Table).Where(r => Scope.All(s => Kinds.Same(r.Get(s.Key), s.Value)));
        internal dynamic Wrap(Row r) => Conn.Wrap(ItemType, r, Table);

        [IndexerName("Item")]
        public dynamic this[object ItemKey]
        {
            get
            {
                if (ItemKey is Entity e) return e;
                var row = P.Find(Table, ItemKey) ?? Conn.VirtualRow(Table, ItemKey);
                if (row == null) throw new COMException("Failed to get " + Table + " item " + ItemKey + ": item not found");
                return Wrap(row);
            }
        }

        public dynamic Filter => new TDFilter(this);

        public List NewList(string Filter = "")
        {
            var f = new TDFilter(this);
            if (Filter != null && Filter.StartsWith("[force_refresh]")) Filter = Filter.Substring(15);
            f.Text = Filter;
            return NewList(f);
        }

        internal List NewList(TDFilter f)
        {
            IEnumerable<Row> rows = ScopeRows().Where(f.Match).ToList();
            IOrderedEnumerable<Row> sorted = rows.OrderBy(r => 0);
            foreach (var o in f.Orders.OrderBy(o => o.Value))
            {
                Func<Row, object> key = r => r.Get(o.Key) is IComparable c && !(c is string) ? c : (object)(r.Get(o.Key)?.ToString() ?? "");
                sorted = f.get_OrderDirection(o.Key) == 1 ? sorted.ThenByDescending(key) : sorted.ThenBy(key);
            }
            var idc = Kinds.IdColumn(Table);
            if (idc != null) sorted = sorted.ThenBy(r => Kinds.ToInt(r.Get(idc)));
            return new List(sorted.Select(r => (object)Wrap(r)));
        }

        /// <summary>A new item in this scope; a string names it.</summary>
        public dynamic AddItem(object ItemData)
        {
            var row = new Row(Scope);
            var k = Kinds.Of(ItemType);
            if (ItemData is string s && k?.Name != null) row[k.Name] = s;
            Init(row, ItemData);
            P.AddRow(Table, row);
            var e = (Entity)Wrap(row);
            if (ItemData == null || ItemData is DBNull) { P.Rows(Table).Remove(row); e.Virtual = true; }
            Added(e, ItemData);
            return e;
        }

        internal virtual void Init(Row row, object data) { }
        internal virtual void Added(Entity e, object data) { }

        public void RemoveItem(object ItemKey)
        {
            if (ItemKey is List l) { foreach (var i in l.Cast<object>().ToList()) RemoveItem(i); return; }
            var row = ItemKey is Entity e ? e.Row : P.Find(Table, ItemKey);
            if (row == null) throw new COMException("Failed to remove " + Table + " item " + ItemKey + ": item not found");
            var id = row.Get(Kinds.IdColumn(Table));
            P.Rows(Table).Remove(row);
            P.Rows("LOCKS").RemoveAll(lk => AlmSite.Eq(lk.Str("LK_OBJECT_TYPE"), Table) && Kinds.Same(lk.Get("LK_OBJECT_KEY"), id));
            Conn.Audit("DELETE", Table, id?.ToString(), "");
        }

        public void Mail(object Items, string SendTo, string SendCc = "", int Option = 0, string Subject = "", string Comment = "") =>
            P.Mails.Add(new SentMail { To = SendTo, Cc = SendCc, From = Conn.UserName, Subject = Subject, Body = Comment, Attachments = Items });

        /// <summary>Copies the rows whose IDs are listed (comma separated) as clipboard text.</summary>
        public string CopyToClipBoard(string IDSFilter, int mode = 0, string Path = "") =>
            JsonConvert.SerializeObject(IDSFilter.Split(new[] { ',', ' ', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(id => P.Find(Table, id)).Where(r => r != null));
        public string CopyToClipBoard(object IDSFilter, int mode = 0, string Path = "") => CopyToClipBoard(IDSFilter?.ToString() ?? "", mode, Path);

        /// <summary>Adds copies of the clipboard rows under the target parent (or their own parent).</summary>
        public void PasteFromClipBoard(string ClipboardData, string TargetID = "", int mode = 0, int OrderID = -1)
        {
            var k = Kinds.Of(Table);
            foreach (var src in JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(ClipboardData))
            {
                var row = new Row(src); row.Remove(k.Id);
                if (!string.IsNullOrEmpty(TargetID) && k.Parent != null) row[k.Parent] = Kinds.ToInt(TargetID);
                while (k.Name != null && ScopeRows().Any(r => AlmSite.Eq(r.Str(k.Name), row.Str(k.Name)) && Kinds.Same(r.Get(k.Parent ?? k.Id), row.Get(k.Parent ?? k.Id))))
                    row[k.Name] = row.Str(k.Name) + "_Copy";
                P.AddRow(Table, row);
                // A test is pasted with its design steps, in their order.
                if (Table == "TEST")
                    foreach (var ds in P.Rows("DESSTEPS").Where(r => Kinds.Same(r.Get("DS_TEST_ID"), src[k.Id])).OrderBy(r => Kinds.ToInt(r.Get("DS_STEP_ORDER"))).ThenBy(r => Kinds.ToInt(r["DS_ID"])).ToList())
                    {
                        var step = new Row(ds) { ["DS_TEST_ID"] = row[k.Id] }; step.Remove("DS_ID");
                        P.AddRow("DESSTEPS", step);
                    }
                // A requirement or test copy that had to be renamed is reported as an error carrying the new name after a newline.
                if (Table == "REQ" && row.Str(k.Name) != Convert.ToString(src[k.Name])) throw new COMException("A requirement with this name exists; the copy was renamed\n" + row.Str(k.Name), -2147219449);
                if (Table == "TEST" && row.Str(k.Name) != Convert.ToString(src[k.Name])) throw new COMException("A test with this name exists; the copy was renamed\n" + row.Str(k.Name), -2147220449);
            }
        }
        public void PasteFromClipBoard(string ClipboardData, object TargetID, int mode = 0, int OrderID = -1) => PasteFromClipBoard(ClipboardData, TargetID?.ToString() ?? "", mode, OrderID);
    }

    public class ReqFactory : Factory, IReqFactory6
    {
        internal ReqFactory(TDConnection c) : base(c, "REQ", null) { }
        internal override void Init(Row row, object data) { if (row.Get("RQ_FATHER_ID") == null) row["RQ_FATHER_ID"] = 0; if (row.Get("RQ_TYPE_ID") == null) row["RQ_TYPE_ID"] = "Undefined"; row["RQ_REQ_AUTHOR"] = Conn.UserName; row["RQ_REQ_DATE"] = DateTime.Today; }
        public List GetChildrenList(int FatherID) => new List(P.Rows("REQ").Where(r => Kinds.Same(r.Get("RQ_FATHER_ID"), FatherID)).Select(r => (object)Wrap(r)));
        public List GetFilteredChildrenList(int FatherID, object Filter) =>
            new List(GetChildrenList(FatherID).Cast<Entity>().Where(e => !(Filter is TDFilter f) || f.Match(e.Row)));
    }

    public class TestFactory : Factory
    {
        internal TestFactory(TDConnection c, Row scope) : base(c, "TEST", scope) { }
        internal override void Init(Row row, object data)
        {
            if (row.Get("TS_TYPE") == null) row["TS_TYPE"] = "MANUAL";
            row["TS_CREATION_DATE"] = DateTime.Today; row["TS_RESPONSIBLE"] = Conn.UserName;
        }
    }

    public class DesignStepFactory : Factory
    {
        internal DesignStepFactory(TDConnection c, Row scope) : base(c, "DESSTEPS", scope) { }
        internal override void Init(Row row, object data) => row["DS_STEP_ORDER"] = ScopeRows().Count() + 1;
    }

    public class TestConfigFactory : Factory { internal TestConfigFactory(TDConnection c, Row scope) : base(c, "TEST_CONFIGS", scope) { } }
    public class TestParameterFactory : Factory, ITestParameterFactory { internal TestParameterFactory(TDConnection c, Row scope) : base(c, "TEST_PARAMS", scope) { } }
    public class ParameterValueFactory : Factory { internal ParameterValueFactory(TDConnection c, Row scope) : base(c, "RUN_PARAMS", scope) { } }
    public class BugFactory : Factory
    {
        internal BugFactory(TDConnection c) : base(c, "BUG", null) { }
        internal override void Init(Row row, object data) { row["BG_DETECTED_BY"] = Conn.UserName; row["BG_DETECTION_DATE"] = DateTime.Today; row["BG_STATUS"] = "New"; }
    }

    public class TestFolderFactory : Factory, ITestFolderFactory
    {
        internal TestFolderFactory(TDConnection c, Row scope) : base(c, "ALL_LISTS", scope, typeof(TestFolder)) { }
        public dynamic Root => Wrap(P.Find("ALL_LISTS", 2));
    }

    public class TestSetFactory : Factory
    {
        internal TestSetFactory(TDConnection c, Row scope) : base(c, "CYCLE", scope) { }
        internal override void Init(Row row, object data) { if (row.Get("CY_FOLDER_ID") == null) row["CY_FOLDER_ID"] = 0; row["CY_STATUS"] = "Open"; }
    }

    public class TestLabFolderFactory : Factory
    {
        internal TestLabFolderFactory(TDConnection c, Row scope) : base(c, "CYCL_FOLD", scope, typeof(TestLabFolder)) { }
        public dynamic Root => Wrap(P.Find("CYCL_FOLD", 0));
    }

    /// <summary>Test instances of a test set; AddItem takes the test (or its ID).</summary>
    public class TSTestFactory : Factory
    {
        internal TSTestFactory(TDConnection c, Row scope) : base(c, "TESTCYCL", scope) { }
        internal override void Init(Row row, object data)
        {
            if (data != null && !(data is DBNull)) row["TC_TEST_ID"] = Kinds.ToInt(data is object[] a ? a[0] : data);
            row["TC_STATUS"] = "No Run";
            row["TC_TEST_INSTANCE"] = ScopeRows().Count(r => Kinds.Same(r.Get("TC_TEST_ID"), row.Get("TC_TEST_ID"))) + 1;
        }
    }

    public class RunFactory : Factory
    {
        internal RunFactory(TDConnection c, Row scope) : base(c, "RUN", scope) { }
        internal override void Init(Row row, object data)
        {
            row["RN_STATUS"] = "Not Completed"; row["RN_TESTER_NAME"] = Conn.UserName; row["RN_DURATION"] = 0;
            row["RN_EXECUTION_DATE"] = DateTime.Today; row["RN_EXECUTION_TIME"] = DateTime.Now.ToString("HH:mm:ss");
        }
    }

    public class StepFactory : Factory
    {
        internal StepFactory(TDConnection c, Row scope) : base(c, "STEP", scope) { }
        internal override void Init(Row row, object data) { row["ST_STATUS"] = "No Run"; row["ST_STEP_ORDER"] = ScopeRows().Count() + 1; }
    }

    public class ComponentFactory : Factory { internal ComponentFactory(TDConnection c, Row scope) : base(c, "COMPONENT", scope) { } }
    public class ComponentStepFactory : Factory { internal ComponentStepFactory(TDConnection c, Row scope) : base(c, "COMPONENT_STEP", scope) { } }
    public class ComponentParamFactory : Factory { internal ComponentParamFactory(TDConnection c, Row scope) : base(c, "FRAMEWORK_PARAM", scope) { } }
    public class BPComponentFactory : Factory { internal BPComponentFactory(TDConnection c, Row scope) : base(c, "BP_COMPONENT", scope) { } }

    public class ComponentFolderFactory : Factory, IComponentFolderFactory
    {
        internal ComponentFolderFactory(TDConnection c, Row scope) : base(c, "COMPONENT_FOLDER", scope) { }
        public dynamic Root() => Wrap(P.Find("COMPONENT_FOLDER", 1));
        object IComponentFolderFactory.this[object ItemKey] => this[ItemKey];
    }

    public class QCResourceFactory : Factory { internal QCResourceFactory(TDConnection c, Row scope) : base(c, "RESOURCES", scope) { } }
    public class QCResourceFolderFactory : Factory
    {
        internal QCResourceFolderFactory(TDConnection c, Row scope) : base(c, "RESOURCE_FOLDERS", scope) { }
        public dynamic Root => Wrap(P.Find("RESOURCE_FOLDERS", 1));
    }

    public class ReleaseFactory : Factory { internal ReleaseFactory(TDConnection c, Row scope) : base(c, "RELEASES", scope) { } }
    public class CycleFactory : Factory { internal CycleFactory(TDConnection c, Row scope) : base(c, "RELEASE_CYCLES", scope) { } }
    public class ReleaseFolderFactory : Factory
    {
        internal ReleaseFolderFactory(TDConnection c, Row scope) : base(c, "RELEASE_FOLDERS", scope) { }
        public dynamic Root => Wrap(P.Find("RELEASE_FOLDERS", 1));
    }

    public class AttachmentFactory : Factory
    {
        internal AttachmentFactory(TDConnection c, Entity owner) : base(c, "CROS_REF", new Row { ["CR_ENTITY"] = owner.Table, ["CR_KEY_1"] = owner.ID }) { }
        internal override void Init(Row row, object data) { row["CR_REF_TYPE_ID"] = 1; if (data is string s) { row.Remove("CR_REFERENCE"); } }
        internal override void Added(Entity e, object data) { if (data is string s) ((Attachment)e).FileName = s; }
        public new void RemoveItem(object ItemKey)
        {
            var a = ItemKey as Attachment ?? (Attachment)this[ItemKey];
            var file = a.ServerFileName;
            base.RemoveItem(a);
            if (System.IO.File.Exists(file)) System.IO.File.Delete(file);
        }
    }

    /// <summary>Bug links of an entity (AddItem takes the bug) or of a bug (AddItem takes the linked entity).</summary>
    public class LinkFactory : Factory, ILinkFactory
    {
        readonly string _bugColumn;
        internal LinkFactory(TDConnection c, Row scope, string bugColumn) : base(c, "LINK", scope) { _bugColumn = bugColumn; }
        internal override void Init(Row row, object data)
        {
            if (_bugColumn != null) { row[_bugColumn] = Kinds.ToInt(data); return; }
            var e = data as Entity ?? (Entity)Conn.BugFactory[data];
            row["LN_ENTITY_TYPE"] = e.Table; row["LN_ENTITY_ID"] = e.ID;
        }
    }

    /// <summary>Traces of a requirement: direction 0 lists those traced from other requirements to it, 1 those from it.</summary>
    public class ReqTraceFactory : Factory
    {
        readonly int _dir; readonly object _req;
        internal ReqTraceFactory(TDConnection c, Req req, int dir) : base(c, "REQ_TRACE", new Row { [dir == 0 ? "RT_TO_REQ_ID" : "RT_FROM_REQ_ID"] = req.ID }) { _dir = dir; _req = req.ID; }
        internal override void Init(Row row, object data) => row[_dir == 0 ? "RT_FROM_REQ_ID" : "RT_TO_REQ_ID"] = Kinds.ToInt(data);
    }

    public class ReqCoverageFactory : Factory { internal ReqCoverageFactory(TDConnection c, Row scope) : base(c, "REQ_COVER", scope) { } internal override void Init(Row row, object data) { row["RC_ENTITY_ID"] = Kinds.ToInt(data); row["RC_ENTITY_TYPE"] = "TEST"; } }
    public class CoverageFactory : Factory { internal CoverageFactory(TDConnection c, Row scope) : base(c, "REQ_COVER", scope) { } internal override void Init(Row row, object data) => row["RC_REQ_ID"] = Kinds.ToInt(data); }
    public class UserAssetFactory : Factory { internal UserAssetFactory(TDConnection c) : base(c, "USER_ASSETS", null) { } }

    public class AuditRecordFactory : Factory, IAuditRecordAdder
    {
        internal AuditRecordFactory(TDConnection c) : base(c, "AUDIT_LOG", null) { }
        public void AddAuditRecord(AuditRecordData data) => Conn.Audit(data.Action, data.EntityType, data.EntityID, data.Description);
    }

    public class AuditRecordData
    {
        public string Action { get; set; }
        public string EntityType { get; set; }
        public string EntityID { get; set; }
        public string Description { get; set; }
    }

    /// <summary>An asset relation: the owner entity uses the related one.</summary>
    public class AssetRelation : Entity
    {
        internal static List Of(TDConnection c, string side, Entity e) => new List(c.Project.Rows("ASSET_RELATIONS")
            .Where(r => AlmSite.Eq(r.Str(side + "_TYPE"), e.Table) && Kinds.Same(r.Get(side + "_ID"), e.ID)).Select(r => (object)c.Wrap(typeof(AssetRelation), r, "ASSET_RELATIONS")));
    }

    public class UserAsset : Entity { }

    /// <summary>Tree nodes by path ("Subject\A\B"), by ID or as given.</summary>
    public class TreeManager
    {
        readonly TDConnection _c; readonly string _table; readonly Type _type;
        internal TreeManager(TDConnection c, string table, Type type) { _c = c; _table = table; _type = type; }
        [IndexerName("Item")]
        public dynamic this[object key] => get_NodeByPath(key);
        public Indexer<object, dynamic> NodeByPath => new Indexer<object, dynamic>(get_NodeByPath, null);
        public dynamic get_NodeByPath(object Path)
        {
            if (Path is Entity e) return _c.Wrap(_type, e.Row, _table);
            var row = Path is int ? _c.Project.Find(_table, Path) : _c.Project.Rows(_table).FirstOrDefault(r => AlmSite.Eq(((TreeEntity)_c.Wrap(_type, r, _table)).Path, Path?.ToString()?.Trim('\\')));
            if (row == null) throw new COMException("Node not found: " + Path);
            return _c.Wrap(_type, row, _table);
        }
        public dynamic TreeRoot(string RootName) => get_NodeByPath(RootName);
    }

    public class TestSetTreeManager : TreeManager
    {
        internal TestSetTreeManager(TDConnection c) : base(c, "CYCL_FOLD", typeof(TestSetFolder)) { }
        public dynamic Root => get_NodeByPath(0);
    }
}
