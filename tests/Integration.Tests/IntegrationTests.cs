using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Mercury.TD.Client.Ota.QC9;
using Telsatra.AgiliProve.ALM.API.Models.Signature;
using Telsatra.AgiliProve.ALM.Integration.Service;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Integration.Tests
{
    /// <summary>The AgiliProve server stand-in on a free loopback port, for the whole test run.</summary>
    public class ServerFixture : IDisposable
    {
        public readonly string Url;
        readonly HttpListener _listener;

        public ServerFixture()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _listener = AgiliProveServer.Program.Start(port, new string[0]);
            Url = $"http://127.0.0.1:{port}/api/";
        }

        public void Dispose() => _listener.Close();
    }

    public class AlmContextTests : IClassFixture<ServerFixture>
    {
        /// <summary>No plug-in folder: the engine looks beside itself, where there is none.</summary>
        const string NoPlugIns = "";
        readonly ServerFixture _server;
        public AlmContextTests(ServerFixture server) { _server = server; }

        /// <summary>A project seeded with the test ruleset and the site pointing at the server stand-in.</summary>
        TDConnection Project(string url = null, string minimumEngine = "*", string maximumEngine = "*")
        {
            var ruleset = XDocument.Load(Path.Combine(Path.GetDirectoryName(typeof(AlmContextTests).Assembly.Location), "Ruleset.xml"));
            ruleset.Root.Element("context").SetAttributeValue("minimumEngineVersion", minimumEngine);
            ruleset.Root.Element("context").SetAttributeValue("maximumEngineVersion", maximumEngine);
            var settings = new Dictionary<string, string>
            {
                ["configName"] = "Integration", ["configVersion"] = "1.0", ["publishDate"] = "2024-01-01", ["Context"] = ruleset.ToString(),
            };
            foreach (var entity in ruleset.Root.Elements("rulesetEntity")) settings[(string)entity.Attribute("name")] = entity.ToString();
            return OtaSeed.CreateConnection(siteParameters: new Dictionary<string, string> { ["AGILIPROVE_URL"] = url ?? _server.Url },
                commonSettings: new Dictionary<string, IDictionary<string, string>> { ["BravoTia_AgiliProve_ALM_Config"] = settings });
        }

        /// <summary>An AlmContext behind the licence check: connected, then set up as after a granted licence.</summary>
        AlmContext Session(TDConnection conn)
        {
            var context = new AlmContext();
            context.Connect(conn, "1.0");
            Assert.True(context.InitializeLicensed(NoPlugIns));
            return context;
        }

        [Fact]
        public void BehindTheLicence_TheSessionIsSetUpWithContextCanLogin()
        {
            var context = Session(Project());

            Assert.Equal("alex_alm", context.GetGlobalVariable("SessionOf"));
            Assert.NotNull(context.GetReqEngine());
        }

        [Theory]
        [InlineData("8.10", "*", true, "")]
        [InlineData("99.0", "*", false, "does not meet minimum requirements")]
        [InlineData("*", "8.9", false, "does not meet maximum requirements")]
        public void BehindTheLicence_TheRulesetsEngineVersionsGateTheSession(string minimum, string maximum, bool starts, string message)
        {
            var context = new AlmContext();
            context.Connect(Project(minimumEngine: minimum, maximumEngine: maximum), "1.0");
            bool ok = !starts;
            string shown = Dialogs.Closed(() => ok = context.InitializeLicensed(NoPlugIns));

            Assert.Equal(starts, ok);
            Assert.Contains(message, shown);
        }

        [Fact]
        public void BehindTheLicence_TheEditorShortcutFindsTheRulesetEditorBesideTheEngine()
        {
            Assert.NotNull(Session(Project())._oTestMessageFilter);
        }

        [Fact]
        public void CanPost_RunsTheVerificationOnTheEntityFields()
        {
            var conn = Project();
            var reqEngine = Session(conn).GetReqEngine();
            dynamic req = conn.ReqFactory.AddItem("Log-in page");
            req.Post();
            var fields = new WorkflowFields(req);

            bool denied = true;
            string shown = Dialogs.Closed(() => denied = reqEngine.Req_CanPost(fields));
            req["RQ_REQ_PRIORITY"] = "3-High";

            Assert.False(denied);
            Assert.Contains("A requirement needs a priority", shown);
            Assert.True(reqEngine.Req_CanPost(fields));
        }

        [Fact]
        public void FieldChange_RunsTheConsequenceAndSetsTheFormFlags()
        {
            var conn = Project();
            var reqEngine = Session(conn).GetReqEngine();
            dynamic req = conn.ReqFactory.AddItem("Log-in page");
            req.Post();
            var fields = new WorkflowFields(req);

            string shown = Dialogs.Closed(() => reqEngine.Req_FieldChange(fields, "RQ_REQ_STATUS"));

            Assert.Contains("The status change made it urgent", shown);
            Assert.Equal("5-Urgent", fields.Field("RQ_REQ_PRIORITY").Value);
            Assert.False(fields.Field("RQ_REQ_COMMENT").IsVisible);
            Assert.True(fields.Field("RQ_REQ_COMMENT").IsReadOnly);
            Assert.False(fields.Field("RQ_REQ_STATUS").IsReadOnly);
        }

        [Fact]
        public void ActionCanExecute_IsGatedByTheActionsVerification()
        {
            var conn = Project();
            var reqEngine = Session(conn).GetReqEngine();
            dynamic req = conn.ReqFactory.AddItem("Log-in page");
            req.Post();
            var fields = new WorkflowFields(req);

            bool allowed = reqEngine.Req_ActionCanExecute(fields, null, "Delete");
            req["RQ_REQ_STATUS"] = "Approved";
            bool denied = true;
            string shown = Dialogs.Closed(() => denied = reqEngine.Req_ActionCanExecute(fields, null, "Delete"));

            Assert.True(allowed);
            Assert.False(denied);
            Assert.Contains("An approved requirement stays", shown);
        }

        [Fact]
        public void Transition_AsksForTheNewStatusInARuleDialogAndMovesTheDefect()
        {
            var conn = Project();
            var defectEngine = Session(conn).GetDefectEngine();
            dynamic bug = conn.BugFactory.AddItem("Button does nothing");
            bug["BG_STATUS"] = "New";
            bug.Post();

            bool ok = false;
            string shown = Dialogs.Closed(() => ok = defectEngine.Defect_ActionCanExecute(new WorkflowFields(bug), null, "Defect.ChangeStatus"), Dialogs.Choose("Open"));

            Assert.True(ok);
            Assert.Contains("Change status", shown);
            Assert.Equal("Open", bug["BG_STATUS"]);
        }

        [Fact]
        public void ExploratoryRun_FromATestSetEndsWithItsStatusDurationAndPlainStepDescriptions()
        {
            var conn = Project();
            var testSetEngine = Session(conn).GetTestSetEngine();
            string file = Path.Combine(Path.GetTempPath(), "AgiliProve.txt");
            File.WriteAllText(file, "AgiliProve");
            dynamic att = conn.ReqFactory[0].Attachments.AddItem(DBNull.Value);
            att.FileName = file;
            att.Post();
            dynamic test = conn.TestFactory.AddItem("Checkout");
            test.Post();
            dynamic testSet = conn.TestSetFactory.AddItem("Sprint 7");
            testSet.Post();
            dynamic instance = testSet.TSTestFactory.AddItem(test.ID);
            instance.Post();

            var done = new HashSet<Form>();
            Control C(Form f, string name) => f.Controls.Find(name, true).First();
            string shown = Dialogs.Closed(() => testSetEngine.TestSet_ActionCanExecute(null, new WorkflowFields(testSet), new WorkflowFields(instance), null, "Explore"), f =>
            {
                if (!done.Add(f)) return;
                if (f.Controls.Find("btnStart", true).Any()) ((Button)C(f, "btnStart")).PerformClick();
                else if (!f.Controls.Find("btnEndObservations", true).Any()) f.Close();
                else
                {
                    C(f, "txtScenarioName").Text = "Pay with a <saved> card";
                    ((Button)C(f, "btnPassObservation")).PerformClick();
                    ((Button)C(f, "btnAdd")).PerformClick();
                    C(f, "txtScenarioName").Text = "Cancel the payment";
                    ((Button)C(f, "btnFailObservation")).PerformClick();
                    ((ListView)C(f, "lvSteps")).Items[0].Selected = true;
                    ((Button)C(f, "btnEndObservations")).PerformClick();
                }
            });

            dynamic run = instance.RunFactory.NewList("")[1];
            Assert.DoesNotContain("Unexpected Error", shown);
            Assert.Equal("Failed", run.Status);
            Assert.True(Convert.ToInt32(run["RN_DURATION"]) >= 1);
            Assert.Equal(new[] { "<html><body>Pay with a &lt;saved&gt; card</body></html>", "<html><body>Cancel the payment</body></html>" },
                ((System.Collections.IEnumerable)run.StepFactory.NewList("")).Cast<dynamic>().Select(s => (string)s["ST_DESCRIPTION"]));
        }

        [Fact]
        public void CanLogout_RunsContextCanLogout()
        {
            var context = Session(Project());
            context.SetGlobalVariable("Unsaved", "Y");
            bool denied = true;
            string shown = Dialogs.Closed(() => denied = context.CanLogout());
            context.SetGlobalVariable("Unsaved", "N");

            Assert.False(denied);
            Assert.Contains("Save your work first", shown);
            Assert.True(context.CanLogout());
            Assert.Equal("logged out", context.GetGlobalVariable("SessionOf"));
        }

        [Fact]
        public void FolderStructure_IsBuiltBesideTheRequirement()
        {
            AgiliProveServer.AlmIntegrationApi.FolderStructures["Design"] = new[] { "Design/Specs", "Design/Reviews/Open" };
            var conn = Project();
            var context = Session(conn);
            dynamic product = conn.ReqFactory.AddItem("Product");
            product.Post();
            dynamic req = conn.ReqFactory.AddItem("Log-in page");
            req.ParentId = product.ID;
            req.Post();
            context.SetGlobalVariable("Structure", "Design");

            bool ok = false;
            Dialogs.Closed(() => ok = context.GetReqEngine().Req_ActionCanExecute(new WorkflowFields(req), null, "Scaffold"));
            var folders = conn.AlmProject.Rows("REQ").Where(r => r.Str("RQ_TYPE_ID") == "Folder").ToDictionary(r => r.Str("RQ_REQ_NAME"), r => r);

            Assert.True(ok);
            Assert.Equal(product.ID.ToString(), folders["Specs"].Str("RQ_FATHER_ID"));
            Assert.Equal(product.ID.ToString(), folders["Reviews"].Str("RQ_FATHER_ID"));
            Assert.Equal(folders["Reviews"].Str("RQ_REQ_ID"), folders["Open"].Str("RQ_FATHER_ID"));
        }

        [Fact]
        public void FolderStructure_OfAnUnknownNameIsNotFound()
        {
            var conn = Project();
            var context = Session(conn);
            dynamic req = conn.ReqFactory.AddItem("Log-in page");
            req.Post();
            context.SetGlobalVariable("Structure", "Nowhere");

            bool ok = true;
            string shown = Dialogs.Closed(() => ok = context.GetReqEngine().Req_ActionCanExecute(new WorkflowFields(req), null, "Scaffold"));

            Assert.False(ok);
            Assert.Contains("Specified Folder Structure Not Found", shown);
        }

        [Fact]
        public void CloneTest_CopiesTheTestIntoItsFolder()
        {
            var conn = Project();
            var context = Session(conn);
            dynamic folder = ((TreeManager)conn.TreeManager).TreeRoot("Subject").AddNode("Log-in");
            dynamic test = folder.TestFactory.AddItem("Enter user");
            test.Post();
            foreach (var name in new[] { "Open page", "Submit" }) { dynamic step = test.DesignStepFactory.AddItem(null); step.StepName = name; step.Post(); }

            bool ok = false;
            Dialogs.Closed(() => ok = context.GetTestPlanEngine().Test_ActionCanExecute(null, new WorkflowFields(test), null, null, null, null, "Clone"));
            dynamic clone = conn.TestFactory[context.RulesetContext.GetVariable("CloneNewTestId", Telsatra.AgiliProve.Core.API.Enums.RulesetVarType.Local)];

            Assert.True(ok);
            Assert.Equal("Enter user_Copy", clone.Name);
            Assert.Equal(test.FolderId, clone.FolderId);
            Assert.Equal(new[] { "Open page", "Submit" }, ((System.Collections.IEnumerable)clone.DesignStepFactory.NewList("")).Cast<dynamic>().Select(s => (string)s.StepName));
        }

        [Fact]
        public void ScriptVariables_AreKeptPerScope()
        {
            var context = Session(Project());
            context.SetGlobalVariable("Build", "global");
            context.SetTransactionVariable("Build", "transaction");

            Assert.Equal("transaction", context.GetVariable("Build"));
            context.SetLocalVariable("Build", "local");
            Assert.Equal("local", context.GetVariable("Build"));
            Assert.Equal("global", context.GetGlobalVariable("Build"));
            Assert.Equal("transaction", context.GetTransactionVariable("Build"));
        }

        [Fact]
        public void Signature_IsStoredOnTheServerAndItsHashChecked()
        {
            var context = Session(Project());
            var entity = new SignatureEntity { EntityType = "Req" };
            entity.AddField("RQ_REQ_NAME", "Name", "Log-in page");

            var sigs = context.DoSignature(new DoSignatureData { EntityType = "Req", EntityId = "1", UserId = "alex_alm", Meaning = "Approved", ExcludeFields = "", entity = entity });

            Assert.Equal("Approved", Assert.Single(sigs).Meaning);
            Assert.True(context.HasSignature("Req", "1", "alex_alm", true, ""));
            Assert.True(context.VerifyEntitySigHashAgainstALM("1", "Req", true, "", "", entity));
            entity.Fields[0].Value = "Changed page";
            Assert.False(context.VerifyEntitySigHashAgainstALM("1", "Req", true, "", "", entity));
        }

        [Fact]
        public void ESignature_IsAskedAgainAfterAWrongPasswordAndStoredOnTheServer()
        {
            var conn = Project();
            AlmSite.Current.Users["alex_alm"].Password = "s3cret";
            var reqEngine = Session(conn).GetReqEngine();
            dynamic req = conn.ReqFactory.AddItem("Sign-off page");
            req.Post();

            bool signed = false;
            string shown = Dialogs.Closed(() => signed = reqEngine.Req_ActionCanExecute(new WorkflowFields(req), null, "Sign"),
                Dialogs.Answer(new[] { "alex_alm", "wrong", "Approved" }, new[] { "alex_alm", "s3cret", "Approved" }));

            Assert.True(signed);
            Assert.Contains("Invalid credentials provided", shown);
            string id = req.ID.ToString();
            Assert.Equal("Approved", Assert.Single(AgiliProveServer.AlmIntegrationApi.Signatures, s => s.EntityName == "Sign-off page").Meaning);
            Assert.Single(AgiliProveServer.AlmIntegrationApi.Lifecycle, l => l.Type == "Failed Signature" && l.EntityType == "Req" && l.EntityId == id);
            Assert.Contains("Meaning: Approved", (string)req["RQ_REQ_COMMENT"]);
        }

        [Fact]
        public void TestPlanReport_AsksOnceAndTheAnswersReachTheReport()
        {
            var conn = Project();
            var context = Session(conn);
            context.SetGlobalVariable("TestCfg", "{}");
            var folder = (SubjectNode)((SubjectNode)((TreeManager)conn.TreeManager).TreeRoot("Subject")).AddNode("Log-in");
            var test = (Test)((TestFactory)folder.TestFactory).AddItem("Login test");
            var tests = (TSTestFactory)((TestSet)((TestSetFactory)conn.TestSetFactory).AddItem("Sprint 1")).TSTestFactory;
            var run = (Run)((RunFactory)((TSTest)tests.AddItem(test.ID)).RunFactory).AddItem("Run 1");
            run.Status = "Passed";
            run.Post();
            string report = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), $"Test_DEFAULT-Demo__{test.ID}_Login test.docx");
            File.Delete(report);

            string shown = Dialogs.Closed(() => context.GetTestPlanEngine().Test_ActionCanExecute(null, new WorkflowFields(test), null, null, null, null, "Report"),
                Dialogs.Answer(new[] { "Y", "N", "N", "docx" }));

            Assert.Single(shown.Split('\n'), l => l.StartsWith("Test report:"));
            using (var doc = DocumentFormat.OpenXml.Packaging.WordprocessingDocument.Open(report, false))
                Assert.Contains("Run 1", doc.MainDocumentPart.Document.Body.InnerText);
        }

        [Theory]
        [InlineData("http://127.0.0.1:1/api/", "Problem with AgiliProve Server Connection")]
        [InlineData(null, "Error in Integration Test")]
        public void Initialize_StopsWhenTheServerCannotBeReached(string url, string message)
        {
            var conn = Project(url ?? _server.Url + "nowhere/");
            bool ok = true;
            string shown = Dialogs.Closed(() => ok = new AlmContext().Initialize(conn, "1.0", NoPlugIns));

            Assert.False(ok);
            Assert.Contains(message, shown);
        }

        [Theory]
        [InlineData("Req")]
        [InlineData("Test")]
        [InlineData("TestSet")]
        [InlineData("Run")]
        [InlineData("Defect")]
        [InlineData("Resource")]
        [InlineData("Component")]
        public void FieldCanChange_IsDeniedAndAllowedByTheModulesVerification(string module)
        {
            var conn = Project();
            var context = Session(conn);
            Func<string, bool> canChange = Modules.FieldCanChange(conn, context, module);

            bool allowed = canChange("Open"), denied = true;
            string shown = Dialogs.Closed(() => denied = canChange("Blocked"));

            Assert.True(allowed);
            Assert.False(denied);
            Assert.Contains("Status Blocked is not allowed", shown);
        }
    }

    /// <summary>Each module's entities as the ALM client's workflow hands them on, and its engine's event calls.</summary>
    static class Modules
    {
        static dynamic Fields(dynamic entity) => new WorkflowFields((Entity)entity);

        static dynamic Add(dynamic factory, string name)
        {
            dynamic item = factory.AddItem(name);
            item.Post();
            return item;
        }

        public static Func<string, bool> FieldCanChange(TDConnection conn, AlmContext context, string module)
        {
            switch (module)
            {
                case "Req":
                    var req = Fields(Add(conn.ReqFactory, "Log-in page"));
                    return v => context.GetReqEngine().Req_FieldCanChange(req, "RQ_REQ_STATUS", v);
                case "Test":
                    dynamic test = Add(conn.TestFactory, "Log in");
                    var t = Fields(test);
                    return v => context.GetTestPlanEngine().Test_FieldCanChange(null, t, Fields(Add(test.DesignStepFactory, "Step 1")), null, null, "TS_STATUS", v);
                case "TestSet":
                    var ts = Fields(Add(conn.TestSetFactory, "Smoke"));
                    return v => context.GetTestSetEngine().TestSet_FieldCanChange(null, ts, null, "CY_STATUS", v);
                case "Run":
                    var run = Fields(Add(conn.RunFactory, "Run 1"));
                    return v => context.GetRunEngine().Run_FieldCanChange(run, null, "RN_STATUS", v);
                case "Defect":
                    var bug = Fields(Add(conn.BugFactory, "Button does nothing"));
                    return v => context.GetDefectEngine().Defect_FieldCanChange(bug, "BG_STATUS", v);
                case "Resource":
                    var rsc = Fields(Add(conn.QCResourceFactory, "Data file"));
                    return v => context.GetResourceEngine().Resource_FieldCanChange(null, rsc, "RSC_TYPE", v);
                default:
                    var comp = Fields(Add(conn.ComponentFactory, "Log-in"));
                    return v => context.GetBusCompEngine().Component_FieldCanChange(null, comp, null, null, "CO_STATUS", v);
            }
        }
    }

    static class Dialogs
    {
        /// <summary>Runs the action, closing (or answering) each modal dialog it shows; gives back their captions and texts.</summary>
        public static string Closed(Action action, Action<Form> answer = null)
        {
            var shown = new List<string>();
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (var f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    shown.Add(f.Text + ": " + (f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(f)
                        ?? string.Join(" ", All(f).Select(c => c.Text))));
                    if (answer != null) answer(f); else f.Close();
                }
            };
            timer.Start();
            try { action(); } finally { timer.Dispose(); }
            return string.Join("\n", shown);
        }

        /// <summary>Picks the item in the dialog's drop-down and presses its OK button.</summary>
        public static Action<Form> Choose(string item) => f =>
        {
            All(f).OfType<ComboBox>().First().SelectedItem = item;
            All(f).OfType<Button>().First(b => b.Text == "OK").PerformClick();
        };

        /// <summary>Fills a rule dialog's inputs, in order, with the next answer and presses OK; closes any other box.</summary>
        public static Action<Form> Answer(params string[][] answers)
        {
            var next = new Queue<string[]>(answers);
            return f =>
            {
                if (f.GetType().Name != "DialogUI" || next.Count == 0) { f.Close(); return; }
                var inputs = All(f).Where(c => c is TextBox || c is ComboBox).OrderBy(c => c.Top).ToList();
                string[] answer = next.Dequeue();
                for (int i = 0; i < answer.Length; i++) inputs[i].Text = answer[i];
                All(f).OfType<Button>().First(b => b.Text == "OK").PerformClick();
            };
        }

        static IEnumerable<Control> All(Control control) => control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
    }
}
