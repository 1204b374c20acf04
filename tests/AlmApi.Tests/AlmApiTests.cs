using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Mercury.TD.Client.Ota.QC9;
using Microsoft.CodeAnalysis.Scripting;
using Moq;
using Telsatra.AgiliProve.ALM.API;
using Telsatra.AgiliProve.ALM.API.Helper;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service;
using Telsatra.AgiliProve.ALM.API.Ruleset;
using Telsatra.AgiliProve.ALM.API.Ruleset.Conditions;
using Telsatra.AgiliProve.ALM.API.Ruleset.UI;
using Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.CustomUI;
using Telsatra.AgiliProve.ALM.API.ScriptParams;
using Telsatra.AgiliProve.ALM.Data;
using Telsatra.AgiliProve.ALM.Data.Enums;
using Telsatra.AgiliProve.ALM.Data.Model;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using Telsatra.AgiliProve.Core.API.Interfaces.UI;
using Telsatra.AgiliProve.Ruleset.Editor;
using Telerik.WinControls.UI;
using Telerik.WinForms.SyntaxEditor.Core.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlmApi.Tests
{
    /// <summary>
    /// The session as the engine joins it: a stand-in project seeded with Data/AlmRuleset.xml, 003's data layer,
    /// 001's OtaHelper.GetRulesetContext and the seven entity supports over the host. The host
    /// (IAlmContext) is a mock that hands on to the data layer and answers UI responses as the host does.
    /// </summary>
    public class Alm
    {
        public readonly TDConnection Conn;
        public readonly IAlmHelper H;
        public readonly IRulesetContext Ctx;
        public readonly Mock<IAlmContext> Sys = new Mock<IAlmContext>();
        public readonly List<IUIActionResponse> Shown = new List<IUIActionResponse>();
        public readonly RequirementSystemEntitySupport Req;
        public readonly TestSystemEntitySupport Test;

        public Alm()
        {
            var ruleset = XDocument.Load(Path.Combine(Path.GetDirectoryName(typeof(Alm).Assembly.Location), "Data", "AlmRuleset.xml"));
            var config = new Dictionary<string, string> { ["configName"] = "AlmApi Tests", ["configVersion"] = "1.0", ["publishDate"] = "2024-01-01", ["Context"] = ruleset.ToString() };
            foreach (var e in ruleset.Root.Elements("rulesetEntity")) config[(string)e.Attribute("name")] = e.ToString();
            Conn = OtaSeed.CreateConnection(commonSettings: new Dictionary<string, IDictionary<string, string>>
            {
                ["BravoTia_AgiliProve_ALM_Config"] = config,
                ["ProjectParams"] = new Dictionary<string, string> { ["ReqSummary"] = "~~SCRIPT~~AP_Requirement.GetFieldValue(\"RQ_REQ_NAME\") + \" by \" + AP_Helper.GetVariable(\"UserName\")" },
            });
            var cust = (Customization)Conn.Customization;
            var fields = (CustomizationFields)cust.Fields;
            foreach (var label in new[] { "Impact", "Likelihood", "Risk", "Residual Risk", "Review" }) fields.AddActiveField("REQ").UserLabel = label;
            fields.AddActiveField("DESSTEPS").UserLabel = "Req IDs";
            cust.Commit();

            H = AlmHelperFactory.Get(Conn);
            Ctx = OtaHelper.GetRulesetContext(H, new PlugInManager());
            Sys.SetupGet(s => s.AlmHelper).Returns(H);
            Sys.SetupGet(s => s.RulesetContext).Returns(Ctx);
            Sys.SetupGet(s => s.ClientType).Returns(ALMClientType.HPINTEGRATION);
            Sys.SetupGet(s => s.UserId).Returns(Conn.UserName);
            Sys.Setup(s => s.GetProjectUsers()).Returns(() => H.GetProjectUsers());
            Req = new RequirementSystemEntitySupport(Sys.Object);
            Test = new TestSystemEntitySupport(Sys.Object);
            var supports = new Dictionary<string, ISystemEntitySupport>
            {
                ["Req"] = Req, ["Test"] = Test, ["Resource"] = new ResourceSystemEntitySupport(Sys.Object), ["Component"] = new ComponentSystemEntitySupport(Sys.Object),
                ["TestSet"] = new TestSetSystemEntitySupport(Sys.Object), ["Run"] = new RunSystemEntitySupport(Sys.Object), ["Defect"] = new DefectSystemEntitySupport(Sys.Object),
            };
            Sys.SetupGet(s => s.RequirementSystemEntitySupport).Returns(Req);
            Sys.SetupGet(s => s.TestSystemEntitySupport).Returns(Test);
            Sys.Setup(s => s.GetSystemEntitySupport(It.IsAny<string>())).Returns((string n) => supports.TryGetValue(n, out var s) ? s : null);
            Sys.Setup(s => s.RunScript(It.IsAny<Script>(), It.IsAny<string>())).Returns((Script script, string n) => script.RunAsync(new AP_Global(Sys.Object)).Result.ReturnValue?.ToString() ?? "");
            Sys.Setup(s => s.HandleUIActionResponse(It.IsAny<UIActionResponseException>(), It.IsAny<string>())).Returns((UIActionResponseException e, string module) =>
            {
                Shown.Add(e.UIActionResponse);
                switch (e.UIActionResponse.Status)
                {
                    case UIActionResponseType.CustomUI:
                        var ui = (ICustomUI)Activator.CreateInstance(Type.GetType(e.UIActionResponse.AddlInfo, true));
                        ui.Setup(Conn, Ctx, module, Ctx.PullTransactionVariables(new Dictionary<string, string>()));
                        return ui.ShowDialog() == CustomDialogResult.Success ? HandleUIActionResult.CONTINUE : HandleUIActionResult.FALSE;
                    case UIActionResponseType.Complete: return HandleUIActionResult.TRUE;
                    default: return HandleUIActionResult.FALSE;
                }
            });
            Ctx.SystemSetup(Sys.Object, new Dictionary<string, string> { ["UserName"] = Conn.UserName }, new Dictionary<string, string>());
            H.LoadProjectParameters(Ctx, typeof(AP_Global));
            H.AlmReqData.RulesetContext = H.AlmTestData.RulesetContext = Ctx;
        }

        public RequirementRulesetEntity ReqEntity => (RequirementRulesetEntity)Ctx.GetRulesetEntity("Req");

        public string NewReq(string name, string parentId = null, params (string field, string value)[] values)
        {
            var req = (Req)((ReqFactory)Conn.ReqFactory).AddItem(name);
            if (parentId != null) req.ParentId = int.Parse(parentId);
            foreach (var (field, value) in values) req[field] = value;
            req.Post();
            return req.ID.ToString();
        }

        /// <summary>A test in Subject/Log-in with one design step whose "Req IDs" field holds reqIds.</summary>
        public Mercury.TD.Client.Ota.QC9.Test NewTest(string name, string reqIds)
        {
            var folder = (SubjectNode)((SubjectNode)((TreeManager)Conn.TreeManager).TreeRoot("Subject")).AddNode("Log-in");
            var test = (Mercury.TD.Client.Ota.QC9.Test)((TestFactory)folder.TestFactory).AddItem(name);
            var step = (DesignStep)((DesignStepFactory)test.DesignStepFactory).AddItem(DBNull.Value);
            step.StepName = "Enter user";
            step["DS_USER_01"] = reqIds;
            step.Post();
            return test;
        }

        public string Message => Shown.Count == 0 ? null : Shown.Last().ErrorMessage;
    }

    /// <summary>Drives the modal dialog a call opens: once the UI is idle, the action runs on the first visible form of type T.</summary>
    public sealed class Ui<T> : IDisposable where T : Form
    {
        readonly Action<T> act;
        bool done;
        public Ui(Action<T> act) { this.act = act; Application.Idle += Idle; }
        public void Dispose() => Application.Idle -= Idle;

        void Idle(object s, EventArgs e)
        {
            var f = Application.OpenForms.OfType<T>().FirstOrDefault(x => x.Visible);
            if (done || f == null) return;
            done = true;
            f.BeginInvoke(act, f);
        }

        public static TC Field<TC>(object o, string name) =>
            (TC)o.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(o);
    }

    public class EventTests
    {
        [Fact]
        public void NameOfARequirementWithChildrenCannotChange()
        {
            var alm = new Alm();
            string parent = alm.NewReq("Log-in"), child = alm.NewReq("Password", parent);

            alm.Req.AlmOtaSetup(parent);
            Assert.False(alm.Req.FieldCanChange("RQ_REQ_NAME", "Sign-in"));
            alm.Req.AlmOtaSetup(child);
            Assert.True(alm.Req.FieldCanChange("RQ_REQ_NAME", "Secret"));
        }

        [Fact]
        public void TestWithRunsCannotBeSaved()
        {
            var alm = new Alm();
            var test = alm.NewTest("Login test", "");
            alm.Test.AlmOtaSetup(test.ID.ToString());
            Assert.True(alm.Test.CanPost("Test"));

            var ts = (TestSet)((TestSetFactory)alm.Conn.TestSetFactory).AddItem("Sprint 1");
            var tst = (TSTest)((TSTestFactory)ts.TSTestFactory).AddItem(test.ID);
            ((Run)((RunFactory)tst.RunFactory).AddItem("Run 1")).Post();
            Assert.False(alm.Test.CanPost("Test"));
            Assert.Equal("Login test has runs", alm.Message);
        }

        [Fact]
        public void PriorityChangeIsNotedInTheDescription()
        {
            var alm = new Alm();
            alm.Req.AlmOtaSetup(alm.NewReq("Log-in", values: ("RQ_REQ_COMMENT", "Users log in.")));
            alm.Req.SetFieldValue("RQ_REQ_PRIORITY", "3-High");

            alm.Req.FieldChange("RQ_REQ_PRIORITY");
            Assert.Equal("<html><body>Users log in.Priority 3-High set by alex_alm</body></html>", alm.Req.GetFieldValue("RQ_REQ_COMMENT"));
        }

        [Fact]
        public void QcActionsAreGatedByTheirLists()
        {
            var alm = new Alm();
            string parent = alm.NewReq("Log-in"), child = alm.NewReq("Password", parent);

            alm.Req.AlmOtaSetup(parent);
            Assert.False(alm.ReqEntity.ExecuteALMAction("Req", "Delete"));
            Assert.Equal("Log-in has children", alm.Message);
            alm.Req.AlmOtaSetup(child);
            Assert.True(alm.ReqEntity.ExecuteALMAction("Req", "Delete"));
            // the list's consequence keeps ALM from running its own behaviour; an action in no list runs the default
            Assert.False(alm.ReqEntity.ExecuteALMAction("Req", "Mail"));
            Assert.True(alm.ReqEntity.ExecuteALMAction("Req", "New"));

            // the editor's catalogue of action names is read from QCActions.xml beside the assembly
            QcActionNamesConstants.LoadQcActionNames(alm.Ctx);
            var names = QcActionNamesConstants.QCAN_Requirements.getActionNames();
            Assert.True(names["Delete"].Used);
            Assert.False(names["New"].Used);
        }

        [Fact]
        public void ApproverViewMovesDraftsToReviewed()
        {
            var alm = new Alm();
            string folder = alm.NewReq("Log-in");
            string draft = alm.NewReq("Password", folder, ("RQ_USER_05", "Draft"));
            alm.NewReq("Token", folder, ("RQ_USER_05", "Reviewed"));
            alm.Req.AlmOtaSetup(folder);
            List<string> listed = null;

            using (new Ui<Form>(f =>
            {
                var views = Ui<Form>.Field<ComboBox>(f, "cboAppViewType");
                views.SelectedIndex = 0;
                var items = Ui<Form>.Field<ListView>(f, "lvItems");
                listed = items.Items.Cast<ListViewItem>().Select(i => i.Text).ToList();
                foreach (ListViewItem i in items.Items) i.Checked = true;
                Ui<Form>.Field<Button>(f, "btnApply").PerformClick();
                f.Close();
            }))
                Assert.True(alm.ReqEntity.ExecuteALMAction("Req", "Review"));

            Assert.Equal(new[] { draft }, listed);
            alm.Req.AlmOtaSetup(draft, true);
            Assert.Equal("Reviewed", alm.Req.GetFieldValue("RQ_USER_05"));
        }

        [Fact]
        public void ApproverViewWithADisplayNamePublishesTheTargetState()
        {
            var alm = new Alm();
            string folder = alm.NewReq("Log-in");
            alm.NewReq("Password", folder, ("RQ_USER_05", "Draft"));
            alm.Req.AlmOtaSetup(folder);
            ((ApproverView)alm.ReqEntity.GetApproverView("Reviewed")).OverrideDisplay = "Send to review";
            string newState = null;

            using (new Ui<Form>(f =>
            {
                Ui<Form>.Field<ComboBox>(f, "cboAppViewType").SelectedIndex = 0;
                foreach (ListViewItem i in Ui<Form>.Field<ListView>(f, "lvItems").Items) i.Checked = true;
                Ui<Form>.Field<Button>(f, "btnApply").PerformClick();
                newState = alm.Ctx.GetVariable("NewState", RulesetVarType.Transaction);
                f.Close();
            }))
                Assert.True(alm.ReqEntity.ExecuteALMAction("Req", "Review"));

            Assert.Equal("Reviewed", newState);
        }

        [Fact]
        public void GroupApproverViewWithADisplayNameListsOnlyThatGroupsPending()
        {
            var alm = new Alm();
            string folder = alm.NewReq("Log-in");
            string qa = alm.NewReq("Password", folder, ("RQ_USER_05", "Draft"), ("RQ_USER_04", "QA"));
            alm.NewReq("Token", folder, ("RQ_USER_05", "Draft"), ("RQ_USER_04", "Dev"));
            alm.Req.AlmOtaSetup(folder);
            alm.Conn.AlmProject.AddUser(alm.Conn.UserName, "QA");
            alm.ReqEntity.GetStateMachine("Master").ParallelPendingField = "Residual Risk";
            var view = (ApproverView)alm.ReqEntity.GetApproverView("Reviewed");
            (view.ApprovalSelection, view.ParallelGroups, view.OverrideDisplay) = ("Reviewed (#@#)", "QA", "#@# review");
            Assert.Equal(new[] { qa }, ListedByTheReviewAction(alm));
        }

        [Fact]
        public void ApproverViewOpensWithASavedColumnThatIsNoLongerInTheSchema()
        {
            var alm = new Alm();
            string folder = alm.NewReq("Log-in");
            string draft = alm.NewReq("Password", folder, ("RQ_USER_05", "Draft"));
            alm.Req.AlmOtaSetup(folder);
            alm.Sys.Setup(s => s.GetUserProjectPreference("AV-REQ-FIELDS")).Returns("[{\"FldName\":\"RQ_REQ_ID\",\"ColWidth\":100},{\"FldName\":\"RQ_REQ_NAME\",\"ColWidth\":300},{\"FldName\":\"RQ_USER_99\",\"ColWidth\":300}]");
            Assert.Equal(new[] { draft }, ListedByTheReviewAction(alm));
        }

        /// <summary>Runs the Review action and gives back the records its approver view dialog lists for the first view.</summary>
        static List<string> ListedByTheReviewAction(Alm alm)
        {
            List<string> listed = null;
            using (new Ui<Form>(f =>
            {
                Ui<Form>.Field<ComboBox>(f, "cboAppViewType").SelectedIndex = 0;
                listed = Ui<Form>.Field<ListView>(f, "lvItems").Items.Cast<ListViewItem>().Select(i => i.Text).ToList();
                f.Close();
            }))
                Assert.True(alm.ReqEntity.ExecuteALMAction("Req", "Review"));
            return listed;
        }

        [Fact]
        public void ScriptParameterRunsWithApGlobal()
        {
            var alm = new Alm();
            alm.Req.AlmOtaSetup(alm.NewReq("Log-in"));

            alm.Req.MoveTo();
            Assert.Equal("Log-in by alex_alm", alm.Ctx.GetPostProcessingMessages().Single().Name);
        }

        [Fact]
        public void ScriptDebuggerRunsTheTypedScript()
        {
            var alm = new Alm();
            alm.Req.AlmOtaSetup(alm.NewReq("Log-in"));
            using (var window = new ScriptDebug(alm.Ctx))
            {
                window.Show();
                var editor = Ui<Form>.Field<CtlScriptEditor>(window, "ucScriptEditor");
                Ui<Form>.Field<RadSyntaxEditor>(editor, "codeEditor").Document = new TextDocument("AP_Requirement.GetFieldValue(\"RQ_REQ_NAME\").ToUpper()");
                Ui<Form>.Field<Button>(editor, "btnRunScript").PerformClick();
                Assert.Equal("LOG-IN", Ui<Form>.Field<TextBox>(editor, "txtResult").Text);
            }
            alm.Sys.Verify(s => s.AuditRunScript(It.Is<Dictionary<string, string>>(d => d["Result"] == "LOG-IN" && d["Entities"].Contains("Requirment: "))));
        }

        [Fact]
        public void ScriptDebuggerRunsAScriptThatOnlyHasWarnings()
        {
            var alm = new Alm();
            alm.Req.AlmOtaSetup(alm.NewReq("Log-in"));
            using (var window = new ScriptDebug(alm.Ctx))
            {
                window.Show();
                var editor = Ui<Form>.Field<CtlScriptEditor>(window, "ucScriptEditor");
                Ui<Form>.Field<RadSyntaxEditor>(editor, "codeEditor").Document = new TextDocument("string Upper(string s) { int unused; return s.ToUpper(); }\nUpper(AP_Requirement.GetFieldValue(\"RQ_REQ_NAME\"))");
                Ui<Form>.Field<Button>(editor, "btnRunScript").PerformClick();
                Assert.Equal("LOG-IN", Ui<Form>.Field<TextBox>(editor, "txtResult").Text);
            }
        }

        [Fact]
        public void ScriptSetsAFieldOfAnotherDefect()
        {
            var alm = new Alm();
            var bug = (Bug)((BugFactory)alm.Conn.BugFactory).AddItem("Button does nothing");
            bug.Post();
            alm.Sys.SetupGet(s => s.DefectSystemEntitySupport).Returns((IDefectSystemEntitySupport)alm.Sys.Object.GetSystemEntitySupport("Defect"));

            Assert.True(new AP_Global(alm.Sys.Object).AP_Defect.SetFieldValue(bug.ID.ToString(), "BG_SUMMARY", "Save button does nothing", true));
            Assert.Equal("Save button does nothing", ((Bug)((BugFactory)alm.Conn.BugFactory)[bug.ID])["BG_SUMMARY"]);
        }

        [Fact]
        public void AttachmentsOfARequirementAreListedAndLoaded()
        {
            var alm = new Alm();
            string file = Path.Combine(Path.GetTempPath(), "spec-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(file, "spec text");
            string id = alm.NewReq("Log-in");
            var att = (Attachment)((AttachmentFactory)((Req)((ReqFactory)alm.Conn.ReqFactory)[id]).Attachments).AddItem(DBNull.Value);
            att.FileName = file;
            att.Type = (int)tagTDAPI_ATTACH_TYPE.TDATT_FILE;
            att.Post();
            alm.Req.AlmOtaSetup(id);

            Assert.Contains(Path.GetFileName(file), alm.Req.GetAttachmentList("Req"));
            Assert.Equal("spec text", File.ReadAllText(alm.Req.GetAttachmentFileLocation(int.Parse(id), Path.GetFileName(file))));
        }
    }

    public class TraceAndRiskTests
    {
        [Fact]
        public void SavedRequirementIsCheckedInAndMailed()
        {
            var alm = new Alm();
            alm.Conn.AlmProject.VersionControl = true;
            alm.Req.AlmOtaSetup(alm.NewReq("Log-in"));

            alm.Req.AfterPost();
            var mail = alm.Conn.AlmProject.Mails.Single();
            Assert.Equal(("alex_alm", "Log-in was saved"), (mail.To, mail.Subject));
            Assert.EndsWith("Please review it.", mail.Body);
            alm.Req.AlmOtaSetup(alm.Req.Id, true);
            Assert.False(alm.Req.IsCheckedOut());
            Assert.Equal("1", alm.Req.GetFieldValue("RQ_VC_VERSION_NUMBER"));
        }

        [Fact]
        public void CopyActionClonesTheRequirement()
        {
            var alm = new Alm();
            string id = alm.NewReq("Log-in", values: ("RQ_REQ_COMMENT", "Users log in."));
            alm.Req.AlmOtaSetup(id);

            Assert.True(alm.ReqEntity.ExecuteALMAction("Req", "Copy"));
            string clone = alm.Ctx.GetVariable("CloneNewReqId", RulesetVarType.Local);
            Assert.NotEqual(id, clone);
            Assert.Equal(id, alm.Req.Id);
            alm.Req.AlmOtaSetup(clone);
            Assert.Equal("Users log in.", alm.Req.GetFieldValue("RQ_REQ_COMMENT"));
            Assert.Equal("Clone Successful", alm.Ctx.GetPostProcessingMessages().Last().Name);
        }

        [Fact]
        public void StepRequirementIdsBecomeCoverage()
        {
            var alm = new Alm();
            string req = alm.NewReq("Log-in");
            var test = alm.NewTest("Login test", req);
            alm.Test.AlmOtaSetup(test.ID.ToString());

            Assert.True(alm.Test.CanPost("Test"));
            alm.Test.AfterPost("Test");
            Assert.Equal(new[] { req }, alm.Test.GetCoveredRequirementFields(new List<string> { "RQ_REQ_ID" }).Values.Select(v => v["RQ_REQ_ID"]));
        }

        [Fact]
        public void RiskIsCalculatedFromImpactAndLikelihood()
        {
            var alm = new Alm();
            alm.Req.AlmOtaSetup(alm.NewReq("Log-in", values: ("RQ_USER_02", "Rare")));
            alm.Req.SetFieldValue("RQ_USER_01", "High");

            alm.Req.FieldChange("RQ_USER_01");
            Assert.Equal("Medium", alm.Req.GetFieldValue("RQ_USER_03"));
            Assert.Equal("Medium", alm.Req.GetFieldValue("RQ_USER_04"));
        }
    }
}

namespace AlmApi.Tests
{
    public class DialogAndPlugInTests
    {
        [Fact]
        public void SavingAsksForAReviewer()
        {
            var alm = new Alm();
            alm.Req.AlmOtaSetup(alm.NewReq("Log-in"));
            List<string> offered = null;

            using (new Ui<DlgSelectUser>(f =>
            {
                var users = Ui<Form>.Field<ListBox>(f, "lbUsers");
                offered = users.Items.Cast<AlmUserInfo>().Select(u => u.UserId).ToList();
                users.SelectedIndex = 0;
                Ui<Form>.Field<Button>(f, "btnOk").PerformClick();
            }))
                Assert.True(alm.Req.CanPost());
            Assert.Equal(new[] { "alex_alm" }, offered);
            Assert.Equal("<html><body>Reviewer: alex_alm</body></html>", alm.Req.GetFieldValue("RQ_REQ_COMMENT"));

            // cancelling the dialog refuses the save
            alm.Ctx.RemoveVariable("SelectedUser", RulesetVarType.Transaction);
            using (new Ui<DlgSelectUser>(f => f.Close()))
                Assert.False(alm.Req.CanPost());
        }

        [Fact]
        public void PlugInsAreLoadedFromBesideTheEngine()
        {
            string dir = Path.Combine(Path.GetDirectoryName(typeof(PlugInManager).Assembly.Location), "PlugIns");
            Directory.CreateDirectory(dir);
            File.Copy(typeof(Alm).Assembly.Location, Path.Combine(dir, "AlmApi.Tests.dll"), true);
            try
            {
                var pm = new PlugInManager { PlugInPath = "no such folder" };
                pm.LoadAllFiles();
                Assert.Equal(dir + Path.DirectorySeparatorChar, pm.PlugInPath);
                Assert.Equal(new[] { "AlmApi.Tests.dll" }, pm.ActivePlugInsDictionary.Keys);
                Assert.Equal("", pm.CheckVersions());
            }
            finally { Directory.Delete(dir, true); }
        }

        public class LowerCaseModuleVerification : Telsatra.AgiliProve.Core.Ruleset.Verifications.AbstractVerification
        {
            public const string SHORT_DESC = "Lower-case module check";
            public static bool isModuleEnabled(string system, string rulesetEntityType) => true;
            public override void Verification() { }
        }

        [Fact]
        public void VerificationWithOnlyALowerCaseModuleCheckKeepsIt()
        {
            string file = typeof(Alm).Assembly.Location;
            var plugIn = new CPlugIn(new PlugInManager { PlugInPath = Path.GetDirectoryName(file) + Path.DirectorySeparatorChar }, file);
            plugIn.LoadPlugIn();
            Assert.Equal("isModuleEnabled", plugIn.GetVerificationTypeInfos().Single(v => v.t == typeof(LowerCaseModuleVerification)).mi?.Name);
        }
    }

    public class ErrorPathTests
    {
        [Fact]
        public void UnknownImpactLeavesTheRiskAlone()
        {
            var alm = new Alm();
            alm.Req.AlmOtaSetup(alm.NewReq("Log-in", values: ("RQ_USER_02", "Rare")));
            alm.Req.SetFieldValue("RQ_USER_01", "Huge");

            alm.Req.FieldChange("RQ_USER_01");
            Assert.StartsWith("Error with Impact Value", alm.Message);
            Assert.Equal("", alm.Req.GetFieldValue("RQ_USER_03"));
        }

        [Fact]
        public void StepWithABadRequirementIdCannotBeSaved()
        {
            var alm = new Alm();
            var test = alm.NewTest("Login test", "12x");
            alm.Test.AlmOtaSetup(test.ID.ToString());

            Assert.False(alm.Test.CanPost("Test"));
            Assert.Contains("Enter user contains invalid ReqId: 12x", alm.Shown.Last().ErrorDetails);
        }

        [Fact]
        public void CopyWithoutASelectedRequirementFails()
        {
            var alm = new Alm();
            Assert.False(alm.ReqEntity.ExecuteALMAction("Req", "Copy"));
            Assert.Equal("No requirement selected for clone.", alm.Message);
        }

        [Fact]
        public void ReExecutionOfARunOfATestWithoutStepsFindsNothingToSkip()
        {
            var alm = new Alm();
            var folder = (SubjectNode)((SubjectNode)((TreeManager)alm.Conn.TreeManager).TreeRoot("Subject")).AddNode("Smoke");
            var test = (Mercury.TD.Client.Ota.QC9.Test)((TestFactory)folder.TestFactory).AddItem("Start-up");
            var ts = (TestSet)((TestSetFactory)alm.Conn.TestSetFactory).AddItem("Sprint 1");
            var tst = (TSTest)((TSTestFactory)ts.TSTestFactory).AddItem(test.ID);
            var run = (Run)((RunFactory)tst.RunFactory).AddItem("Run 1");
            run.Post();
            var runs = (RunSystemEntitySupport)alm.Sys.Object.GetSystemEntitySupport("Run");
            runs.AlmOtaSetup(run.ID.ToString());
            var entity = new Mock<IRulesetEntity>();
            entity.SetupGet(e => e.SystemEntitySupport).Returns(runs);
            entity.SetupGet(e => e.RulesetContext).Returns(alm.Ctx);

            Assert.True(new RunReExecutionVerifyTestCondition { RulesetEntity = entity.Object }.CheckCondition());
            Assert.Equal("[]", alm.Ctx.GetVariable("RunReExecutionInfo", RulesetVarType.Transaction));
        }

        [Fact]
        public void ActionNameIsClearedOnceAnAlmActionEnds()
        {
            var alm = new Alm();
            foreach (var name in new[] { "Run", "Test", "Req", "Component", "Resource", "TestSet", "Defect" })
            {
                Assert.True(((AbstractALMRulesetEntity)alm.Ctx.GetRulesetEntity(name)).ExecuteALMAction(name, "Refresh"));
                Assert.Equal(new string[0], alm.Ctx.GetVariableNames(RulesetVarType.Local).Where(v => v == "" || v == "ActionName"));
            }
        }

        [Fact]
        public void FailedSaveBeforeAnActionStopsIt()
        {
            var support = new Mock<ISystemEntitySupport>();
            support.Setup(s => s.IsEntitySelected()).Returns(true);
            support.Setup(s => s.Post(It.IsAny<string>(), false)).Throws(new InvalidOperationException("Required field missing"));
            var entity = new Mock<IRulesetEntity>();
            entity.SetupGet(e => e.SystemEntitySupport).Returns(support.Object);

            Assert.Throws<InvalidOperationException>(() => new QcActionList(entity.Object).Execute());
            support.Verify(s => s.Refresh(), Times.Never());
        }

        [Fact]
        public void ScriptSetOrCheckOutOfAnotherRequirementThatFailsKeepsTheScriptsOwn()
        {
            var alm = new Alm();
            alm.Conn.AlmProject.VersionControl = true;
            string own = alm.NewReq("Log-in"), other = alm.NewReq("Password", null, ("RQ_VC_STATUS", "Checked_Out"), ("RQ_VC_CHECKOUT_USER_NAME", "kim"));
            alm.Req.AlmOtaSetup(own);

            Assert.Throws<InvalidOperationException>(() => new AP_Global(alm.Sys.Object).AP_Requirement.SetFieldValue(other, "RQ_REQ_NAME", "Secret", true));
            Assert.Equal(own, alm.Req.Id);
            Assert.Throws<InvalidOperationException>(() => new AP_Global(alm.Sys.Object).AP_Requirement.CheckOut(other, "Secret"));
            Assert.Equal(own, alm.Req.Id);
        }

        [Fact]
        public void ChangedFallbackOfQcActionsIsADifference()
        {
            QcActions Load(string label)
            {
                var qc = new QcActions((IRulesetEntity)null);
                qc.DoLoadXML(XElement.Parse($"<qcActions uid=\"Q1\"><executableSupport uid=\"Q1E\" userLabel=\"{label}\" /></qcActions>"));
                qc.GenerateDiffHash(true);
                return qc;
            }
            var before = Load("Run");
            before.DoCompare(Load("Skip"), true);
            Assert.Equal(DiffType.CHILD_DIFF, before.GetDiffType());
        }

        [Fact]
        public void ChangedOverrideDisplayIsMarkedInTheApproverViewEditor()
        {
            var alm = new Alm();
            ApproverView View(string overrideDisplay)
            {
                var view = new ApproverView(alm.ReqEntity);
                view.DoLoadXML(XElement.Parse($"<approverView actionName=\"Review\" parallelGroups=\"\" approvalSelection=\"Reviewed\" overrideDisplay=\"{overrideDisplay}\" stateMachine=\"Master\" currentStatus=\"Draft\" currentPending=\"\" addlFieldFilter=\"\" uid=\"V1\"><visibleSupport uid=\"V1S\" /></approverView>"));
                view.GenerateDiffHash(true);
                return view;
            }
            var after = View("Review it");
            after.DoCompare(View(""), true);
            using (var editor = new CtlApproverViewEditor())
            {
                editor.setup(alm.ReqEntity, after, true);
                var marker = (Bitmap)Ui<Form>.Field<PictureBox>(editor, "picOverrideDisplay").Image;
                Assert.Equal(((Bitmap)UIHelper.GetDiffImage(DiffType.DIFFERENT)).GetPixel(8, 8), marker?.GetPixel(8, 8));
            }
        }
    }
}
