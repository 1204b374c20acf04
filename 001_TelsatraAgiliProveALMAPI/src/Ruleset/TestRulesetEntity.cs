/*
 * Holds the rule-set entity for test-plan items. The constructor registers one executable support
 * per event for tests, design steps, test configurations, test parameters and test folders, and
 * attaches a QcActions collection owned by this entity. ExecuteAction runs a named rule-set
 * action, then posts the selected test or test folder. ExecuteALMAction runs a named action
 * through QcActions and turns UI responses raised inside it into a return value, a retry or a
 * rollback of a lock taken during the call. Both rely on the thread-static system-entity support,
 * which SetSystemEntitySupport must set on the calling thread first; persistence and diffing run
 * the base step and then the QcActions step.
 */
using System;
using System.Xml.Linq;
using System.Xml;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using System.Windows.Forms;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces.System;

namespace Telsatra.AgiliProve.ALM.API.Ruleset
{
    public class TestRulesetEntity : AbstractALMRulesetEntity
    {

        /// <summary>
        /// Because of [ThreadStatic], each thread has its own value, shared by every
        /// TestRulesetEntity on that thread and separate from the TestSetRulesetEntity field. On a
        /// thread where SetSystemEntitySupport was never called it is null, so any member that
        /// reads SystemEntitySupport there fails with NullReferenceException.
        /// </summary>
        [ThreadStatic] static ISystemEntitySupport systemEntitySupport;

        public TestRulesetEntity(IRulesetContext rulesetContext)
            : base()
        {
            InitAbstract(rulesetContext);
            this.FieldMapping.CanAddFields = true;
            // The collection receives this entity as its owner, so the actions it loads and runs
            // are tied to the Test rule set.
            this.QcActions = new ALM.API.Ruleset.QcActions(this as IRulesetEntity);

        
            // Arguments are event name, user label, then doRules, doVerifications and
            // doConsequences. Across all 32 registrations below, doRules is false and
            // doConsequences is true. doVerifications is true only for the Can* events: CanPost,
            // CanDelete and the component and flow add/remove checks.
            AddExecutableSupport(GetExecutableSupport(
                                    "TestNew",
                                    "[Test New]", false, false, true));

            AddExecutableSupport(GetExecutableSupport(
                                    "TestMoveTo",
                                    "[Test MoveTo]", false, false, true));

            AddExecutableSupport(GetExecutableSupport(
                                    "TestCanPost",
                                    "[Test CanPost]", false, true, true));

            AddExecutableSupport(GetExecutableSupport(
                                    "TestCanDelete",
                                    "[Test CanDelete]", false, true, true));

            AddExecutableSupport(GetExecutableSupport(
                                    "TestAfterPost",
                                    "[Test AfterPost]", false, false, true));

            // These three labels carry no entity prefix, so they read the same as the Dialog,
            // EnterModule and ExitModule labels registered by TestSetRulesetEntity.
            AddExecutableSupport(GetExecutableSupport(
                                    "TestDialog",
                                    "[Dialog]", false, false, true));

            AddExecutableSupport(GetExecutableSupport(
                                    "TestEnterModule",
                                    "[EnterModule]", false, false, true));

            AddExecutableSupport(GetExecutableSupport(
                                    "TestExitModule",
                                    "[ExitModule]", false, false, true));

            AddExecutableSupport(GetExecutableSupport(
                                    "TestCanAddComponentsToTest",
                                    "[Test CanAddComponentsToTest]", false, true, true));

            AddExecutableSupport(GetExecutableSupport(
                                    "TestCanRemoveComponentsFromTest",
                                    "[Test CanRemoveComponentsFromTest]", false, true, true));

            AddExecutableSupport(GetExecutableSupport(
                                    "TestCanAddFlowsToTest",
                                    "[Test CanAddFlowsToTest]", false, true, true));

            AddExecutableSupport(GetExecutableSupport(
                                    "TestCanRemoveFlowsFromTest",
                                    "[Test CanRemoveFlowsFromTest]", false, true, true));

            // Design steps, test configurations, test parameters and test folders each get the
            // same five events: New, MoveTo, CanPost, CanDelete and AfterPost.
            AddExecutableSupport(GetExecutableSupport(
                                    "DesignStepNew",
                                    "[DesignStep New]", false, false, true));

            AddExecutableSupport(GetExecutableSupport(
                                    "DesignStepMoveTo",
                                    "[DesignStep MoveTo]", false, false, true));

            AddExecutableSupport(GetExecutableSupport(
                                    "DesignStepCanPost",
                                    "[DesignStep CanPost]", false, true, true));

            AddExecutableSupport(GetExecutableSupport(
                                    "DesignStepCanDelete",
                                    "[DesignStep CanDelete]", false, true, true));

            AddExecutableSupport(GetExecutableSupport(
                                    "DesignStepAfterPost",
                                    "[DesignStep AfterPost]", false, false, true));

            AddExecutableSupport(GetExecutableSupport(
                                    "TestConfigurationNew",
                                    "[TestConfiguration New]", false, false, true));

            AddExecutableSupport(GetExecutableSupport(
                                    "TestConfigurationMoveTo",
                                    "[TestConfiguration MoveTo]", false, false, true));

            AddExecutableSupport(GetExecutableSupport(
                                    "TestConfigurationCanPost",
                                    "[TestConfiguration CanPost]", false, true, true));

            AddExecutableSupport(GetExecutableSupport(
                                    "TestConfigurationCanDelete",
                                    "[TestConfiguration CanDelete]", false, true, true));

            AddExecutableSupport(GetExecutableSupport(
                                    "TestConfigurationAfterPost",
                                    "[TestConfiguration AfterPost]", false, false, true));

            AddExecutableSupport(GetExecutableSupport(
                                    "TestParamNew",
                                    "[TestParam New]", false, false, true));

            AddExecutableSupport(GetExecutableSupport(
                                    "TestParamMoveTo",
                                    "[TestParam MoveTo]", false, false, true));

            AddExecutableSupport(GetExecutableSupport(
                                    "TestParamCanPost",
                                    "[TestParam CanPost]", false, true, true));

            AddExecutableSupport(GetExecutableSupport(
                                    "TestParamCanDelete",
                                    "[TestParam CanDelete]", false, true, true));

            AddExecutableSupport(GetExecutableSupport(
                                    "TestParamAfterPost",
                                    "[TestParam AfterPost]", false, false, true));

            AddExecutableSupport(GetExecutableSupport(
                                    "TestFolderNew",
                                    "[TestFolder New]", false, false, true));

            AddExecutableSupport(GetExecutableSupport(
                                    "TestFolderMoveTo",
                                    "[TestFolder MoveTo]", false, false, true));

            AddExecutableSupport(GetExecutableSupport(
                                    "TestFolderCanPost",
                                    "[TestFolder CanPost]", false, true, true));

            AddExecutableSupport(GetExecutableSupport(
                                    "TestFolderCanDelete",
                                    "[TestFolder CanDelete]", false, true, true));

            AddExecutableSupport(GetExecutableSupport(
                                    "TestFolderAfterPost",
                                    "[TestFolder AfterPost]", false, false, true));

        }





        /// <summary>
        /// Only builds the support with this entity as owner and the three flags copied onto its
        /// properties. Registration is left to the AddExecutableSupport call that wraps each use.
        /// </summary>
        ExecutableSupport GetExecutableSupport(string name, string userLabel, bool doRules, bool doVerifications, bool doConsequences)
        {
            return new ExecutableSupport(name, this)
            {
                UserLabel = userLabel,
                DoRules = doRules,
                DoVerifications = doVerifications,
                DoConsequences = doConsequences
            };
        }
        /// <summary>
        /// Name is also the value passed to HandleUIActionResponse in ExecuteALMAction.
        /// </summary>
        public override string Name
        {
            get { return "Test"; }
        }

        public override string Label
        {
            get { return "Test"; }
        
        }


          public override string RulesetEntityType
        {
            get { return "Test"; }
        }

        public override ISystemEntitySupport SystemEntitySupport
        {
            get { return systemEntitySupport; }
        }

        /// <summary>
        /// Writes the static field, so a call through any instance replaces the support for every
        /// TestRulesetEntity on the calling thread and leaves other threads unchanged.
        /// </summary>
        public override void SetSystemEntitySupport(ISystemEntitySupport systemEntitySupport)
        {
            TestRulesetEntity.systemEntitySupport = systemEntitySupport;
        }

        /// <summary>
        /// Scans ActionList for the first action whose name matches exactly, using ordinal,
        /// case-sensitive comparison. That action alone decides the result: if CheckRules fails, it
        /// returns false without running verifications or consequences. If no action matches, it
        /// returns false.
        /// </summary>
        public override bool ExecuteAction(string actionName)
        {
            foreach (IAction action in ActionList)
            {
                if (action.Name.Equals(actionName))
                {
                    if (action.CheckRules())
                    {
                        action.ExecuteVerifications();
                        action.ExecuteConsequences();

                        // Test is checked before TestFolder, so only one entity is posted. If
                        // neither is selected nothing is posted, but the method still returns
                        // true.
                        if (SystemEntitySupport.IsEntitySelected("Test"))
                        {
                            SystemEntitySupport.Post("Test", false);
                        }
                        else if (SystemEntitySupport.IsEntitySelected("TestFolder"))
                        {
                            SystemEntitySupport.Post("TestFolder", false);
                        }

                        return true;
                    }
                    else
                        return false;
                }
            }

            return false;
        }

        /// <summary>
        /// ALM Actions 
        /// </summary>
        public override IQcActions QcActions { get; set; }




        /// <summary>
        /// ALM Specific - Execute Action
        /// </summary>
        public override bool ExecuteALMAction(string entityType, string qcActionName)
        {
            // Holding Shift and Ctrl shows the action and entity type in a modal box.
            // MessageBox.Show blocks until the box is closed, so the second key check reads the
            // keys again at that moment and copies the action name to the clipboard only if both
            // are still held.
            if ((Control.ModifierKeys & Keys.Shift) == Keys.Shift
               && (Control.ModifierKeys & Keys.Control) == Keys.Control)
            {
                MessageBox.Show(string.Format("Running Action <{0}> in {1}", qcActionName, entityType));

                if ((Control.ModifierKeys & Keys.Shift) == Keys.Shift
                && (Control.ModifierKeys & Keys.Control) == Keys.Control)
                {
                    Clipboard.SetText(qcActionName);
                }
            }

            // This is read once, before any attempt. The later branches post or refresh only when
            // the entity was unlocked here and is locked afterwards, that is, when the lock came
            // from this call. A lock held beforehand is never touched.
            bool locked = SystemEntitySupport.IsLocked();

            // Loops only for the CONTINUE response; every other path returns or throws.
            while (true)
            {
                ((ITestSystemEntitySupport)systemEntitySupport).DontRunALMDefaultBehavior = false;

                // The flag reset above runs on every pass, so a CONTINUE retry starts without a
                // flag left by the failed attempt. The cast requires the stored support to
                // implement ITestSystemEntitySupport; otherwise it throws InvalidCastException.
                try
                {
                    // Publishes the running action name to the rule set as a local variable
                    // while the action runs.
                    this.RulesetContext.SetVariable("ActionName", qcActionName, RulesetVarType.Local);
                    // Anything that sets DontRunALMDefaultBehavior to true during this call turns
                    // the method's result into false.
                    QcActions.ExecuteAction(qcActionName);
                    this.RulesetContext.RemoveVariable("ActionName", RulesetVarType.Local);
                    // For example, if the flag is still false after the action, the result is
                    // true.
                    return !((ITestSystemEntitySupport)systemEntitySupport).DontRunALMDefaultBehavior;
                }
                catch (UIActionResponseException uiExc)
                {
                    // The handler receives the exception and Name ("Test") and returns the outcome
                    // chosen for the UI response.
                    switch (((ITestSystemEntitySupport)systemEntitySupport).ALMSystemSupport.HandleUIActionResponse(uiExc, Name))
                    {
                        case Telsatra.AgiliProve.Core.API.Enums.HandleUIActionResult.TRUE:
                            // If we are doing the re execute, let's try to Post first as an attempt to make the
                            // re execute successfull.
                            if (!locked && SystemEntitySupport.IsLocked())
                            {
                                SystemEntitySupport.Post(entityType, false);
                            }
                            return true;

                        case Telsatra.AgiliProve.Core.API.Enums.HandleUIActionResult.FALSE:
                            // Refresh drops a lock this call acquired. For example, if the entity
                            // was unlocked at entry and is locked now, it refreshes and returns
                            // false; if it was locked at entry, it returns false with the lock
                            // untouched.
                            if (!locked && SystemEntitySupport.IsLocked())
                            {
                                SystemEntitySupport.Refresh();
                            }
                            return false;

                        case Telsatra.AgiliProve.Core.API.Enums.HandleUIActionResult.CONTINUE:
                            continue;

                        default:
                            // Any other outcome is reported with the response status, and the
                            // original exception is kept as the inner exception.
                            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + uiExc.UIActionResponse.Status + ")", uiExc);
                    }
                }
                catch
                {
                    // This catches only exceptions from the try block other than
                    // UIActionResponseException; exceptions thrown inside the handler above pass
                    // it by. It releases a lock taken during the call and rethrows with the
                    // original stack trace.
                    if (!locked && SystemEntitySupport.IsLocked())
                    {
                        SystemEntitySupport.Refresh();
                    }
                    throw;
                }
            }
        }


        #region IPersist Members
        /// <summary>
        /// The base state loads first. Elements("qcActions") already filters by name, so the switch
        /// matches each element it sees. Every direct qcActions child loads into the same QcActions
        /// in document order; with none, QcActions keeps what the constructor gave it.
        /// </summary>
        public override void DoLoadXML(XElement passEl)
        {
            base.DoLoadXML(passEl);


            foreach (XElement el in passEl.Elements("qcActions"))
            {
                switch (el.Name.LocalName)
                {

                    case "qcActions":
                        QcActions.DoLoadXML(el);
                        break;

                }
            }
        }

        /// <summary>
        /// The base content is written before the QcActions content, matching the load order above.
        /// </summary>
        public override void DoSaveXML(XmlWriter writer, bool excludeUID)
        {
            base.DoSaveXML(writer, excludeUID);
            QcActions.DoSaveXML(writer, excludeUID);
        }
        #endregion



        #region IDiff Members

        /// <summary>
        /// Starts true, so an entity that was never compared reports a difference.
        /// </summary>
        bool isDiff = true;

        /// <summary>
        /// Keeps the last entity compared so a later DoCompare(null) can repeat the comparison
        /// against it.
        /// </summary>
        TestRulesetEntity compareObject = null;

        /// <summary>
        /// With null and no earlier partner, it only sets isDiff true. compareObject is stored
        /// before the UID check, so a UID mismatch throws with the partner already recorded.
        /// Differing hashes mark both sides as different; equal hashes clear only this side's flag.
        /// When recursive, QcActions and then the base children are compared.
        /// </summary>
        public override void DoCompare(object passedCompare, bool recursive = true)
        {
            if (passedCompare == null)
            {
                if (compareObject != null)
                    passedCompare = compareObject;
                else
                {
                    isDiff = true;
                    return;
                }
            }

            if (passedCompare is TestRulesetEntity)
            {
                isDiff = true;

                TestRulesetEntity inputObj = (TestRulesetEntity)passedCompare;

                compareObject = inputObj;

                if (!inputObj.UID.Equals(this.UID))
                    throw new CantCompareRulesetsException("UID's of TestRulesetEntity's don't match");

                if (!inputObj.DiffHash.Equals(this.DiffHash))
                {
                    isDiff = true;
                    inputObj.isDiff = true;
                }
                else
                {
                    isDiff = false;
                }

                if (recursive)
                {
                    this.QcActions.DoCompare((object)inputObj.QcActions, recursive);
          
                    this.HelpBaseCompare(inputObj, recursive);
                }
            }
            else
            {
                throw new CantCompareRulesetsException("Trying to compare TestRulesetEntity to non-TestRulesetEntity");
            }
        }

        /// <summary>
        /// Hashes the base first, then QcActions only when recursive is true.
        /// </summary>
        public override void GenerateDiffHash(bool recursive)
        {
            base.GenerateDiffHash(recursive);

            if (recursive)
            {
                this.QcActions.GenerateDiffHash(recursive);
            }
        }

        public override bool IsDiff
        {
            get { return isDiff; }
        }

        /// <summary>
        /// Reports DIFFERENT when the hashes differ or nothing was compared; otherwise CHILD_DIFF if the base
        /// or the action list changed, else SAME.
        /// </summary>
        public override DiffType GetDiffType()
        {
            // For example, equal hashes with the base SAME and one action changed give IsDiff
            // false, so the QcActions check returns CHILD_DIFF.
            if (IsDiff || !HasCompareObject())
                return DiffType.DIFFERENT;

            if (base.GetDiffType() != DiffType.SAME) return DiffType.CHILD_DIFF;
            if (this.QcActions.GetDiffType() != DiffType.SAME) return DiffType.CHILD_DIFF;

            return DiffType.SAME;
        }

        public override IDiff CompareObject
        {
            get { return compareObject; }
        }

        public override bool HasCompareObject()
        {
            return (compareObject != null);
        }

        /// <summary>
        /// isDiff is not reset, so IsDiff keeps the last result, while GetDiffType reports
        /// DIFFERENT because no partner remains.
        /// </summary>
        public override void ClearCompareObject()
        {
            base.ClearCompareObject();
            compareObject = null;
            this.QcActions.ClearCompareObject();
        }

        #endregion

    }
}
