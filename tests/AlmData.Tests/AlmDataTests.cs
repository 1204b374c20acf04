using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mercury.TD.Client.Ota.QC9;
using Telsatra.AgiliProve.ALM.Data;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.Ruleset;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlmData.Tests
{
    public class ScriptGlobals { public int Base = 40; }

    /// <summary>A ruleset entity under the name of one of the ALM modules.</summary>
    public class ModuleEntity : ContextRulesetEntity
    {
        readonly string name;
        public ModuleEntity(RulesetContext ctx, string name) : base(ctx) { this.name = name; }
        public override string Name => name;
    }

    /// <summary>The data layer over a seeded stand-in ALM project (domain D, project P, user alice).</summary>
    public class AlmDataTests
    {
        static TDConnection Open(string user = "alice")
        {
            var conn = new TDConnection();
            conn.InitConnectionEx("http://127.0.0.1:8080/qcbin");
            conn.Login(user, "pw");
            conn.Connect("D", "P");
            return conn;
        }

        static AlmProject project;

        static IAlmHelper NewHelper()
        {
            AlmSite.Current = new AlmSite();
            foreach (var u in new[] { "alice", "bob" }) AlmSite.Current.AddUser(u, "pw");
            project = AlmSite.Current.AddProject("D", "P");
            project.ProjectUsers.AddRange(new[] { "alice", "bob" });
            return AlmHelperFactory.Get(Open());
        }

        static string NewReq(IAlmHelper h, string name) =>
            ((Req)((ReqFactory)h.otaTDConn.ReqFactory).AddItem(name)).ID.ToString();

        [Fact]
        public void RequirementIsWrittenAndReadBack()
        {
            var h = NewHelper();
            string id = NewReq(h, "Login");
            h.AlmReqData.AlmSetup(id);
            h.AlmReqData.SetFieldValue("RQ_REQ_COMMENT", "must log in");
            h.AlmReqData.Post();

            var other = AlmHelperFactory.Get(Open("bob"));
            other.AlmReqData.AlmSetup(id);
            Assert.Equal("must log in", other.AlmReqData.GetFieldValue("RQ_REQ_COMMENT"));
            Assert.Equal("Login", other.AlmReqData.Name);
            // only RQ_ fields belong to a requirement
            Assert.Throws<ArgumentException>(() => other.AlmReqData.SetFieldValue("TS_NAME", "x"));
            Assert.Throws<ArgumentException>(() => other.AlmReqData.Post("Test"));
        }

        [Fact]
        public void LockHoldsOtherSessionsOffUntilUnlocked()
        {
            var h = NewHelper();
            string id = ((Bug)((BugFactory)h.otaTDConn.BugFactory).AddItem("Crash")).ID.ToString();
            var other = AlmHelperFactory.Get(Open("bob"));
            h.AlmDefectData.AlmSetup(id);
            other.AlmDefectData.AlmSetup(id);

            h.AlmDefectData.LockObject();
            Assert.True(other.AlmDefectData.IsLocked());
            h.AlmDefectData.UnlockObject();
            Assert.False(other.AlmDefectData.IsLocked());

            // a hard lock outlives the session that set it and is told apart from a plain lock
            h.AlmDefectData.AddHardLock();
            h.otaTDConn.Disconnect();
            Assert.True(other.AlmDefectData.IsHardLocked());
            Assert.True(other.AlmDefectData.IsLocked());
            other.AlmDefectData.RemoveHardLock();
            Assert.False(other.AlmDefectData.IsHardLocked());
            other.AlmDefectData.UnlockObject();
            Assert.False(AlmHelperFactory.Get(Open()).AlmDefectData.IsLocked());
        }

        [Fact]
        public void AttachedFileIsLoadedBack()
        {
            var h = NewHelper();
            string file = Path.Combine(Path.GetTempPath(), "spec-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(file, "spec text");
            string id = NewReq(h, "Specified");
            // the user attaches the file in the ALM client
            var req = (Req)((ReqFactory)h.otaTDConn.ReqFactory)[id];
            var att = (Attachment)((AttachmentFactory)req.Attachments).AddItem(DBNull.Value);
            att.FileName = file;
            att.Type = (int)tagTDAPI_ATTACH_TYPE.TDATT_FILE;
            att.Post();

            h.AlmReqData.AlmSetup(id);
            Assert.Equal(1, h.AlmReqData.GetAttachmentCount("Req"));
            string local = h.AlmReqData.GetAttachmentFileLocation(int.Parse(id), Path.GetFileName(file));
            Assert.Equal("spec text", File.ReadAllText(local));
            Assert.Equal(-1, h.AlmReqData.GetAttachmentCount("Test"));
            Assert.Equal("", h.AlmReqData.GetAttachmentFileLocation(int.Parse(id), "missing.txt"));
        }

        [Fact]
        public void CheckOutAndCheckInKeepVersions()
        {
            var h = NewHelper();
            project.VersionControl = true;
            string id = NewReq(h, "Versioned");
            var req = h.AlmReqData;
            req.AlmSetup(id);

            req.CheckOut("edit", false, out bool performed);
            Assert.True(performed);
            Assert.True(req.IsCheckedOut());
            // already checked out by this user: accepted without a second check-out
            req.CheckOut("again", true, out performed);
            Assert.False(performed);
            req.SetFieldValue("RQ_REQ_COMMENT", "v2");
            req.CheckIn("done", false);
            Assert.False(req.IsCheckedOut());
            Assert.Equal("v2", AlmHelperFactory.Get(Open("bob")).AlmReqData.GetReqFieldsForVersion(int.Parse(id), 1, new List<string> { "RQ_REQ_COMMENT" })["RQ_REQ_COMMENT"]);
            // checked in already: allowed when asked, refused otherwise
            req.CheckIn("noop", true);
            Assert.ThrowsAny<Exception>(() => req.CheckIn("again", false));
        }

        static RulesetContext NewContext()
        {
            var ctx = new RulesetContext("ALM");
            foreach (var n in new[] { "Req", "Component", "Resource", "Test", "TestSet", "Run", "Defect" }) ctx.AddRulesetEntity(new ModuleEntity(ctx, n));
            return ctx;
        }

        [Fact]
        public void RulesetIsSavedToAndLoadedFromProjectSettings()
        {
            var h = NewHelper();
            var saved = NewContext();
            saved.ConfigName = "Main"; saved.ConfigVersion = "3"; saved.DTTMFormat = "dd.MM.yyyy"; saved.MinimumEngineVersion = "2.1.0";
            Assert.True(h.SaveRulesetToProject(saved));
            Assert.Contains("<rulesetEntity", project.CommonSettings["BravoTia_AgiliProve_ALM_Config"]["Defect"]);

            var loaded = NewContext();
            Assert.Equal("D / P", h.LoadRulesetFromProject(loaded));
            Assert.Equal("Main", loaded.ConfigName);
            Assert.Equal("3", loaded.ConfigVersion);
            Assert.Equal("dd.MM.yyyy", loaded.DTTMFormat);
            Assert.Equal("2.1.0", loaded.MinimumEngineVersion);

            project.CommonSettings.Clear();
            Assert.Throws<InvalidOperationException>(() => h.LoadRulesetFromProject(NewContext()));
        }

        [Fact]
        public void ScriptProjectParameterIsCompiledAndRuns()
        {
            var h = NewHelper();
            var ctx = new RulesetContext("ALM");
            ctx.SystemSetup(null, new Dictionary<string, string>(), new Dictionary<string, string>());
            var script = ctx.projectParamList.createNewParam("Answer");
            script.ParamType = ParamType.ScriptableText;
            var plain = ctx.projectParamList.createNewParam("Owner");
            plain.ParamType = ParamType.Text;
            plain.DefaultValue = "";
            plain.Required = true;
            h.SetProjectParameters(ctx.projectParamList, new Dictionary<string, string> { ["Answer"] = "~~SCRIPT~~Base + 2" });

            // a required parameter without value or default makes the load report false
            Assert.False(h.LoadProjectParameters(ctx, typeof(ScriptGlobals)));
            Assert.Equal("~~SCRIPT~~Base + 2", ctx.GetVariableNoScriptRun("Answer"));
            Assert.Equal(42, ctx.Scripts["Answer"].RunAsync(new ScriptGlobals()).Result.ReturnValue);
            Assert.False(ctx.Scripts.ContainsKey("Owner"));
        }

        [Fact]
        public void LifecycleIsReadFromTheAuditThroughSql()
        {
            var h = NewHelper();
            var cust = (Customization)h.otaTDConn.Customization;
            ((CustomizationField)((CustomizationFields)cust.Fields)["REQ", "RQ_REQ_STATUS"]).IsHistory = true;
            cust.Commit();
            string id = NewReq(h, "Audited");
            h.AlmReqData.AlmSetup(id);
            h.AlmReqData.SetFieldValue("RQ_REQ_STATUS", "Approved");
            h.AlmReqData.Post();
            h.AlmReqData.SetFieldValue("RQ_REQ_COMMENT", "not audited");
            h.AlmReqData.Post();

            var items = h.GetAlmLifecycleItems("Req", id, "RQ_REQ_STATUS", null);
            var item = Assert.Single(items);
            Assert.Equal("Status Change", item.Type);
            Assert.Equal("From \"\" To \"Approved\"", item.Description);
            Assert.Empty(h.GetAlmLifecycleItems("Req", NewReq(h, "Untouched"), "RQ_REQ_STATUS", null));

            // the SQL path returns every column as text, nulls as ""
            var rs = h.AddlAlmHelpers.RunSql("SELECT RQ_REQ_NAME, RQ_REQ_COMMENT FROM REQ WHERE RQ_REQ_NAME = 'Untouched'");
            Assert.Equal(new[] { "RQ_REQ_NAME", "RQ_REQ_COMMENT" }, rs.FieldNames);
            Assert.Equal(new[] { "Untouched", "" }, rs.Rows.Single().Values);
        }
    }
}
