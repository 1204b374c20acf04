using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DocumentFormat.OpenXml.Packaging;
using Mercury.TD.Client.Ota.QC9;
using Moq;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.Data;
using Telsatra.AgiliProve.ALM.Data.Enums;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using Telsatra.AgiliProve.Core.API.Interfaces.UI;
using Telsatra.AgiliProve.Core.Ruleset;
using Telsatra.AgiliProve.Core.Ruleset.Consequences;
using Telsatra.AgiliProve.Core.Ruleset.Verifications;
using UglyToad.PdfPig;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlmApi003.Tests
{
    /// <summary>A ruleset entity under the name of one of the ALM modules, with its own entity support.</summary>
    public class ModuleEntity : ContextRulesetEntity
    {
        readonly string name;
        ISystemEntitySupport support;
        public ModuleEntity(RulesetContext ctx, string name) : base(ctx) { this.name = name; }
        public override string Name => name;
        public override string RulesetEntityType => name;
        public override ISystemEntitySupport SystemEntitySupport => support;
        public override void SetSystemEntitySupport(ISystemEntitySupport s) => support = s;
    }

    /// <summary>The Run entity, with the ALM actions it is asked to execute.</summary>
    public class RunEntity : ModuleEntity, Telsatra.AgiliProve.ALM.Data.Interfaces.IAlmRulesetEntity
    {
        public List<string> Actions = new List<string>();
        public RunEntity(RulesetContext ctx) : base(ctx, "Run") { }
        public List<(string, string)> GetApproverViewNames() => new List<(string, string)>();
        public IApproverView GetApproverView(string approvalSelection) => null;
        public bool ExecuteALMAction(string entityType, string qcActionName) { Actions.Add(qcActionName); return true; }
    }

    /// <summary>
    /// The ALM client's side: a seeded stand-in project (domain D, projects P and Q, user alice),
    /// 003's data layer over it, a ruleset context, and the entity supports the host builds
    /// (played by mocks that hand on to the data layer).
    /// </summary>
    public class Alm
    {
        public static readonly string[] Modules = { "Req", "Component", "Resource", "Test", "TestSet", "Run", "Defect" };
        public IAlmHelper H;
        public RulesetContext Ctx = new RulesetContext("ALM");
        public Mock<IALMSystemSupport> Sys = new Mock<IALMSystemSupport>();
        public Mock<IRunSystemEntitySupport> Run = new Mock<IRunSystemEntitySupport>();
        public Mock<IRequirementSystemEntitySupport> Req = new Mock<IRequirementSystemEntitySupport>();
        public Mock<ITestSystemEntitySupport> Test = new Mock<ITestSystemEntitySupport>();
        public Mock<ITestSetSystemEntitySupport> TestSet = new Mock<ITestSetSystemEntitySupport>();
        public TDConnection Conn => H.otaTDConn;

        public static TDConnection Open(string project = "P")
        {
            var conn = new TDConnection();
            conn.InitConnectionEx("http://127.0.0.1:8080/qcbin");
            conn.Login("alice", "pw");
            conn.Connect("D", project);
            return conn;
        }

        public Alm()
        {
            AlmSite.Current = new AlmSite();
            AlmSite.Current.AddUser("alice", "pw");
            foreach (var p in new[] { "P", "Q" }) AlmSite.Current.AddProject("D", p).ProjectUsers.Add("alice");
            H = AlmHelperFactory.Get(Open());
            foreach (var n in Modules) Ctx.AddRulesetEntity(n == "Run" ? new RunEntity(Ctx) : new ModuleEntity(Ctx, n));
            Sys.SetupGet(s => s.ClientType).Returns(ALMClientType.HPINTEGRATION);
            Sys.SetupGet(s => s.AlmHelper).Returns(H);
            Sys.SetupGet(s => s.RulesetContext).Returns(Ctx);
            Sys.SetupGet(s => s.RunSystemEntitySupport).Returns(Run.Object);
            Sys.Setup(s => s.GetSystemEntitySupport(It.IsAny<string>())).Returns((string n) => Ctx.GetRulesetEntity(n).SystemEntitySupport);
            Ctx.SystemSetup(Sys.Object, new Dictionary<string, string>(), new Dictionary<string, string>());
            H.AlmRunData.RulesetContext = H.AlmTestData.RulesetContext = H.AlmReqData.RulesetContext = Ctx;
            Run.SetupGet(r => r.AlmRunData).Returns(H.AlmRunData);
            Run.SetupGet(r => r.RulesetContext).Returns(Ctx);
            Run.SetupGet(r => r.ALMSystemSupport).Returns(Sys.Object);
            Run.SetupGet(r => r.Id).Returns(() => H.AlmRunData.Id);
            Run.SetupGet(r => r.Name).Returns(() => H.AlmRunData.Name);
            Run.Setup(r => r.GetFieldValue(It.IsAny<string>())).Returns((string f) => H.AlmRunData.GetFieldValue(f));
            Run.Setup(r => r.SetFieldValue(It.IsAny<string>(), It.IsAny<string>())).Callback((string f, string v) => H.AlmRunData.SetFieldValue(f, v));
            Run.Setup(r => r.Post(It.IsAny<string>(), It.IsAny<bool>())).Callback(() => H.AlmRunData.Post());
            Run.Setup(r => r.GetRunSchemas()).Returns(() => H.AlmRunData.GetRunSchemas());
            Run.Setup(r => r.GetSchema(It.IsAny<string>())).Returns((string t) => H.AlmRunData.GetSchema(t));
            Ctx.GetRulesetEntity("Run").SetSystemEntitySupport(Run.Object);
            Req.SetupGet(r => r.AlmReqData).Returns(H.AlmReqData);
            Req.SetupGet(r => r.RulesetContext).Returns(Ctx);
            Req.SetupGet(r => r.ALMSystemSupport).Returns(Sys.Object);
            Req.SetupGet(r => r.Id).Returns(() => H.AlmReqData.Id);
            Req.SetupGet(r => r.Name).Returns(() => H.AlmReqData.Name);
            Req.Setup(r => r.GetFieldValue(It.IsAny<string>())).Returns((string f) => H.AlmReqData.GetFieldValue(f));
            Req.Setup(r => r.GetSchema(It.IsAny<string>())).Returns((string t) => H.AlmReqData.GetSchema(t));
            Ctx.GetRulesetEntity("Req").SetSystemEntitySupport(Req.Object);
            Test.SetupGet(t => t.AlmTestData).Returns(H.AlmTestData);
            Test.SetupGet(t => t.RulesetContext).Returns(Ctx);
            Test.SetupGet(t => t.ALMSystemSupport).Returns(Sys.Object);
            Test.SetupGet(t => t.Id).Returns(() => H.AlmTestData.Id);
            Test.SetupGet(t => t.Name).Returns(() => H.AlmTestData.Name);
            Test.Setup(t => t.GetFieldValue(It.IsAny<string>())).Returns((string f) => H.AlmTestData.GetFieldValue(f));
            Test.Setup(t => t.GetTestSchemas()).Returns(() => H.AlmTestData.GetTestSchemas());
            Ctx.GetRulesetEntity("Test").SetSystemEntitySupport(Test.Object);
            TestSet.SetupGet(t => t.AlmTestSetData).Returns(H.AlmTestSetData);
            TestSet.SetupGet(t => t.RulesetContext).Returns(Ctx);
            TestSet.SetupGet(t => t.ALMSystemSupport).Returns(Sys.Object);
            TestSet.SetupGet(t => t.Id).Returns(() => H.AlmTestSetData.Id);
            TestSet.SetupGet(t => t.Name).Returns(() => H.AlmTestSetData.Name);
            Ctx.GetRulesetEntity("TestSet").SetSystemEntitySupport(TestSet.Object);
        }

        /// <summary>A test with two design steps in the Subject/Log-in folder, in a test set, run once with its steps passed.</summary>
        public Run SeedRun()
        {
            var folder = (SubjectNode)((SubjectNode)((TreeManager)Conn.TreeManager).TreeRoot("Subject")).AddNode("Log-in");
            var test = (Test)((TestFactory)folder.TestFactory).AddItem("Login test");
            foreach (var step in new[] { "Enter user", "Press OK" })
            {
                var ds = (DesignStep)((DesignStepFactory)test.DesignStepFactory).AddItem(DBNull.Value);
                ds.StepName = step;
                ds.StepDescription = step + " in the log-in form";
                ds.Post();
            }
            // the root requirement holds the project's AgiliProve files
            string file = Path.Combine(Path.GetTempPath(), "AgiliProve.txt");
            File.WriteAllText(file, "AgiliProve");
            var att = (Attachment)((AttachmentFactory)((Req)((ReqFactory)Conn.ReqFactory)[0]).Attachments).AddItem(DBNull.Value);
            att.FileName = file;
            att.Post();
            var ts = (TestSet)((TestSetFactory)Conn.TestSetFactory).AddItem("Sprint 1");
            var tst = (TSTest)((TSTestFactory)ts.TSTestFactory).AddItem(test.ID);
            var run = (Run)((RunFactory)tst.RunFactory).AddItem("Run 1");
            run.Status = "Passed";
            run["RN_DURATION"] = 0;
            run.Post();
            run.CopyDesignSteps();
            // the ruleset maps its names of the rejection reason and signature fields to run user fields
            var cust = (Customization)Conn.Customization;
            var fields = (CustomizationFields)cust.Fields;
            var mappings = ((AbstractRulesetEntity)Ctx.GetRulesetEntity("Run")).FieldMapping.Mappings;
            foreach (var alias in new[] { "REJECTION_REASON", "SIGNATURES" })
            {
                var f = fields.AddActiveField("RUN");
                f.UserLabel = alias;
                mappings[alias] = f.ColumnName;
            }
            cust.Commit();
            H.AlmRunData.AlmSetup(run.ID.ToString());
            return run;
        }

        /// <summary>A data extension made as the plug-in manager makes it: by name, over the connection and an entity support.</summary>
        public IDataExtension Ext(string name, object support) =>
            (IDataExtension)Activator.CreateInstance(Type.GetType("Telsatra.AgiliProve.ALM.API.Ruleset." + name + ", Telsatra.AgiliProve.ALM", true), Conn, support);

        /// <summary>A consequence or verification made by its full type name, as rulesets name them.</summary>
        public static T Make<T>(string typeName) =>
            (T)Activator.CreateInstance(Type.GetType(typeName + ", Telsatra.AgiliProve.ALM", true));
    }

    /// <summary>
    /// Drives the modal dialogs a call opens: each time the UI is idle, the first action whose
    /// form type is active runs on it (once).
    /// </summary>
    public sealed class Ui : IDisposable
    {
        readonly List<(Type type, Action<Form> act)> actions = new List<(Type, Action<Form>)>();
        readonly HashSet<Form> done = new HashSet<Form>();
        public Ui On<T>(Action<T> act) where T : Form { actions.Add((typeof(T), f => act((T)f))); return this; }
        public Ui() { Application.Idle += Idle; }
        public void Dispose() => Application.Idle -= Idle;

        void Idle(object s, EventArgs e)
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
            {
                if (!f.Visible || done.Contains(f)) continue;
                var a = actions.FirstOrDefault(x => x.type.IsInstanceOfType(f));
                if (a.act == null) continue;
                done.Add(f);
                f.BeginInvoke(a.act, f);
            }
        }

        public static T Field<T>(object o, string name) =>
            (T)o.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance).GetValue(o);
    }

    public class ReportTests
    {
        static string PdfText(string file)
        {
            using (var pdf = PdfDocument.Open(file)) return string.Join(" ", pdf.GetPages().Select(p => p.Text));
        }

        static string DocxText(string file)
        {
            using (var doc = WordprocessingDocument.Open(file, false)) return doc.MainDocumentPart.Document.Body.InnerText;
        }

        [Fact]
        public void RunReportIsWrittenAsWordAndAsPdf()
        {
            var alm = new Alm();
            alm.SeedRun();
            alm.Ctx.SetVariable("RunCfg", "{\"HeaderLines\":[\"Run Report~~Sprint 1~~\"]}", RulesetVarType.Global);

            var v1 = Alm.Make<AbstractConsequence>("Telsatra.AgiliProve.ALM.API.Ruleset.Reports.RunReportConsequence");
            var word = (string)alm.Ext("Reports.RunReportOtaExtension", alm.Run.Object).RunMethod(new object[] { v1 });
            string text = DocxText(word);
            Assert.EndsWith(".docx", word);
            Assert.Contains("Run 1", text);
            Assert.Contains("Enter user", text);

            var v2 = Alm.Make<AbstractConsequence>("Telsatra.AgiliProve.ALM.API.Ruleset.Reports.RunReport2Consequence");
            v2.SetParamValue("reportConfig", "#RunCfg#");
            var pdf = (string)alm.Ext("Reports.RunReport2OtaExtension", alm.Run.Object).RunMethod(new object[] { v2 });
            text = PdfText(pdf);
            Assert.EndsWith(".pdf", pdf);
            Assert.Contains("Run 1", text);
            Assert.Contains("Press OK", text);
        }

        [Fact]
        public void RequirementReportIsWrittenAsWordAndAsPdf()
        {
            var alm = new Alm();
            alm.SeedRun();
            var reqs = (ReqFactory)alm.Conn.ReqFactory;
            var req = (Req)reqs.AddItem("Login");
            req["RQ_REQ_COMMENT"] = "Users log in with name and password";
            req.Post();
            alm.H.AlmReqData.AlmSetup(req.ID.ToString());
            alm.Ctx.SetVariable("ReqCfg", "{}", RulesetVarType.Global);

            var v1 = Alm.Make<AbstractConsequence>("Telsatra.AgiliProve.ALM.API.Ruleset.Reports.RequirementReportConsequence");
            string text = DocxText((string)alm.Ext("Reports.RequirementReportOtaExtension", alm.Req.Object).RunMethod(new object[] { v1 }));
            Assert.Contains("Login", text);
            Assert.Contains("Users log in with name and password", text);

            var v2 = Alm.Make<AbstractConsequence>("Telsatra.AgiliProve.ALM.API.Ruleset.Reports.RequirementReport2Consequence");
            v2.SetParamValue("reportConfig", "#ReqCfg#");
            string pdf = (string)alm.Ext("Reports.RequirementReport2OtaExtension", alm.Req.Object).RunMethod(new object[] { v2 });
            Assert.EndsWith(".pdf", pdf);
            text = PdfText(pdf);
            Assert.Contains("Requirement: " + req.ID + " : Login", text);
            Assert.Contains("Users log in with name and password", text);
        }

        [Fact]
        public void TestPlanReportIsWrittenAsWordAndAsPdf()
        {
            var alm = new Alm();
            var run = alm.SeedRun();
            alm.H.AlmTestData.AlmSetup(run.TestId.ToString());
            alm.Ctx.SetVariable("TestCfg", "{}", RulesetVarType.Global);
            alm.Ctx.SetVariable("IncludeRun", "Y", RulesetVarType.Global);

            var v1 = Alm.Make<AbstractConsequence>("Telsatra.AgiliProve.ALM.API.Ruleset.Reports.TestPlanReportConsequence");
            v1.RulesetEntity = alm.Ctx.GetRulesetEntity("Test");
            v1.DoLoadXML(System.Xml.Linq.XElement.Parse("<consequence><HeaderLines><HeaderFooterLine Left='Test Report' Center='' Right='' /></HeaderLines>"
                + "<FooterLines><HeaderFooterLine Left='Confidential' Center='' Right='' /></FooterLines></consequence>"));
            string word = (string)alm.Ext("Reports.TestPlanReportOtaExtension", alm.Test.Object).RunMethod(new object[] { v1 });
            Assert.Contains("Login test", DocxText(word));
            Assert.Contains("Enter user in the log-in form", DocxText(word));
            using (var doc = WordprocessingDocument.Open(word, false))
            {
                Assert.Equal("Test Report", doc.MainDocumentPart.HeaderParts.Single().Header.InnerText.Trim());
                Assert.Equal("Confidential", doc.MainDocumentPart.FooterParts.Single().Footer.InnerText.Trim());
            }

            var csq = Alm.Make<AbstractConsequence>("Telsatra.AgiliProve.ALM.API.Ruleset.Reports.TestPlanReport2Consequence");
            csq.SetParamValue("reportConfig", "#TestCfg#");
            string pdf = (string)alm.Ext("Reports.TestPlanReport2OtaExtension", alm.Test.Object).RunMethod(new object[] { csq });
            string text = PdfText(pdf);
            Assert.Contains("Subject\\Log-in", text);
            Assert.Contains("Login test", text);
            Assert.Contains("Enter user in the log-in form", text);
            Assert.Contains("Run 1", text);
        }

        [Fact]
        public void TestSetRunReportIsWrittenAsWordAndAsPdf()
        {
            var alm = new Alm();
            var run = alm.SeedRun();
            alm.H.AlmTestSetData.AlmSetup(run.TestSetID.ToString());

            var v1 = Alm.Make<AbstractConsequence>("Telsatra.AgiliProve.ALM.API.Ruleset.Reports.RunReportFromTestSetConsequence");
            string text = DocxText((string)alm.Ext("Reports.RunReportFromTestSetOtaExtension", alm.TestSet.Object).RunMethod(new object[] { v1 }));
            Assert.Contains("Run 1", text);
            Assert.Contains("Press OK", text);

            alm.Ctx.SetVariable("RunCfg", "{}", RulesetVarType.Global);
            var v2 = Alm.Make<AbstractConsequence>("Telsatra.AgiliProve.ALM.API.Ruleset.Reports.RunReport2FromTestSetConsequence");
            v2.SetParamValue("reportConfig", "#RunCfg#");
            text = PdfText((string)alm.Ext("Reports.RunReport2FromTestSetOtaExtension", alm.TestSet.Object).RunMethod(new object[] { v2 }));
            Assert.Contains("Run 1", text);
            Assert.Contains("Enter user", text);
        }

        [Fact]
        public void TestPlanFolderReportIsWrittenAsWordAndAsPdf()
        {
            var alm = new Alm();
            var run = alm.SeedRun();
            alm.H.AlmTestData.AlmTestFolderSetup(((Test)((TestFactory)alm.Conn.TestFactory)[run.TestId]).FolderId.ToString());

            var v1 = Alm.Make<AbstractConsequence>("Telsatra.AgiliProve.ALM.API.Ruleset.Reports.TestPlanFolderReportConsequence");
            string text = DocxText((string)alm.Ext("Reports.TestPlanFolderReportOtaExtension", alm.Test.Object).RunMethod(new object[] { v1 }));
            Assert.Contains("Folder : Log-in", text);
            Assert.Contains("Login test", text);
            Assert.Contains("Press OK", text);

            alm.Ctx.SetVariable("TestCfg", "{}", RulesetVarType.Global);
            var v2 = Alm.Make<AbstractConsequence>("Telsatra.AgiliProve.ALM.API.Ruleset.Reports.TestPlanFolderReport2Consequence");
            v2.SetParamValue("reportConfig", "#TestCfg#");
            var ext = alm.Ext("Reports.TestPlanFolderReport2OtaExtension", alm.Test.Object);
            text = PdfText((string)ext.RunMethod(new object[] { v2 }));
            Assert.Contains("Folder : Log-in", text);
            Assert.Contains("Enter user in the log-in form", text);
            // not as one file: a folder named after the test folder, with a file per test
            alm.Ctx.SetVariable("SingleFile", "False", RulesetVarType.Global);
            string dir = (string)ext.RunMethod(new object[] { v2 });
            Assert.Contains("Login test", PdfText(Path.Combine(dir, "Log-in", "Login test.pdf")));
        }

        [Fact]
        public void TestSetFolderRunReportIsWrittenAsWordAndAsPdf()
        {
            var alm = new Alm();
            alm.SeedRun();
            alm.H.AlmTestSetData.AlmTestLabFolderSetup("0");

            var v1 = Alm.Make<AbstractConsequence>("Telsatra.AgiliProve.ALM.API.Ruleset.Reports.RunReportFromTestSetFolderConsequence");
            string text = DocxText((string)alm.Ext("Reports.RunReportFromTestSetFolderOtaExtension", alm.TestSet.Object).RunMethod(new object[] { v1 }));
            Assert.Contains("Folder : Root", text);
            Assert.Contains("Sprint 1", text);
            Assert.Contains("Run 1", text);

            alm.Ctx.SetVariable("RunCfg", "{}", RulesetVarType.Global);
            var v2 = Alm.Make<AbstractConsequence>("Telsatra.AgiliProve.ALM.API.Ruleset.Reports.RunReport2FromTestSetFolderConsequence");
            v2.SetParamValue("reportConfig", "#RunCfg#");
            text = PdfText((string)alm.Ext("Reports.RunReport2FromTestSetFolderOtaExtension", alm.TestSet.Object).RunMethod(new object[] { v2 }));
            Assert.Contains("Sprint 1", text);
            Assert.Contains("Enter user", text);
        }

        [Fact]
        public void RunReportsWriteTheirOwnFooterLines()
        {
            var alm = new Alm();
            var run = alm.SeedRun();
            alm.H.AlmTestSetData.AlmSetup(run.TestSetID.ToString());
            var lines = System.Xml.Linq.XElement.Parse("<consequence><HeaderLines><HeaderFooterLine Left='Run Report' Center='' Right='' /></HeaderLines>"
                + "<FooterLines><HeaderFooterLine Left='Confidential' Center='' Right='' /></FooterLines></consequence>");
            foreach (var (consequence, extension, support) in new (string, string, object)[] {
                ("RunReportConsequence", "Reports.RunReportOtaExtension", alm.Run.Object),
                ("RunReportFromTestSetConsequence", "Reports.RunReportFromTestSetOtaExtension", alm.TestSet.Object) })
            {
                var csq = Alm.Make<AbstractConsequence>("Telsatra.AgiliProve.ALM.API.Ruleset.Reports." + consequence);
                csq.DoLoadXML(lines);
                string word = (string)alm.Ext(extension, support).RunMethod(new object[] { csq });
                using (var doc = WordprocessingDocument.Open(word, false))
                {
                    Assert.Equal("Run Report", doc.MainDocumentPart.HeaderParts.Single().Header.InnerText.Trim());
                    Assert.Equal("Confidential", doc.MainDocumentPart.FooterParts.Single().Footer.InnerText.Trim());
                }
            }
        }

        [Fact]
        public void RunReportShowsTheDateOfADateField()
        {
            var alm = new Alm();
            alm.SeedRun();
            alm.Ctx.SetVariable("RunCfg", "{\"RunAddlFields\":[\"RN_EXECUTION_DATE\"]}", RulesetVarType.Global);
            var csq = Alm.Make<AbstractConsequence>("Telsatra.AgiliProve.ALM.API.Ruleset.Reports.RunReport2Consequence");
            csq.SetParamValue("reportConfig", "#RunCfg#");
            string text = PdfText((string)alm.Ext("Reports.RunReport2OtaExtension", alm.Run.Object).RunMethod(new object[] { csq }));
            Assert.Contains("Exec Date" + DateTime.Today.ToString("yyyy-MM-dd"), text);
        }

        [Fact]
        public void ReportIsRefusedOutsideTheIntegrationClient()
        {
            var alm = new Alm();
            alm.SeedRun();
            alm.Sys.SetupGet(s => s.ClientType).Returns(ALMClientType.AGILIPROVE);
            var csq = Alm.Make<AbstractConsequence>("Telsatra.AgiliProve.ALM.API.Ruleset.Reports.RunReport2Consequence");
            var ext = alm.Ext("Reports.RunReport2OtaExtension", alm.Run.Object);
            Assert.Throws<InvalidOperationException>(() => ext.RunMethod(new object[] { csq }));
            Assert.Throws<ArgumentException>(() => ext.RunMethod(new object[0]));
        }
    }

    public class ScriptDataTests
    {
        [Fact]
        public void RunSqlNamesTheColumnsOfItsResult()
        {
            var alm = new Alm();
            ((ReqFactory)alm.Conn.ReqFactory).AddItem("Login");
            var rs = alm.H.AddlAlmHelpers.RunSql("SELECT RQ_REQ_ID, RQ_REQ_NAME FROM REQ WHERE RQ_REQ_NAME = 'Login'");
            Assert.Equal(new[] { "RQ_REQ_ID", "RQ_REQ_NAME" }, rs.FieldNames);
            Assert.Equal("Login", rs.Rows.Single().Values[1]);
        }
    }

    public class DialogTests
    {
        [Fact]
        public void FilterVerificationRaisesItsDialogWhichWritesTheFilter()
        {
            var alm = new Alm();
            var reqs = (ReqFactory)alm.Conn.ReqFactory;
            reqs.AddItem("Login");
            reqs.AddItem("Logout");
            var v = Alm.Make<AbstractVerification>("Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.SelectFilterVerification");
            v.RulesetEntity = alm.Ctx.GetRulesetEntity("Req");
            v.SetParamValue("filterDataVariable", "#ReqFilter#");

            var ex = Assert.Throws<UIActionResponseException>(() => v.Verification());
            Assert.Equal(UIActionResponseType.CustomUI, ex.UIActionResponse.Status);
            // as the host does: the dialog is made from the type name the verification sent
            var dlg = (ICustomUI)Activator.CreateInstance(Type.GetType(ex.UIActionResponse.AddlInfo, true));
            dlg.Setup(alm.Conn, alm.Ctx, "Req", ex.UIActionResponse.Parameters);
            using (new Ui().On<Form>(f =>
            {
                var grid = Ui.Field<DataGridView>(f, "dgvFilter");
                grid.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Tag == "RQ_REQ_NAME").Cells[1].Value = "Logout";
                Ui.Field<Button>(f, "btnOK").PerformClick();
            }))
                Assert.Equal(CustomDialogResult.Success, dlg.ShowDialog());

            var filter = (TDFilter)reqs.Filter;
            filter.Text = alm.Ctx.GetVariable("ReqFilter");
            Assert.Equal("Logout", ((Req)filter.NewList()[1]).Name);
            Assert.Equal(1, filter.NewList().Count);
            // shown once per pass: the second call lets the event go on
            v.Verification();
        }

        [Fact]
        public void RequirementSelectionReturnsTheCheckedRequirementsOfValidType()
        {
            var alm = new Alm();
            var reqs = (ReqFactory)alm.Conn.ReqFactory;
            var login = (Req)reqs.AddItem("Login");
            login.TypeId = "Functional";
            login.Post();
            reqs.AddItem("Logout");
            var v = Alm.Make<AbstractVerification>("Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.RequirementSelectionVerificaiton");
            v.RulesetEntity = alm.Ctx.GetRulesetEntity("Run");
            v.SetParamValue("reqTypes", "Functional");

            var ex = Assert.Throws<UIActionResponseException>(() => v.Verification());
            var dlg = (ICustomUI)Activator.CreateInstance(Type.GetType(ex.UIActionResponse.AddlInfo, true));
            dlg.Setup(alm.Conn, alm.Ctx, "Run", ex.UIActionResponse.Parameters);
            using (new Ui().On<Form>(f =>
            {
                // check all: the requirement of another type gets no check box
                Ui.Field<Button>(f, "btnToggleAll").PerformClick();
                Ui.Field<Button>(f, "btnOK").PerformClick();
            }))
                Assert.Equal(CustomDialogResult.Success, dlg.ShowDialog());
            Assert.Equal(login.ID.ToString(), alm.Ctx.GetVariable("ReqIdList", RulesetVarType.Local));
        }

        [Fact]
        public void RichTextEditorWritesTheEditedMemoOfATestSet()
        {
            var alm = new Alm();
            var run = alm.SeedRun();
            var ts = (TestSet)((TestSetFactory)alm.Conn.TestSetFactory)[run.TestSetID];
            ts["CY_COMMENT"] = "<html><body><p>Sprint goal</p></body></html>";
            ts.Post();
            alm.H.AlmTestSetData.AlmSetup(ts.ID.ToString());
            alm.TestSet.Setup(t => t.GetFieldValue(It.IsAny<string>())).Returns((string f) => alm.H.AlmTestSetData.GetFieldValue(f));
            // as the host does for RichTextEditorVerification: the dialog by its type name, with the parameters the verification sends
            var dlg = Alm.Make<ICustomUI>("Telsatra.AgiliProve.ALM.API.Ruleset.UI.RichTextEditor.DlgRichTextEditor");
            dlg.Setup(alm.Conn, alm.Ctx, "TestSet", new Dictionary<string, string> { ["TargetVariable"] = "RichText", ["FieldName"] = "CY_COMMENT",
                ["Title"] = "", ["AllowBlank"] = "False", ["EditorPageWidth"] = "4.0", ["UIScale"] = "1.5" });
            using (new Ui().On<Form>(f =>
            {
                var box = Ui.Field<Control>(Ui.Field<Control>(f, "memoEditor"), "Editor").Controls.OfType<RichTextBox>().Single();
                box.Select(box.TextLength, 0);
                box.SelectedText = " reached";
                Ui.Field<Button>(f, "btnApply").PerformClick();
            }))
                Assert.Equal(CustomDialogResult.Success, dlg.ShowDialog());
            Assert.Contains(">Sprint goal reached</span>", alm.Ctx.GetVariable("RichText", RulesetVarType.Local));
        }

        [Fact]
        public void RulesetIsSavedToTwoProjectsAndLoadedBack()
        {
            var alm = new Alm();
            alm.Ctx.ConfigName = "Main";
            alm.Ctx.ConfigVersion = "7";
            using (new Ui()
                .On<Telsatra.AgiliProve.ALM.API.RulesetEditorSupport.frmConn>(f =>
                {
                    var logon = Ui.Field<Telsatra.AgiliProve.ALM.API.RulesetEditorSupport.CtlQCLogon>(f, "ctlLogon");
                    logon.Host = "http://127.0.0.1:8080/qcbin";
                    logon.UserId = "alice";
                    logon.Password = "pw";
                    Ui.Field<Button>(logon, "btnLogon").PerformClick();
                    Ui.Field<Button>(f, "btnUseProject").PerformClick();
                })
                .On<Telsatra.AgiliProve.ALM.API.RulesetEditorSupport.frmSelectDomainProjects>(f =>
                {
                    var list = Ui.Field<CheckedListBox>(f, "lstProjects");
                    for (int i = 0; i < list.Items.Count; i++) list.SetItemChecked(i, true);
                    f.DialogResult = DialogResult.OK;
                })
                .On<Form>(f => f.Close()))
                Assert.True(Telsatra.AgiliProve.ALM.API.RulesetEditorSupport.EditorHelper.SaveRulesetToMultipleProjects(alm.Ctx));

            foreach (var project in new[] { "P", "Q" })
            {
                var loaded = new RulesetContext("ALM");
                foreach (var n in Alm.Modules) loaded.AddRulesetEntity(new ModuleEntity(loaded, n));
                Assert.Equal("D / " + project, AlmHelperFactory.Get(Alm.Open(project)).LoadRulesetFromProject(loaded));
                Assert.Equal("Main", loaded.ConfigName);
                Assert.Equal("7", loaded.ConfigVersion);
            }
        }

        [Fact]
        public void CustomizationFileIsVerifiedAndApplied()
        {
            var alm = new Alm();
            var cust = (Customization)alm.Conn.Customization;
            var risk = ((CustomizationFields)cust.Fields).AddActiveField("REQ");
            risk.UserLabel = "Risk";
            cust.Commit();
            var data = new Telsatra.AgiliProve.ALM.Web.ServerTasks.ProjectUpdateSupport.ProjectCustomization();
            var verify = new Telsatra.AgiliProve.ALM.Web.ServerTasks.ProjectUpdateSupport.AlmVerifyEntity { EntityType = "REQ" };
            verify.AlmVerifyFields.Add(new Telsatra.AgiliProve.ALM.Web.ServerTasks.ProjectUpdateSupport.AlmVerifyField { ColumnName = risk.ColumnName, UserLabel = "Risk" });
            data.Verification.AlmVerifyEntities.Add(verify);
            var update = new Telsatra.AgiliProve.ALM.Web.ServerTasks.ProjectUpdateSupport.AlmUpdateEntity { EntityType = "REQ" };
            update.AddFields.Add(new Telsatra.AgiliProve.ALM.Web.ServerTasks.ProjectUpdateSupport.AddField { UserLabel = "Owner", ColType = "char" });
            data.Update.AlmUpdateEntities.Add(update);
            string file = Path.Combine(Path.GetTempPath(), "cust-" + Guid.NewGuid().ToString("N") + ".xml");
            using (var w = new StreamWriter(file))
                new System.Xml.Serialization.XmlSerializer(data.GetType()).Serialize(w, data);

            alm.H.ProjectUpdateSupportHelper_VerifyDataFile(file);
            var errors = new StringBuilder();
            Assert.True(alm.H.ProjectUpdateSupport_DoUpdate(file, errors), errors.ToString());
            List reqFields = ((CustomizationFields)cust.Fields).get_Fields("REQ");
            Assert.Contains(reqFields.Cast<CustomizationField>(), f => f.UserLabel == "Owner");

            // the project now has a field the file doesn't define: nothing more is applied
            Assert.False(alm.H.ProjectUpdateSupport_DoUpdate(file, errors = new StringBuilder()));
            Assert.Contains("exists and wasn't defined", errors.ToString());
            File.WriteAllText(file, "<ProjectCustomization><Verification>");
            Assert.Throws<ArgumentException>(() => alm.H.ProjectUpdateSupportHelper_VerifyDataFile(file));
        }
    
        [Fact]
        public void ExploratoryRunDialogOpensItsObservationSteps()
        {
            var alm = new Alm();
            alm.SeedRun();
            var v = Alm.Make<AbstractVerification>("Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.ExploratoryTesting.ExploratoryRunVerification");
            v.RulesetEntity = alm.Ctx.GetRulesetEntity("Run");
            v.SetParamValue("runViewFieldInfo", "RN_RUN_NAME,RN_STATUS");
            v.SetParamValue("stepAddlFieldInfo", "ST_DESCRIPTION");

            var ex = Assert.Throws<UIActionResponseException>(() => v.Verification());
            var dlg = (ICustomUI)Activator.CreateInstance(Type.GetType(ex.UIActionResponse.AddlInfo, true));
            dlg.Setup(alm.Conn, alm.Ctx, "Run", ex.UIActionResponse.Parameters);
            List<string> steps = null;
            using (new Ui()
                .On<Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.ExploratoryTesting.DlgExploratoryRunSteps>(f =>
                {
                    steps = Ui.Field<ListView>(f, "lvSteps").Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text).ToList();
                    f.Close();
                })
                .On<Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.ExploratoryTesting.DlgExploratoryRun>(f => Ui.Field<Button>(f, "btnStart").PerformClick()))
                dlg.ShowDialog();

            Assert.Equal(new[] { "RunView.BeginRun" }, ((RunEntity)v.RulesetEntity).Actions);
            Assert.Equal(new[] { "Enter user", "Press OK" }, steps);
            Assert.True(int.Parse(alm.H.AlmRunData.GetFieldValue("RN_DURATION")) >= 0);
            Assert.Equal("", alm.Ctx.GetVariable("DLG:ExpTesting", RulesetVarType.Global));
        }

        [Fact]
        public void EditFieldsPanelPutsItsStashedVariablesBack()
        {
            var alm = new Alm();
            alm.Ctx.SetVariable("Owner", "alice", RulesetVarType.Local);
            alm.Ctx.SetVariable("Step", "2", RulesetVarType.Transaction);
            var pnl = new Telsatra.AgiliProve.ALM.API.Ruleset.Consequences.CustomUI.PnlEditFields(alm.Ctx);
            foreach (var name in new[] { "StashVariables", "UnstashVariables" })
                pnl.GetType().GetMethod(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(pnl, null);
            Assert.Equal("alice", alm.Ctx.GetVariable("Owner", RulesetVarType.Local));
            Assert.Equal("2", alm.Ctx.GetVariable("Step", RulesetVarType.Transaction));
        }
    }
}
