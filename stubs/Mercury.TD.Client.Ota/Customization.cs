// Stand-in for the ALM client API (OTA): project customization. Fields are the project's
// SYSTEM_FIELD rows (so SQL updates of SYSTEM_FIELD show here), lists are node trees, groups and
// users come from the project, requirement types are REQ_TYPE rows, and permissions, actions and
// module access are kept per group. Changes take effect at once; Load and Commit have nothing to do.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Mercury.TD.Client.Ota.QC9
{
    public static class Constants
    {
        /// <summary>Field types (CustomizationField.Type).</summary>
        public static class TDFIELD_TYPE
        {
            public const int TDTYPE_NUMBER = 0, TDTYPE_STRING = 3, TDTYPE_MEMO = 4, TDTYPE_DATE = 5, TDTYPE_TIME = 6, TDTYPE_LIST = 7, TDTYPE_USER = 8,
                TDTYPE_DATETIME = 9, TDTYPE_REFERENCE = 10, TDTYPE_RELEASECYCLE = 11, TDTYPE_CYCLE = 12, TDTYPE_CYCLECYCLEFOLDER = 13;
        }
    }

    /// <summary>Field types of release and cycle fields (single and multi value).</summary>
    public static class FieldTypes
    {
        public const int Release = Constants.TDFIELD_TYPE.TDTYPE_REFERENCE, ReleaseList = Constants.TDFIELD_TYPE.TDTYPE_RELEASECYCLE,
            ReleaseCycle = Constants.TDFIELD_TYPE.TDTYPE_CYCLE, ReleaseCycleList = Constants.TDFIELD_TYPE.TDTYPE_CYCLECYCLEFOLDER;
    }

    public enum TDOlePropertyTypes { ptNUMBER = 0, ptSTRING = 3, ptMEMO = 4, ptDATE = 5, ptTIME = 6, ptLIST = 7, ptUSERS = 8 }
    public enum tagTDAPI_ATTACH_TYPE { TDATT_FILE = 1, TDATT_INTERNET = 2 }
    public enum eAttachmentInfo { FILE_NAME = 0, FILE_SIZE = 1, FILE_DATE = 2 }

    /// <summary>Attachment fields by name: the name less its first three letters is the field key.</summary>
    public enum AttachmentFieldEnum { AttFileName }

    /// <summary>What TemplateManager[domain, project] gives for a project linked to the template.</summary>
    public enum OLETemplateType { olsTemplateEnabled = 0, olsTemplateDisabled = 1 }

    public class Customization
    {
        readonly TDConnection _c;
        internal Customization(TDConnection c) { _c = c; }
        AlmProject P => _c.Project;
        public void Load() { }
        public void Commit() { }
        public void IncrementServerVersion() => P.Permissions["SERVER_VERSION"] = Perm(P, "SERVER_VERSION", 0) + 1;
        public dynamic Fields => new CustomizationFields(P);
        public dynamic Lists => new CustomizationLists(P);
        public dynamic Types => new CustomizationTypes(P);
        public dynamic Users => new CustomizationUsers(P);
        public dynamic UsersGroups => new CustomizationUsersGroups(P);
        public dynamic Permissions => new CustomizationPermissions(P);
        public dynamic Actions => new CustomizationActions(P);
        public dynamic Modules => new CustomizationModules(P);

        internal static T Perm<T>(AlmProject p, string key, T dflt) => p.Permissions.TryGetValue(key, out var v) ? (T)v : dflt;

        internal static Row NewFieldRow(string table, string column, string label, string type) => new Row
        {
            ["SF_TABLE_NAME"] = table, ["SF_COLUMN_NAME"] = column, ["SF_USER_LABEL"] = label, ["SF_COLUMN_TYPE"] = type, ["SF_IS_ACTIVE"] = "Y",
            ["SF_IS_SYSTEM"] = "Y", ["SF_IS_HISTORY"] = "N", ["SF_IS_VIRTUAL"] = "N", ["SF_IS_REQUIRED"] = "N", ["SF_IS_VERIFY"] = "N",
            ["SF_IS_SEARCHABLE"] = "Y", ["SF_IS_MULTIVALUE"] = "N", ["SF_CAN_FILTER"] = "Y", ["SF_IS_VERSION_CONTROL"] = "N", ["SF_FIELD_SIZE"] = type == "memo" ? -1 : 255,
        };

        /// <summary>The system fields of a new project: ID, name, parent and a few more per entity table.</summary>
        internal static void SeedFields(AlmProject p)
        {
            void F(string table, string spec)
            {
                foreach (var f in spec.Split(';'))
                {
                    var a = f.Split(':');
                    var row = p.AddRow("SYSTEM_FIELD", NewFieldRow(table, a[0], a[1], a.Length > 2 ? a[2] : "char"));
                    if (a.Length > 3) row["SF_EDIT_STYLE"] = a[3];
                    if (a.Length > 4) { row["SF_ROOT_ID"] = a[4]; p.AddList(a[4]); }
                }
            }
            F("REQ", "RQ_REQ_ID:Req ID:number;RQ_REQ_NAME:Name;RQ_FATHER_ID:Father ID:number;RQ_TYPE_ID:Type:char:ReqTypeCombo;RQ_REQ_COMMENT:Description:memo;RQ_REQ_STATUS:Direct Cover Status:char:ListCombo:Req Status;RQ_REQ_AUTHOR:Author:char:UserCombo;RQ_REQ_PRIORITY:Priority:char:ListCombo:Priority;RQ_REQ_DATE:Creation Date:date:DateCombo;RQ_TARGET_REL:Target Release:char:ReleaseMultiTreeCombo;RQ_TARGET_RCYC:Target Cycle:char:ReleaseCycleMultiTreeCombo;RQ_REQ_RICH_CONTENT:Rich Text:memo;RQ_VC_STATUS:Version Status;RQ_VC_VERSION_NUMBER:Version:number;RQ_VC_CHECKOUT_USER_NAME:Checked Out By:char:UserCombo");
            F("TEST", "TS_TEST_ID:Test ID:number;TS_NAME:Test Name;TS_SUBJECT:Subject:number:TreeCombo;TS_TYPE:Type:char:ListCombo:Test Type;TS_STATUS:Status:char:ListCombo:Plan Status;TS_RESPONSIBLE:Designer:char:UserCombo;TS_CREATION_DATE:Creation Date:date:DateCombo;TS_DESCRIPTION:Description:memo;TS_DEV_COMMENTS:Comments:memo;TS_VC_STATUS:Version Status;TS_VC_VERSION_NUMBER:Version:number");
            F("DESSTEPS", "DS_ID:Step ID:number;DS_STEP_NAME:Step Name;DS_DESCRIPTION:Description:memo;DS_EXPECTED:Expected Result:memo;DS_STEP_ORDER:Step Order:number;DS_TEST_ID:Test ID:number;DS_LINK_TEST:Call Test:number");
            F("TEST_CONFIGS", "TSC_ID:Configuration ID:number;TSC_NAME:Name;TSC_TEST_ID:Test ID:number;TSC_DESC:Description:memo");
            F("TEST_PARAMS", "TP_ID:Parameter ID:number;TP_NAME:Name;TP_DESC:Description:memo;TP_DEFAULT_VALUE:Default Value");
            F("CYCLE", "CY_CYCLE_ID:Test Set ID:number;CY_CYCLE:Test Set;CY_FOLDER_ID:Folder ID:number;CY_STATUS:Status:char:ListCombo:Cycle Status;CY_COMMENT:Description:memo;CY_ASSIGN_RCYC:Target Cycle:char:ReleaseCycleSingleTreeCombo");
            F("CYCL_FOLD", "CF_ITEM_ID:Folder ID:number;CF_ITEM_NAME:Name;CF_FATHER_ID:Father ID:number;CF_DESCR:Description:memo");
            F("ALL_LISTS", "AL_ITEM_ID:Folder ID:number;AL_DESCRIPTION:Name;AL_FATHER_ID:Father ID:number;AL_MEMO:Description:memo");
            F("TESTCYCL", "TC_TESTCYCL_ID:Test Instance ID:number;TC_CYCLE_ID:Test Set ID:number;TC_TEST_ID:Test ID:number;TC_STATUS:Status:char:ListCombo:Status;TC_TESTER_NAME:Responsible Tester:char:UserCombo;TC_TEST_CONFIG_ID:Configuration ID:number");
            F("RUN", "RN_RUN_ID:Run ID:number;RN_RUN_NAME:Run Name;RN_STATUS:Status:char:ListCombo:Status;RN_TESTER_NAME:Tester:char:UserCombo;RN_EXECUTION_DATE:Exec Date:date:DateCombo;RN_EXECUTION_TIME:Exec Time;RN_DURATION:Duration:number;RN_TEST_ID:Test ID:number;RN_CYCLE_ID:Test Set ID:number;RN_TESTCYCL_ID:Test Instance ID:number;RN_ASSIGN_RCYC:Target Cycle:char:ReleaseCycleSingleTreeCombo");
            F("STEP", "ST_ID:Step ID:number;ST_STEP_NAME:Step Name;ST_STATUS:Status:char:ListCombo:Status;ST_DESCRIPTION:Description:memo;ST_EXPECTED:Expected:memo;ST_ACTUAL:Actual:memo;ST_EXECUTION_DATE:Exec Date:date:DateCombo;ST_EXECUTION_TIME:Exec Time;ST_RUN_ID:Run ID:number;ST_STEP_ORDER:Step Order:number");
            F("BUG", "BG_BUG_ID:Defect ID:number;BG_SUMMARY:Summary;BG_STATUS:Status:char:ListCombo:Bug Status;BG_DETECTED_BY:Detected By:char:UserCombo;BG_RESPONSIBLE:Assigned To:char:UserCombo;BG_DETECTION_DATE:Detected on Date:date:DateCombo;BG_DESCRIPTION:Description:memo;BG_DEV_COMMENTS:Comments:memo;BG_PRIORITY:Priority:char:ListCombo:Priority;BG_SEVERITY:Severity:char:ListCombo:Severity;BG_DETECTED_IN_REL:Detected in Release:char:ReleaseSingleTreeCombo;BG_DETECTED_IN_RCYC:Detected in Cycle:char:ReleaseCycleSingleTreeCombo;BG_TARGET_IN_REL:Target Release:char:ReleaseSingleTreeCombo;BG_TARGET_IN_RCYC:Target Cycle:char:ReleaseCycleSingleTreeCombo");
            F("COMPONENT", "CO_ID:Component ID:number;CO_NAME:Name;CO_FOLDER_ID:Folder ID:number;CO_STATUS:Status:char:ListCombo:Component Status;CO_DESC:Description:memo;CO_VC_STATUS:Version Status;CO_VC_CHECKOUT_USER_NAME:Checked Out By:char:UserCombo");
            F("COMPONENT_STEP", "CS_STEP_ID:Step ID:number;CS_STEP_NAME:Step Name;CS_DESCRIPTION:Description:memo;CS_EXPECTED:Expected:memo;CS_COMPONENT_ID:Component ID:number");
            F("FRAMEWORK_PARAM", "FP_ID:Parameter ID:number;FP_NAME:Name;FP_DESC:Description:memo;FP_COMPONENT_ID:Component ID:number");
            F("COMPONENT_FOLDER", "FC_ID:Folder ID:number;FC_NAME:Name;FC_FATHER_ID:Father ID:number;FC_DESC:Description:memo");
            F("RESOURCES", "RSC_ID:Resource ID:number;RSC_NAME:Name;RSC_PARENT_ID:Parent ID:number;RSC_TYPE:Type;RSC_DESCRIPTION:Description:memo;RSC_VC_STATUS:Version Status;RSC_VC_CHECKOUT_USER_NAME:Checked Out By:char:UserCombo");
            F("RESOURCE_FOLDERS", "RFO_ID:Folder ID:number;RFO_NAME:Name;RFO_PARENT_ID:Parent ID:number;RFO_DESCRIPTION:Description:memo");
            F("RELEASES", "REL_ID:Release ID:number;REL_NAME:Name;REL_PARENT_ID:Parent ID:number;REL_START_DATE:Start Date:date:DateCombo;REL_END_DATE:End Date:date:DateCombo");
            F("RELEASE_CYCLES", "RCYC_ID:Cycle ID:number;RCYC_NAME:Name;RCYC_PARENT_ID:Release ID:number");
            foreach (var l in new[] { ("Status", "No Run,Not Completed,Passed,Failed,Blocked,N/A"), ("Bug Status", "New,Open,Fixed,Closed,Rejected,Reopen"),
                ("Priority", "1-Low,2-Medium,3-High,4-Very High,5-Urgent"), ("Severity", "1-Low,2-Medium,3-High,4-Very High,5-Urgent"), ("Test Type", "MANUAL,BUSINESS-PROCESS"),
                ("Plan Status", "Design,Imported,Ready,Repair"), ("Req Status", "Not Covered,Not Completed,Passed,Failed,N/A"), ("Cycle Status", "Open,Closed"), ("Component Status", "Ready,Under Development,Maintenance,Error") })
                foreach (var i in l.Item2.Split(',')) p.AddList(l.Item1, i);
        }
    }

    public class CustomizationFields
    {
        readonly AlmProject _p;
        internal CustomizationFields(AlmProject p) { _p = p; }
        IEnumerable<Row> Of(string table) => _p.Rows("SYSTEM_FIELD").Where(r => AlmSite.Eq(r.Str("SF_TABLE_NAME"), table));

        /// <summary>[table] gives the table's fields, [table, column] one field.</summary>
        [IndexerName("Field")]
        public dynamic this[string TableName, string FieldName = null]
        {
            get
            {
                if (FieldName == null) return get_Fields(TableName);
                var r = Of(TableName).FirstOrDefault(x => AlmSite.Eq(x.Str("SF_COLUMN_NAME"), FieldName));
                if (r == null) throw new System.Runtime.InteropServices.COMException("Field " + TableName + "." + FieldName + " not found");
                return new CustomizationField(_p, r);
            }
        }

        public Indexer<string, List> Fields => new Indexer<string, List>(get_Fields, null);
        public List get_Fields(string TableName) => new List(Of(TableName).Select(r => (object)new CustomizationField(_p, r)));

        /// <summary>A new user field (PREFIX_USER_nn) on the table.</summary>
        public CustomizationField AddActiveField(string TableName) => Add(TableName, "char");
        public CustomizationField AddActiveMemoField(string TableName) => Add(TableName, "memo");

        CustomizationField Add(string table, string type)
        {
            var sample = Of(table).First().Str("SF_COLUMN_NAME");
            string prefix = sample.Substring(0, sample.IndexOf('_'));
            int n = Of(table).Count(r => r.Str("SF_COLUMN_NAME").StartsWith(prefix + "_USER_")) + 1;
            var row = _p.AddRow("SYSTEM_FIELD", Customization.NewFieldRow(table, prefix + (type == "memo" ? "_USER_TEMPLATE_" : "_USER_") + n.ToString("00"), "", type));
            row["SF_IS_SYSTEM"] = "N";
            return new CustomizationField(_p, row);
        }
    }

    /// <summary>One field: a SYSTEM_FIELD row.</summary>
    public class CustomizationField
    {
        readonly AlmProject _p; internal readonly Row R;
        internal CustomizationField(AlmProject p, Row r) { _p = p; R = r; }
        bool Flag(string c) => R.Str(c) == "Y";
        void Flag(string c, bool v) => R[c] = v ? "Y" : "N";

        public string ColumnName => R.Str("SF_COLUMN_NAME");
        public string Name => ColumnName;
        public string UserLabel { get => R.Str("SF_USER_LABEL"); set => R["SF_USER_LABEL"] = value; }
        public string ColumnType => R.Str("SF_COLUMN_TYPE");
        public string UserColumnType { get => ColumnType; set => R["SF_COLUMN_TYPE"] = value; }
        public string EditStyle { get => R.Str("SF_EDIT_STYLE"); set => R["SF_EDIT_STYLE"] = value; }
        public string EditMask { get => R.Str("SF_EDIT_MASK"); set => R["SF_EDIT_MASK"] = value; }
        public int FieldSize { get => Kinds.ToInt(R.Get("SF_FIELD_SIZE")); set => R["SF_FIELD_SIZE"] = value; }
        public bool IsActive { get => Flag("SF_IS_ACTIVE"); set => Flag("SF_IS_ACTIVE", value); }
        public bool IsSystem => Flag("SF_IS_SYSTEM");
        public bool IsHistory { get => Flag("SF_IS_HISTORY"); set => Flag("SF_IS_HISTORY", value); }
        public bool IsRequired { get => Flag("SF_IS_REQUIRED"); set => Flag("SF_IS_REQUIRED", value); }
        public bool IsVerify { get => Flag("SF_IS_VERIFY"); set => Flag("SF_IS_VERIFY", value); }
        public bool IsSearchable { get => Flag("SF_IS_SEARCHABLE"); set => Flag("SF_IS_SEARCHABLE", value); }
        public bool IsMultiValue { get => Flag("SF_IS_MULTIVALUE"); set => Flag("SF_IS_MULTIVALUE", value); }
        public bool IsCanFilter { get => Flag("SF_CAN_FILTER"); set => Flag("SF_CAN_FILTER", value); }
        public bool VersionControl { get => Flag("SF_IS_VERSION_CONTROL"); set => Flag("SF_IS_VERSION_CONTROL", value); }

        /// <summary>The field type (Constants.TDFIELD_TYPE), from the edit style and column type unless set.</summary>
        public int Type
        {
            get
            {
                if (R.Get("SF_DATA_TYPE") != null) return Kinds.ToInt(R["SF_DATA_TYPE"]);
                switch (EditStyle)
                {
                    case "ListCombo": case "TreeCombo": return 7;
                    case "UserCombo": return 8;
                    case "ReleaseSingleTreeCombo": return FieldTypes.Release;
                    case "ReleaseMultiTreeCombo": return FieldTypes.ReleaseList;
                    case "ReleaseCycleSingleTreeCombo": return FieldTypes.ReleaseCycle;
                    case "ReleaseCycleMultiTreeCombo": return FieldTypes.ReleaseCycleList;
                }
                return ColumnType == "memo" ? 4 : ColumnType == "number" ? 0 : ColumnType == "date" ? 5 : 3;
            }
            set => R["SF_DATA_TYPE"] = value;
        }

        public dynamic List
        {
            get => R.Get("SF_ROOT_ID") != null && _p.Lists.TryGetValue(R.Str("SF_ROOT_ID"), out var l) ? l : null;
            set { R["SF_ROOT_ID"] = (value as CustomizationList)?.Name; if (value != null && string.IsNullOrEmpty(EditStyle)) EditStyle = "ListCombo"; }
        }
    }

    public class CustomizationLists
    {
        readonly AlmProject _p;
        internal CustomizationLists(AlmProject p) { _p = p; }
        [IndexerName("List")]
        public dynamic this[object Param] => Param is string s ? (_p.Lists.TryGetValue(s, out var l) ? l : throw new System.Runtime.InteropServices.COMException("List " + s + " not found")) : get_ListByCount(Convert.ToInt32(Param));
        public int Count => _p.Lists.Count;
        public Indexer<string, bool> IsListExist => new Indexer<string, bool>(get_IsListExist, null);
        public bool get_IsListExist(string ListName) => _p.Lists.ContainsKey(ListName);
        public Indexer<int, CustomizationList> ListByCount => new Indexer<int, CustomizationList>(get_ListByCount, null);
        public CustomizationList get_ListByCount(int Count) => _p.Lists.Values.ElementAt(Count - 1);
        public CustomizationList AddList(string Name) => _p.AddList(Name);
    }

    public class CustomizationList
    {
        public CustomizationList(string name) { Name = name; RootNode = new CustomizationListNode(name, null); }
        public string Name { get; set; }
        public CustomizationListNode RootNode { get; }
        public dynamic Find(object Val) => RootNode.Find(Val?.ToString());
    }

    public class CustomizationListNode
    {
        readonly List<CustomizationListNode> _children = new List<CustomizationListNode>();
        internal CustomizationListNode(string name, CustomizationListNode father) { Name = name; Father = father; }
        public string Name { get; set; }
        public CustomizationListNode Father { get; }
        public List Children => new List(_children);
        public int ChildrenCount => _children.Count;
        public dynamic get_Child(object Name) => _children.FirstOrDefault(c => AlmSite.Eq(c.Name, Name?.ToString()));
        public CustomizationListNode AddChild(object Node)
        {
            var n = Node as CustomizationListNode ?? new CustomizationListNode(Node.ToString(), this);
            if (get_Child(n.Name) == null) _children.Add(n);
            return get_Child(n.Name);
        }
        public void RemoveChild(object Node) => _children.RemoveAll(c => c == Node || AlmSite.Eq(c.Name, Node?.ToString()));
        internal CustomizationListNode Find(string name) => AlmSite.Eq(Name, name) ? this : _children.Select(c => c.Find(name)).FirstOrDefault(f => f != null);
        public override string ToString() => Name;
    }

    public class CustomizationUsers
    {
        readonly AlmProject _p;
        internal CustomizationUsers(AlmProject p) { _p = p; }
        [IndexerName("User")]
        public dynamic this[string Name] => _p.ProjectUsers.Any(u => AlmSite.Eq(u, Name)) ? new CustomizationUser(_p, _p.Site.Users[Name]) : throw new System.Runtime.InteropServices.COMException("User " + Name + " not found");
        public List Users => new List(_p.ProjectUsers.Select(u => (object)new CustomizationUser(_p, _p.Site.Users[u])));
        public int Count => _p.ProjectUsers.Count;
        public void AddUser(string Name) => _p.AddUser(Name);
        public void RemoveUser(string Name) { _p.ProjectUsers.RemoveAll(u => AlmSite.Eq(u, Name)); foreach (var g in _p.Groups) g.Users.Remove(Name); }
    }

    public class CustomizationUser
    {
        readonly AlmProject _p; readonly AlmUser _u;
        internal CustomizationUser(AlmProject p, AlmUser u) { _p = p; _u = u; }
        public string Name => _u.Name;
        public string FullName { get => _u.FullName; set => _u.FullName = value; }
        public string Email { get => _u.Email; set => _u.Email = value; }
        [IndexerName("InGroup")]
        public bool this[string GroupName] { get => _p.Groups.Any(g => AlmSite.Eq(g.Name, GroupName) && g.Users.Contains(Name)); set { if (value) AddToGroup(GroupName); else RemoveFromGroup(GroupName); } }
        public List GroupsList() => new List(_p.Groups.Where(g => g.Users.Contains(Name)).Select(g => (object)new CustomizationUsersGroup(_p, g)));
        public void AddToGroup(object Group) => _p.Group(GroupName(Group)).Users.Add(Name);
        public void RemoveFromGroup(object Group) => _p.Groups.FirstOrDefault(g => AlmSite.Eq(g.Name, GroupName(Group)))?.Users.Remove(Name);
        static string GroupName(object g) => g is CustomizationUsersGroup cg ? cg.Name : g?.ToString();
    }

    public class CustomizationUsersGroups
    {
        readonly AlmProject _p;
        internal CustomizationUsersGroups(AlmProject p) { _p = p; }
        [IndexerName("Group")]
        public dynamic this[object Name]
        {
            get
            {
                var g = _p.Groups.FirstOrDefault(x => Name is int id ? x.Id == id : AlmSite.Eq(x.Name, Name?.ToString()));
                return g != null ? new CustomizationUsersGroup(_p, g) : throw new System.Runtime.InteropServices.COMException("Group " + Name + " not found");
            }
        }
        public List Groups => new List(_p.Groups.Select(g => (object)new CustomizationUsersGroup(_p, g)));
        public int Count => _p.Groups.Count;

        /// <summary>A new group with the rights (permissions, actions, module access) of another.</summary>
        public CustomizationUsersGroup AddGroupAsGroup(string Name, string FromName)
        {
            var from = _p.Group(FromName); var g = _p.Group(Name);
            foreach (var kv in _p.Permissions.ToList())
            {
                var k = kv.Key.Split('|');
                if (k.Length > 2 && (AlmSite.Eq(k.Last(), from.Name) || k.Last() == from.Id.ToString()))
                    _p.Permissions[string.Join("|", k.Take(k.Length - 1)) + "|" + (k.Last() == from.Id.ToString() ? g.Id.ToString() : g.Name)] = kv.Value;
            }
            return new CustomizationUsersGroup(_p, g);
        }
        public void RemoveGroup(object Name) => _p.Groups.RemoveAll(g => AlmSite.Eq(g.Name, Name?.ToString()));
    }

    public class CustomizationUsersGroup
    {
        readonly AlmProject _p; readonly AlmGroup _g;
        internal CustomizationUsersGroup(AlmProject p, AlmGroup g) { _p = p; _g = g; }
        public int ID => _g.Id;
        public string Name { get => _g.Name; set => _g.Name = value; }
        public List UsersList() => new List(_g.Users.Where(u => _p.Site.Users.ContainsKey(u)).Select(u => (object)new CustomizationUser(_p, _p.Site.Users[u])));
        public void AddUser(object User) => _g.Users.Add(User is CustomizationUser cu ? cu.Name : User.ToString());
        public override string ToString() => Name;
    }

    /// <summary>Rights of groups on tables and fields, and the allowed status transitions.</summary>
    public class CustomizationPermissions
    {
        readonly AlmProject _p;
        internal CustomizationPermissions(AlmProject p) { _p = p; }
        T Get<T>(string key, T dflt) => Customization.Perm(_p, key, dflt);
        void Set(string key, object v) => _p.Permissions[key] = v;
        static string G(object group) => group is CustomizationUsersGroup g ? g.Name : group?.ToString();

        /// <summary>[table, group]: may the group add items.</summary>
        [IndexerName("CanAddItem")]
        public bool this[string EntityName, object Group] { get => Get("ADD|" + EntityName + "|" + G(Group), true); set => Set("ADD|" + EntityName + "|" + G(Group), value); }
        public Indexer2<bool> CanModifyItem => new Indexer2<bool>(k => Get("MODIFY|" + k, true), (k, v) => Set("MODIFY|" + k, v));
        /// <summary>0: the group may remove items; 1: it may not.</summary>
        public Indexer2<int> CanRemoveItem => new Indexer2<int>(k => Get("REMOVE|" + k, 0), (k, v) => Set("REMOVE|" + k, v));
        /// <summary>[table, field, group]: 0 the group may change the field, 1 it may not.</summary>
        public Indexer3<int> CanModifyField => new Indexer3<int>(k => Get("FIELD|" + k, 0), (k, v) => Set("FIELD|" + k, v));
        public Indexer3<CustomizationTransitionRules> TransitionRules => new Indexer3<CustomizationTransitionRules>(k =>
        {
            if (!_p.Permissions.TryGetValue("RULES|" + k, out var r)) _p.Permissions["RULES|" + k] = r = new CustomizationTransitionRules();
            return (CustomizationTransitionRules)r;
        }, null);

        public sealed class Indexer2<T>
        {
            readonly Func<string, T> _g; readonly Action<string, T> _s;
            internal Indexer2(Func<string, T> g, Action<string, T> s) { _g = g; _s = s; }
            public T this[string EntityName, object Group] { get => _g(EntityName + "|" + G(Group)); set => _s(EntityName + "|" + G(Group), value); }
        }

        public sealed class Indexer3<T>
        {
            readonly Func<string, T> _g; readonly Action<string, T> _s;
            internal Indexer3(Func<string, T> g, Action<string, T> s) { _g = g; _s = s; }
            public T this[string EntityName, object Field, object Group]
            {
                get => _g(EntityName + "|" + ((Field as CustomizationField)?.ColumnName ?? Field) + "|" + G(Group));
                set => _s(EntityName + "|" + ((Field as CustomizationField)?.ColumnName ?? Field) + "|" + G(Group), value);
            }
        }
    }

    public class CustomizationTransitionRules
    {
        readonly List<CustomizationTransitionRule> _rules = new List<CustomizationTransitionRule>();
        public int Count => _rules.Count;
        [IndexerName("Item")]
        public CustomizationTransitionRule this[int Index] => _rules[Index - 1];
        public CustomizationTransitionRule AddTransitionRule() { var r = new CustomizationTransitionRule(); _rules.Add(r); return r; }
        public void RemoveTransitionRule(CustomizationTransitionRule Rule) => _rules.Remove(Rule);
    }

    public class CustomizationTransitionRule
    {
        public string SourceValue { get; set; }
        public string DestinationValue { get; set; }
        public bool IsAllowed { get; set; } = true;
    }

    /// <summary>Named actions and the groups allowed to run them (all groups until set).</summary>
    public class CustomizationActions
    {
        readonly AlmProject _p;
        internal CustomizationActions(AlmProject p) { _p = p; }
        [IndexerName("Action")]
        public CustomizationAction this[string Name] => new CustomizationAction(_p, Name);
        public List Actions => new List(_p.Permissions.Keys.Where(k => k.StartsWith("ACTION|")).Select(k => k.Split('|')[1]).Distinct().Select(n => (object)this[n]));
    }

    public class CustomizationAction
    {
        readonly AlmProject _p;
        internal CustomizationAction(AlmProject p, string name) { _p = p; Name = name; }
        public string Name { get; }
        [IndexerName("IsGroupPermited")]
        public bool this[object Group] => Customization.Perm(_p, "ACTION|" + Name + "|" + ((Group as CustomizationUsersGroup)?.Name ?? Group?.ToString()), true);
        public void AddGroup(object Group) => _p.Permissions["ACTION|" + Name + "|" + ((Group as CustomizationUsersGroup)?.Name ?? Group?.ToString())] = true;
        public void RemoveGroup(object Group) => _p.Permissions["ACTION|" + Name + "|" + ((Group as CustomizationUsersGroup)?.Name ?? Group?.ToString())] = false;
    }

    /// <summary>The modules (by ID) and the groups that see each.</summary>
    public class CustomizationModules
    {
        internal static readonly string[] Names = { "Requirements", "Test Plan", "Test Lab", "Defects", "Components", "Releases", "Test Resources", "Business Models", "Dashboard" };
        readonly AlmProject _p;
        internal CustomizationModules(AlmProject p) { _p = p; }
        public List Modules => new List(Enumerable.Range(0, Names.Length).Cast<object>());
        [IndexerName("Module")]
        public Module this[int ModuleID] => new Module(_p, ModuleID);
    }

    public class Module
    {
        readonly AlmProject _p; readonly int _id;
        internal Module(AlmProject p, int id) { _p = p; _id = id; }
        public int ID => _id;
        public string Name => CustomizationModules.Names[_id];
        [IndexerName("Visible")]
        public bool this[object GroupID]
        {
            get => Customization.Perm(_p, "MODULE|" + _id + "|" + GroupID, true);
            set => _p.Permissions["MODULE|" + _id + "|" + GroupID] = value;
        }
    }

    /// <summary>Requirement types: REQ_TYPE rows (entity type 0).</summary>
    public class CustomizationTypes
    {
        readonly AlmProject _p;
        internal CustomizationTypes(AlmProject p) { _p = p; }
        public List GetEntityCustomizationTypes(int EntityType) => new List(_p.Rows("REQ_TYPE").Select(r => (object)new CustomizationReqType(_p, r)));
        public CustomizationReqType AddCustomizationType(int EntityType, string Name, int FromTypeId = -1)
        {
            var from = _p.Find("REQ_TYPE", FromTypeId);
            var row = from == null ? new Row() : new Row(from);
            row.Remove("TPR_TYPE_ID"); row["TPR_NAME"] = Name;
            if (from?.Get("TPR_FIELDS") is Dictionary<string, bool> f) row["TPR_FIELDS"] = new Dictionary<string, bool>(f, StringComparer.OrdinalIgnoreCase);
            return new CustomizationReqType(_p, _p.AddRow("REQ_TYPE", row));
        }
        public void RemoveCustomizationType(int EntityType, int TypeId) => _p.Rows("REQ_TYPE").Remove(_p.Find("REQ_TYPE", TypeId));
    }

    public class CustomizationReqType
    {
        readonly AlmProject _p; readonly Row _r;
        internal CustomizationReqType(AlmProject p, Row r) { _p = p; _r = r; }
        public int ID => Kinds.ToInt(_r["TPR_TYPE_ID"]);
        public string Name { get => _r.Str("TPR_NAME"); set => _r["TPR_NAME"] = value; }
        public bool HasDirectCoverage { get => _r.Str("TPR_HAS_DIRECT_COVERAGE") == "Y"; set => _r["TPR_HAS_DIRECT_COVERAGE"] = value ? "Y" : "N"; }
        public int RiskAnalysisType { get => Kinds.ToInt(_r.Get("TPR_RISK_ANALYSIS_TYPE") ?? 0); set => _r["TPR_RISK_ANALYSIS_TYPE"] = value; }
        public string RichTextTemplate { get => _r.Str("TPR_RICH_TEXT_TEMPLATE"); set => _r["TPR_RICH_TEXT_TEMPLATE"] = value; }

        /// <summary>The fields the type shows, with their required flag (all REQ fields until set).</summary>
        Dictionary<string, bool> TypeFields
        {
            get
            {
                if (!(_r.Get("TPR_FIELDS") is Dictionary<string, bool> f))
                    _r["TPR_FIELDS"] = f = new CustomizationFields(_p).get_Fields("REQ").Cast<CustomizationField>().ToDictionary(x => x.ColumnName, x => x.IsRequired, StringComparer.OrdinalIgnoreCase);
                return f;
            }
        }

        public List Fields => new List(TypeFields.Keys.Select(k => (object)new CustomizationTypedField(_p, TypeFields, k)));
        [IndexerName("Field")]
        public dynamic this[string FieldName] => TypeFields.ContainsKey(FieldName) ? new CustomizationTypedField(_p, TypeFields, FieldName) : null;
        public CustomizationTypedField AddField(object Field)
        {
            var name = (Field as CustomizationField)?.ColumnName ?? Field.ToString();
            if (!TypeFields.ContainsKey(name)) TypeFields[name] = false;
            return new CustomizationTypedField(_p, TypeFields, name);
        }
        public void RemoveField(object Field) => TypeFields.Remove((Field as CustomizationField)?.ColumnName ?? Field.ToString());
    }

    public class CustomizationTypedField
    {
        readonly AlmProject _p; readonly Dictionary<string, bool> _f; readonly string _name;
        internal CustomizationTypedField(AlmProject p, Dictionary<string, bool> f, string name) { _p = p; _f = f; _name = name; }
        public dynamic Field => new CustomizationFields(_p)["REQ", _name];
        public bool IsRequired { get => _f[_name]; set => _f[_name] = value; }
    }
}
