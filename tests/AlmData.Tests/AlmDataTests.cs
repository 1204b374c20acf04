using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mercury.TD.Client.Ota.QC9;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.Data;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.Ruleset;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlmData.Tests
{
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

        static IAlmHelper NewHelper()
        {
            AlmSite.Current = new AlmSite();
            foreach (var u in new[] { "alice", "bob" }) AlmSite.Current.AddUser(u, "pw");
            var project = AlmSite.Current.AddProject("D", "P");
            project.ProjectUsers.AddRange(new[] { "alice", "bob" });
            return AlmHelperFactory.Get(Open());
        }

        static string NewReq(IAlmHelper h, string name) =>
            ((Req)((ReqFactory)h.otaTDConn.ReqFactory).AddItem(name)).ID.ToString();

        /// <summary>What the data layer refuses: foreign fields and types, a check-in of nothing,
        /// a project without ruleset, a required project parameter without value.</summary>
        [Fact]
        public void DataLayerRefusesWhatItCannotDo()
        {
            var h = NewHelper();
            AlmSite.Current.Projects[0].VersionControl = true;
            var req = h.AlmReqData;
            req.AlmSetup(NewReq(h, "Login"));
            Assert.Throws<ArgumentException>(() => req.SetFieldValue("TS_NAME", "x"));
            Assert.Throws<ArgumentException>(() => req.Post("Test"));
            Assert.ThrowsAny<Exception>(() => req.CheckIn("nothing out", false));
            req.CheckOut("edit", false, out bool performed);
            req.CheckOut("again", true, out performed);
            Assert.False(performed);

            Assert.Throws<InvalidOperationException>(() => h.LoadRulesetFromProject(new RulesetContext("ALM")));
            var ctx = new RulesetContext("ALM");
            ctx.SystemSetup(null, new Dictionary<string, string>(), new Dictionary<string, string>());
            var owner = ctx.projectParamList.createNewParam("Owner");
            owner.ParamType = ParamType.Text;
            owner.DefaultValue = "";
            owner.Required = true;
            Assert.False(h.LoadProjectParameters(ctx, typeof(object)));
        }

        /// <summary>A component is found by id, and its clone is a new component beside it.</summary>
        [Fact]
        public void ComponentIsFoundAndClonedBesideItself()
        {
            var h = NewHelper();
            var folder = (ComponentFolder)((ComponentFolderFactory)h.otaTDConn.ComponentFolderFactory)[1];
            string id = ((Component)((ComponentFactory)folder.ComponentFactory).AddItem("Login")).ID.ToString();
            Assert.True(h.AlmComponentData.AlmEntityExists(id));

            h.AlmComponentData.AlmSetup(id);
            string cloneId = h.AlmComponentData.Clone("Component");
            Assert.NotEqual(id, cloneId);
            Assert.StartsWith("Login_Copy", ((Component)((ComponentFactory)h.otaTDConn.ComponentFactory)[cloneId]).Name);
        }

        /// <summary>A resource folder's clone is a new folder beside it.</summary>
        [Fact]
        public void ResourceFolderIsClonedBesideItself()
        {
            var h = NewHelper();
            var root = (QCResourceFolder)((QCResourceFolderFactory)h.otaTDConn.QCResourceFolderFactory)[1];
            string id = ((QCResourceFolder)((QCResourceFolderFactory)root.QCResourceFolderFactory).AddItem("Scripts")).ID.ToString();

            h.AlmResourceData.AlmResourceFolderSetup(id);
            string cloneId = h.AlmResourceData.Clone("ResourceFolder");
            Assert.NotEqual(id, cloneId);
            Assert.StartsWith("Scripts_Copy", ((QCResourceFolder)((QCResourceFolderFactory)h.otaTDConn.QCResourceFolderFactory)[cloneId]).Name);
        }

        /// <summary>An approver's second page starts after the first page's last match, even
        /// when the first page passed over a resource pending for someone else.</summary>
        [Fact]
        public void ApproverPagesDoNotRepeatResources()
        {
            var h = NewHelper();
            var root = (QCResourceFolder)((QCResourceFolderFactory)h.otaTDConn.QCResourceFolderFactory)[1];
            foreach (var (name, pending) in new[] { ("A", "bob"), ("B", "bobby"), ("C", "bob"), ("D", "bob") })
            {
                dynamic r = ((QCResourceFactory)root.QCResourceFactory).AddItem(name);
                r["RSC_DESCRIPTION"] = pending;
                r.Post();
            }
            var filter = new Dictionary<string, string> { ["RSC_DESCRIPTION"] = "*bob*" };
            var fields = new List<string> { "RSC_NAME" };
            var page1 = h.AlmResourceData.GetApproverList(fields, "RSC_DESCRIPTION", "", filter, 2, 1, "Show");
            var page2 = h.AlmResourceData.GetApproverList(fields, "RSC_DESCRIPTION", "", filter, 2, 2, "Show");
            Assert.Equal(new[] { "A", "C" }, page1.ConvertAll(i => i.Name));
            Assert.Equal(new[] { "D" }, page2.ConvertAll(i => i.Name));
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
        }

        [Fact]
        public void TestConfigurationsAreListed()
        {
            var h = NewHelper();
            dynamic test = h.otaTDConn.TestFactory.AddItem("Log in");
            dynamic config = test.TestConfigFactory.AddItem("Chrome");
            h.AlmTestData.AlmSetup(test.ID.ToString());

            var configs = h.AlmTestData.GetConfigFields(new List<string> { "TSC_NAME" });

            Assert.Equal("Chrome", configs[config.ID.ToString()]["TSC_NAME"]);
        }

        /// <summary>A linked defect whose field is empty reads as empty text, from a run, a test
        /// and a test set alike.</summary>
        [Fact]
        public void LinkedDefectWithAnEmptyFieldIsRead()
        {
            var h = NewHelper();
            dynamic bug = h.otaTDConn.BugFactory.AddItem("Crash");
            string bugId = bug.ID.ToString();
            var fields = new List<string> { "BG_SUMMARY", "BG_SEVERITY" };
            var expected = new Dictionary<string, string> { ["BG_SUMMARY"] = "Crash", ["BG_SEVERITY"] = "" };

            dynamic run = h.otaTDConn.RunFactory.AddItem("Run 1");
            run.BugLinkFactory.AddItem(bug.ID);
            h.AlmRunData.AlmSetup(run.ID.ToString());
            Assert.Equal(expected, h.AlmRunData.GetLinkedDefectFields(fields, false)[bugId]);

            dynamic test = h.otaTDConn.TestFactory.AddItem("Log in");
            test.BugLinkFactory.AddItem(bug.ID);
            h.AlmTestData.AlmSetup(test.ID.ToString());
            Assert.Equal(expected, h.AlmTestData.GetLinkedDefectFields(fields, false)[bugId]);

            dynamic testSet = h.otaTDConn.TestSetFactory.AddItem("Sprint 1");
            testSet.BugLinkFactory.AddItem(bug.ID);
            h.AlmTestSetData.AlmSetup(testSet.ID.ToString());
            Assert.Equal(expected, h.AlmTestSetData.GetLinkedDefectFields(fields, false)[bugId]);
        }

        /// <summary>Approver pages count only the rows pending for the approver, so a row shows on
        /// one page only: runs, tests, test sets and requirements alike.</summary>
        [Fact]
        public void ApproverPagesRepeatNoRow()
        {
            var h = NewHelper();
            // Rows 1 and 4 wait for "QA Lead": the filter "*QA*" finds them, the approver check skips them.
            var pending = new[] { "QA Lead", "QA", "QA", "QA Lead", "QA" };
            var fields = new List<string>();
            string[] Pages(string pendingField, Func<Dictionary<string, string>, int, List<IApproverViewEntityItem>> page)
            {
                var filter = new Dictionary<string, string> { [pendingField] = "\"*QA*\"" };
                return page(filter, 1).Concat(page(filter, 2)).Select(item => item.Name).OrderBy(name => name).ToArray();
            }
            void Seed(dynamic factory, string pendingField)
            {
                for (int i = 0; i < pending.Length; i++)
                {
                    dynamic item = factory.AddItem("n" + (i + 1));
                    item[pendingField] = pending[i];
                    item.Post();
                }
            }
            var expected = new[] { "n2", "n3", "n5" };

            Seed(h.otaTDConn.RunFactory, "RN_USER_01");
            Assert.Equal(expected, Pages("RN_USER_01", (filter, p) => h.AlmRunData.GetApproverList(fields, "RN_USER_01", "RN_STATUS", filter, 2, p, "Approve")));

            dynamic folder = ((TreeManager)h.otaTDConn.TreeManager).TreeRoot("Subject").AddNode("Plan");
            Seed(folder.TestFactory, "TS_USER_01");
            h.AlmTestData.AlmTestFolderSetup(folder.NodeID.ToString());
            Assert.Equal(expected, Pages("TS_USER_01", (filter, p) => h.AlmTestData.GetApproverList(fields, "TS_USER_01", "TS_STATUS", filter, 2, p, "Approve")));

            Seed(h.otaTDConn.TestSetFactory, "CY_USER_01");
            Assert.Equal(expected, Pages("CY_USER_01", (filter, p) => h.AlmTestSetData.GetApproverList(fields, "CY_USER_01", "CY_STATUS", filter, 2, p, "Approve")));

            Seed(h.otaTDConn.ReqFactory, "RQ_USER_01");
            Assert.Equal(expected, Pages("RQ_USER_01", (filter, p) => h.AlmReqData.GetApproverList(fields, "RQ_USER_01", "RQ_REQ_STATUS", filter, 2, p, "Approve")));
        }

        /// <summary>A folder loaded after a new one reads its own fields: test plan, test lab and
        /// resource folders alike.</summary>
        [Fact]
        public void FolderLoadedAfterANewOneReadsItsOwnFields()
        {
            var h = NewHelper();
            dynamic testFolder = ((TreeManager)h.otaTDConn.TreeManager).TreeRoot("Subject").AddNode("Plan");
            h.AlmTestData.AlmTestFolderSetup("");
            h.AlmTestData.AlmTestFolderSetup(testFolder.NodeID.ToString());
            Assert.Equal("Plan", h.AlmTestData.GetFieldValue("AL_DESCRIPTION"));

            dynamic labFolder = h.otaTDConn.TestLabFolderFactory.AddItem("Sprints");
            h.AlmTestSetData.AlmTestLabFolderSetup("");
            h.AlmTestSetData.AlmTestLabFolderSetup(labFolder.ID.ToString());
            Assert.Equal("Sprints", h.AlmTestSetData.GetFieldValue("CF_ITEM_NAME"));

            dynamic resourceFolder = h.otaTDConn.QCResourceFolderFactory.AddItem("Scripts");
            h.AlmResourceData.AlmResourceFolderSetup("");
            h.AlmResourceData.AlmResourceFolderSetup(resourceFolder.ID.ToString());
            Assert.Equal("Scripts", h.AlmResourceData.GetFieldValue("RFO_NAME"));
        }

        /// <summary>A configuration field is written while the design step is new.</summary>
        [Fact]
        public void ConfigurationFieldIsWrittenWhileTheDesignStepIsNew()
        {
            var h = NewHelper();
            dynamic test = h.otaTDConn.TestFactory.AddItem("Log in");
            dynamic config = test.TestConfigFactory.AddItem("Chrome");
            h.AlmTestData.AlmTestSetup(test.ID.ToString(), "", config.ID.ToString(), "");
            h.AlmTestData.SetFieldValue("TSC_NAME", "Firefox", new Telsatra.AgiliProve.ALM.API.Models.ALMSchemaField { ALMFldName = "TSC_NAME" });
            Assert.Equal("Firefox", (string)config["TSC_NAME"]);
        }
    }
}
