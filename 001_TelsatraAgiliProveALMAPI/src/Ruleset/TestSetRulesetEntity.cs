/*
 * Holds the rule-set entity for test sets. The constructor registers executable supports for
 * test-set, test-instance (TSTest) and test-lab-folder events and attaches a QcActions collection
 * owned by this entity. ExecuteAction runs a matching rule-set action and then posts the selected
 * test set or lab folder. ExecuteALMAction runs a QcActions action inside a retry loop driven by
 * UI responses, rolling back a lock it acquired when the outcome is negative or an error escapes.
 * The system-entity support lives in a thread-static field set through SetSystemEntitySupport, and
 * the XML and diff members run the base step before the QcActions step.
 */
using System;
using System.Xml.Linq;
using System.Xml;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.Ruleset;
using Telsatra.AgiliProve.ALM.API;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using System.Windows.Forms;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces.System;

namespace Telsatra.AgiliProve.ALM.API.Ruleset
{
    public class TestSetRulesetEntity : AbstractALMRulesetEntity
    {
        /// <summary>
        /// Being [ThreadStatic], this field is shared by all TestSetRulesetEntity instances on one
        /// thread, is independent of TestRulesetEntity's field, and is null on any thread that has
        /// not set it.
        /// </summary>
        [ThreadStatic] static ISystemEntitySupport systemEntitySupport;

        public TestSetRulesetEntity(IRulesetContext rulesetContext)
            : base()
        {
            InitAbstract(rulesetContext);
            this.FieldMapping.CanAddFields = true;
            // QcActions is created with this entity as owner before any of the load, save or
            // compare members reach it.
            this.QcActions = new ALM.API.Ruleset.QcActions(this as IRulesetEntity);

        
            // Arguments are event name, user label, doRules, doVerifications and doConsequences.
            // All 20 registrations here pass doRules false and doConsequences true, and set
            // doVerifications only for the Can* events (CanPost, CanDelete, CanAddTests,
            // CanRemoveTests).
            AddExecutableSupport(GetExecutableSupport(
                                    "TestSetNew",
                                    "[Test Set New]", false, false, true));

            AddExecutableSupport(GetExecutableSupport(
                                    "TestSetMoveTo",
                                    "[Test Set MoveTo]", false, false, true));

            AddExecutableSupport(GetExecutableSupport(
                                    "TestSetCanPost",
                                    "[Test Set CanPost]", false, true, true));

            AddExecutableSupport(GetExecutableSupport(
                                    "TestSetCanDelete",
                                    "[Test Set CanDelete]", false, true, true));

            AddExecutableSupport(GetExecutableSupport(
                                    "TestSetAfterPost",
                                    "[Test Set AfterPost]", false, false, true));

            AddExecutableSupport(GetExecutableSupport(
                                    "TestSetDialog",
                                    "[Dialog]", false, false, true));

            AddExecutableSupport(GetExecutableSupport(
                                    "TestSetEnterModule",
                                    "[EnterModule]", false, false, true));

            AddExecutableSupport(GetExecutableSupport(
                                    "TestSetExitModule",
                                    "[ExitModule]", false, false, true));

            AddExecutableSupport(GetExecutableSupport(
                                    "TestSetCanAddTests",
                                    "[Test Set CanAddTests]", false, true, true));

            AddExecutableSupport(GetExecutableSupport(
                                    "TestSetCanRemoveTests",
                                    "[Test Set CanRemoveTests]", false, true, true));

            // Test instances in a set and test lab folders get five events each. For these two
            // groups, CanDelete is registered before CanPost.
            AddExecutableSupport(GetExecutableSupport(
                                    "TSTestNew",
                                    "[TSTest New]", false, false, true));

            AddExecutableSupport(GetExecutableSupport(
                                    "TSTestMoveTo",
                                    "[TSTest MoveTo]", false, false, true));

            AddExecutableSupport(GetExecutableSupport(
                                    "TSTestCanDelete",
                                    "[TSTest CanDelete]", false, true, true));

            AddExecutableSupport(GetExecutableSupport(
                                    "TSTestCanPost",
                                    "[TSTest CanPost]", false, true, true));

            AddExecutableSupport(GetExecutableSupport(
                                    "TSTestAfterPost",
                                    "[TSTest AfterPost]", false, false, true));

            AddExecutableSupport(GetExecutableSupport(
                                    "TestLabFolderNew",
                                    "[Test Lab Folder New]", false, false, true));

            AddExecutableSupport(GetExecutableSupport(
                                    "TestLabFolderMoveTo",
                                    "[Test Lab Folder MoveTo]", false, false, true));

            AddExecutableSupport(GetExecutableSupport(
                                    "TestLabFolderCanDelete",
                                    "[Test Lab Folder CanDelete]", false, true, true));

            AddExecutableSupport(GetExecutableSupport(
                                    "TestLabFolderCanPost",
                                    "[Test Lab Folder CanPost]", false, true, true));

            AddExecutableSupport(GetExecutableSupport(
                                    "TestLabFolderAfterPost",
                                    "[Test Lab Folder AfterPost]", false, false, true));

        }





        /// <summary>
        /// Only builds the support, owned by this entity, with the three flags set on it.
        /// AddExecutableSupport does the registration.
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
        public override string Name
        {
            get { return "TestSet"; }
        }

        /// <summary>
        /// Label has a space, unlike Name and RulesetEntityType. Name, not Label, is passed to
        /// HandleUIActionResponse.
        /// </summary>
        public override string Label
        {
            get { return "Test Set"; }

        }


        public override string RulesetEntityType
        {
            get { return "TestSet"; }
        }

        public override ISystemEntitySupport SystemEntitySupport
        {
            get { return systemEntitySupport; }
        }

        /// <summary>
        /// Replaces the support for every TestSetRulesetEntity on the current thread only.
        /// </summary>
        public override void SetSystemEntitySupport(ISystemEntitySupport systemEntitySupport)
        {
            TestSetRulesetEntity.systemEntitySupport = systemEntitySupport;
        }

        /// <summary>
        /// Only the first action with an ordinal, case-sensitive name match is considered. A failed
        /// CheckRules or no match returns false, and in either case nothing is posted.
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

                        // TestSet takes priority over TestLabFolder. With neither selected, the
                        // method still returns true without posting.
                        if (SystemEntitySupport.IsEntitySelected("TestSet"))
                        {
                            SystemEntitySupport.Post("TestSet", false);
                        }
                        else if (SystemEntitySupport.IsEntitySelected("TestLabFolder"))
                        {
                            SystemEntitySupport.Post("TestLabFolder", false);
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
            // With Shift and Ctrl held, a modal box shows the action and entity type. After it
            // closes, the keys are checked again, and the action name is copied to the clipboard
            // only if both are still down.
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

            // Captured once before any attempt, so the later branches act only on a lock this call
            // took, not on one held at entry.
            bool locked = SystemEntitySupport.IsLocked();

            while (true)
            {
                ((ITestSetSystemEntitySupport)systemEntitySupport).DontRunALMDefaultBehavior = false;

                // The flag was reset just above on each pass, so a retry starts clean. The support
                // must implement ITestSetSystemEntitySupport or the cast throws
                // InvalidCastException.
                try
                {
                    this.RulesetContext.SetVariable("ActionName", qcActionName, RulesetVarType.Local);
                    QcActions.ExecuteAction(qcActionName);
                    this.RulesetContext.RemoveVariable("ActionName", RulesetVarType.Local);
                    // Returns true unless something set DontRunALMDefaultBehavior during the
                    // action.
                    return !((ITestSetSystemEntitySupport)systemEntitySupport).DontRunALMDefaultBehavior;
                }
                catch (UIActionResponseException uiExc)
                {
                    // CONTINUE loops again; TRUE returns true after posting a lock it
                    // took; FALSE refreshes that lock and returns false.
                    switch (((ITestSetSystemEntitySupport)systemEntitySupport).ALMSystemSupport.HandleUIActionResponse(uiExc, Name))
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
                            // For example, unlocked at entry and locked now leads to a refresh and
                            // false; locked at entry returns false without refreshing.
                            if (!locked && SystemEntitySupport.IsLocked())
                            {
                                SystemEntitySupport.Refresh();
                            }
                            return false;

                        case Telsatra.AgiliProve.Core.API.Enums.HandleUIActionResult.CONTINUE:
                            continue;

                        default:
                            // Unknown outcomes become InvalidOperationException carrying the
                            // status and the original exception.
                            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + uiExc.UIActionResponse.Status + ")", uiExc);
                    }
                }
                catch
                {
                    // Handles any other exception from the try block, not those thrown by the
                    // handler above: it drops a lock acquired during the call and rethrows
                    // unchanged.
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
        /// The base loads first, then each direct qcActions child loads into the one QcActions
        /// instance in order. The name filter means the switch case is always the one hit.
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
        /// The QcActions output follows the base output in the writer.
        /// </summary>
        public override void DoSaveXML(XmlWriter writer, bool excludeUID)
        {
            base.DoSaveXML(writer, excludeUID);
            QcActions.DoSaveXML(writer, excludeUID);
        }
        #endregion



        #region IDiff Members

        /// <summary>
        /// Initially true, so an uncompared entity counts as different.
        /// </summary>
        bool isDiff = true;

        TestSetRulesetEntity compareObject = null;

        /// <summary>
        /// DoCompare(null) reuses the stored partner, or marks this entity different if there is
        /// none. The partner is recorded before the UID check throws. Unequal hashes flag both
        /// entities, while equal ones clear only this flag. Recursion compares QcActions before the
        /// base children.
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

            if (passedCompare is TestSetRulesetEntity)
            {
                isDiff = true;

                TestSetRulesetEntity inputObj = (TestSetRulesetEntity)passedCompare;

                compareObject = inputObj;

                if (!inputObj.UID.Equals(this.UID))
                    throw new CantCompareRulesetsException("UID's of TestSetRulesetEntity's don't match");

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
                throw new CantCompareRulesetsException("Trying to compare TestSetRulesetEntity to non-TestSetRulesetEntity");
            }
        }

        /// <summary>
        /// The base hash is always generated; the QcActions hash only when recursive.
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
        /// DIFFERENT when the hashes differ or nothing was compared; CHILD_DIFF when the base or the action
        /// list differs; otherwise SAME.
        /// </summary>
        public override DiffType GetDiffType()
        {
            // For example, after a compare with equal hashes, a changed base child gives
            // CHILD_DIFF even if QcActions is SAME.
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
        /// Clears the partner at all three levels but keeps isDiff, so GetDiffType falls back to
        /// DIFFERENT.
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
