using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Moq;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using Telsatra.AgiliProve.Core.Ruleset;
using Telsatra.AgiliProve.Core.Ruleset.Conditions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ruleset.Tests
{
    /// <summary>
    /// The ruleset engine as a library: Data/Ruleset.xml is loaded the way the ALM plug-in
    /// loads a project's ruleset; the host's session and entity are Moq mocks.
    /// </summary>
    public class RulesetEngineTests
    {
        readonly Dictionary<string, string> globals = new Dictionary<string, string>();
        readonly Dictionary<string, string> transaction = new Dictionary<string, string>();
        readonly Mock<ISystemEntitySupport> entity = new Mock<ISystemEntitySupport>();

        static string Data(string file) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", file);

        RulesetContext Load()
        {
            var ctx = new RulesetContext("ALM");
            ctx.LoadXMLDoc(false, RulesetHelper.LoadFile(Data("Ruleset.xml")));
            var system = new Mock<ISystemSupport>();
            system.Setup(s => s.UserId).Returns("u1");
            system.Setup(s => s.UserFullName).Returns("User One");
            system.Setup(s => s.GetDTTM(It.IsAny<string>())).Returns<string>(f => new DateTime(2024, 5, 6).ToString(f));
            system.Setup(s => s.GetSystemEntitySupport(It.IsAny<string>())).Returns(entity.Object);
            ctx.SystemSetup(system.Object, globals, transaction);
            return ctx;
        }

        static IExecutableSupport Support(IRulesetContext ctx, string name) => ctx.ContextEntity.GetExecutableSupport(name);

        [Fact]
        public void LoadedRulesetLetsAnAdminLogIn()
        {
            var ctx = Load();
            ctx.projectParamList.InitializeEnvironemnt();
            globals["Role"] = "Admin";
            transaction["Ticket"] = "OK";

            var canLogin = Support(ctx, "ContextCanLogin");
            Assert.True(canLogin.CheckRules(false));
            canLogin.ExecuteVerifications();
            canLogin.ExecuteConsequences();

            Assert.Equal("Hello User One at Lab 1", ctx.GetVariable("Greeting", RulesetVarType.Local));
            Assert.Equal("Hello User One at Lab 1, 2024-05-06\r\n", transaction["LoginNote"]);
            Assert.Equal("u1", globals["LastUser"]);
            Assert.Equal(new[] { "High", "Low" }, ctx.TagLists.GetTagList("Priorities").GetTags());
        }

        [Fact]
        public void FirstPassingRuleDecidesElseTheDefault()
        {
            var canLogin = Support(Load(), "ContextCanLogin");
            Assert.False(canLogin.CheckRules(false));
            Assert.True(canLogin.CheckRules(true));

            globals["Role"] = "Admin";
            globals["Locked"] = "Y";
            Assert.False(canLogin.CheckRules(true));
        }

        [Fact]
        public void FailedVerificationThrowsItsTokenisedMessage()
        {
            var ctx = Load();
            transaction["Ticket"] = "none";
            var ex = Assert.Throws<UIActionResponseException>(() => Support(ctx, "ContextCanLogin").ExecuteVerifications());
            Assert.Equal("u1 has no ticket", ex.UIActionResponse.ErrorMessage);
            Assert.Equal("Ticket=none", ex.UIActionResponse.ErrorDetails);
        }

        [Fact]
        public void FailedPreCommitRollsBackEarlierConsequencesAndCommitsNothing()
        {
            var failing = Support(Load(), "FailingPreCommit");
            var earlier = new Mock<IConsequence>();
            failing.Consequences.Insert(0, earlier.Object);

            Assert.Throws<UIActionResponseException>(() => failing.ExecuteConsequences());
            earlier.Verify(c => c.DoRollback(), Times.Once);
            earlier.Verify(c => c.DoCommit(), Times.Never);
            Assert.False(globals.ContainsKey("Done"));
        }

        [Fact]
        public void TokensResolveLocalThenTransactionThenGlobal()
        {
            var ctx = Load();
            globals["a"] = globals["b"] = globals["c"] = "g";
            transaction["a"] = transaction["b"] = "t";
            ctx.SetVariable("a", "l", RulesetVarType.Local);

            Assert.Equal("l t g 2024-05-06\r\n #nope# l", ctx.ParseTokens("#a# #b# #c# #DTTM##CRLF# #nope# #a#"));
            Assert.Equal("#a#", ctx.ParseTokens("{#a#}"));
            Assert.Equal("t", ctx.GetVariable("a", RulesetVarType.Transaction));
        }

        [Fact]
        public void SaveXmlWritesBackWhatWasRead()
        {
            var saved = XDocument.Parse(RulesetHelper.GetXml(Load(), false));
            Assert.True(XNode.DeepEquals(XDocument.Load(Data("Ruleset.xml")).Root, saved.Root), saved.ToString());
        }

        [Fact]
        public void ReloadingARulesetKeepsEachProjectParameterOnce()
        {
            var xml = RulesetHelper.LoadFile(Data("Ruleset.xml"));
            xml.Root.Element("projectParamList").Add(XElement.Parse("<projectParam label=\"Lab\" varName=\"LabName\" paramType=\"Text\" defaultValue=\"\" required=\"False\" addlInfo=\"\" />"));
            var ctx = new RulesetContext("ALM");
            ctx.LoadXMLDoc(false, xml);
            ctx.LoadXMLDoc(false, xml);

            Assert.Equal(new[] { "SiteName", "LabName" }, ctx.projectParamList.ParamList.ConvertAll(p => p.VarName));
        }

        [Fact]
        public void CompareSeesTheChangedRuleOnly()
        {
            var before = Load();
            var after = Load();
            Support(after, "ContextCanLogin").Rules[1].Allow = false;
            before.GenerateDiffHash(true);
            after.GenerateDiffHash(true);

            before.DoCompare(after, true);
            var rules = Support(before, "ContextCanLogin").Rules;
            Assert.Equal(DiffType.SAME, ((IDiff)rules[0]).GetDiffType());
            Assert.Equal(DiffType.DIFFERENT, ((IDiff)rules[1]).GetDiffType());
            Assert.Equal(DiffType.CHILD_DIFF, before.GetDiffType());
        }

        [Fact]
        public void StateMachineListsVerifiesAndRunsATransition()
        {
            var ctx = Load();
            var sm = new StateMachine(ctx.ContextEntity);
            sm.DoLoadXML(RulesetHelper.LoadFile(Data("StateMachine.xml")).Root);
            ctx.ContextEntity.AddStateMachine(sm.Name, sm);
            entity.Setup(e => e.GetFieldValue("STATUS")).Returns("Draft");

            Assert.Equal(new[] { "Review" }, ctx.ContextEntity.GetAvailableTransitions("Master"));
            Assert.False(sm.VerifyTransitionAllowed("Draft", "Approved"));
            var ex = Assert.Throws<UIActionResponseException>(() => sm.VerifyTransitionAllowed("Draft", "Review"));
            Assert.Equal("Reviewer missing", ex.UIActionResponse.ErrorMessage);

            globals["Reviewer"] = "Ann";
            Assert.True(sm.VerifyTransitionAllowed("Draft", "Review"));
            sm.RunStateMachine("Draft", "Review");
            entity.Verify(e => e.SetFieldValue("STATUS", "Review"));
            Assert.Equal("Draft to Review", globals["Moved"]);
        }

        [Fact]
        public void ParallelTransitionWithoutAReasonCanBeChosenAsOffered()
        {
            var ctx = Load();
            var sm = new StateMachine(ctx.ContextEntity);
            sm.DoLoadXML(XElement.Parse(
                "<stateMachine name=\"Approval\" statusField=\"STATUS\" supportsParallel=\"True\" parallelPendingField=\"PENDING\" parallelAppliedField=\"APPLIED\" noTransitionTitle=\"\" noTransitionMessage=\"\" uid=\"A1\">" +
                "<transition fromStatus=\"Review\" uid=\"A1T1\"><parallelToState toStatus=\"Approved\" reason=\"\" limitGroup=\"\" clearAppliedStatus=\"True\" uid=\"A1T1S1\">" +
                "<rules><rule name=\"Always\" value=\"True\" uid=\"A1T1S1R1\" /></rules></parallelToState></transition></stateMachine>"));
            ctx.ContextEntity.AddStateMachine(sm.Name, sm);
            entity.Setup(e => e.GetFieldValue("STATUS")).Returns("Review");
            entity.Setup(e => e.GetFieldValue("PENDING")).Returns("Admins");
            entity.Setup(e => e.IsInGroup("Admins")).Returns(true);

            Assert.Equal(new[] { "Approved - (Admins)" }, ctx.ContextEntity.GetAvailableTransitions("Approval"));
            Assert.True(sm.VerifyTransitionAllowed("Review", "Approved - (Admins)"));
        }

        [Fact]
        public void OnlyMemberOfGroupsMatchesWholeGroupNames()
        {
            var ctx = Load();
            var userGroups = new List<string> { "Dev" };
            Mock.Get(ctx.SystemSupport).Setup(s => s.GetUserGroups("u1")).Returns(userGroups);
            var condition = new OnlyMemberOfGroupsCondition { RulesetEntity = ctx.ContextEntity };
            condition.SetParamValue(OnlyMemberOfGroupsCondition.PARAM_UserName, "u1");
            condition.SetParamValue(OnlyMemberOfGroupsCondition.PARAM_InvalidGroupVariable, "BadGroups");

            condition.SetParamValue(OnlyMemberOfGroupsCondition.PARAM_GroupList, "DevOps, QA");
            Assert.False(condition.CheckCondition());
            Assert.Equal("Dev", ctx.GetVariable("BadGroups", RulesetVarType.Local));

            condition.SetParamValue(OnlyMemberOfGroupsCondition.PARAM_GroupList, "DevOps, Dev");
            Assert.True(condition.CheckCondition());
        }

        [Fact]
        public void AContextWithoutABadESigLimitKeepsTheDefaultOfThree()
        {
            var xml = RulesetHelper.LoadFile(Data("Ruleset.xml"));
            xml.Root.Element("context").Attribute("maximumBadESigAttempts").Remove();
            var ctx = new RulesetContext("ALM");
            ctx.LoadXMLDoc(false, xml);

            Assert.Equal(3, ctx.MaximumBadESigAttempts);
        }
    }
}
