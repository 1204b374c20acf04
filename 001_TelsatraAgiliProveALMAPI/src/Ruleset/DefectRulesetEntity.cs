/*
 * Defines the Defect ruleset entity, which registers its named defect events and runs rule actions
 * and QcActions against a per-thread system entity support object. ExecuteAction runs a matching
 * rule action and posts the defect. ExecuteALMAction runs a QcAction in a loop and maps UI
 * responses raised during it to post, refresh, rerun or rethrow. XML load and save pass through
 * the base class and then the QcActions collection. Comparison stores a counterpart, checks diff
 * hashes and can recurse into QcActions and the base children, which GetDiffType then reads.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using Telsatra.AgiliProve.Core.Ruleset;
using System;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;

namespace Telsatra.AgiliProve.ALM.API.Ruleset
{
    public class DefectRulesetEntity : AbstractALMRulesetEntity
    {
        /// <summary>
        /// ThreadStatic gives each thread its own copy, shared by every instance on that thread; a
        /// thread that never called SetSystemEntitySupport reads null here.
        /// </summary>
        [ThreadStatic]
        private static ISystemEntitySupport systemEntitySupport;

        /// <summary>
        /// Starts true, so an entity that was never compared reports itself as different.
        /// </summary>
        private bool isDiff = true;

        private DefectRulesetEntity compareObject = null;

        /// <summary>
        /// InitAbstract runs first with the context, before the base members below are used.
        /// </summary>
        public DefectRulesetEntity(IRulesetContext rulesetContext)
        {
            InitAbstract(rulesetContext);

            // Actions don't add their fields by default, but we're going 
            // to add them for ALM Actions
            this.FieldMapping.CanAddFields = true;

            QcActions = new QcActions(this);

            // Every event registered here turns DoRules off; only CanPost and CanDelete also turn
            // verifications on, and consequences stay on for all through the default.
            AddExecutableSupport(GetExecutableSupport("DefectNew", "[Defect New]", doRules: false));
            AddExecutableSupport(GetExecutableSupport("DefectMoveTo", "[Defect MoveTo]", doRules: false));

            AddExecutableSupport(GetExecutableSupport("DefectCanPost", "[Defect CanPost]", doRules:false, doVerifications: true));
            AddExecutableSupport(GetExecutableSupport("DefectCanDelete", "[Defect CanDelete]", doRules: false, doVerifications: true));
            AddExecutableSupport(GetExecutableSupport("DefectAfterPost", "[Defect AfterPost]", doRules: false));
            AddExecutableSupport(GetExecutableSupport("DefectDialog", "[Dialog]", doRules: false));

            AddExecutableSupport(GetExecutableSupport("DefectEnterModule", "[EnterModule]", doRules: false));
            AddExecutableSupport(GetExecutableSupport("DefectExitModule", "[ExitModule]", doRules: false));
        }

        /// <summary>
        /// Builds one ExecutableSupport bound to this entity; the defaults keep rules and
        /// consequences on and verifications off unless a caller overrides them.
        /// </summary>
        private ExecutableSupport GetExecutableSupport(string name, string userLabel = null, bool doRules = true, bool doVerifications = false, bool doConsequences = true)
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
            get { return "Defect"; }
        }
        public override string Label
        {
            get { return "Defect"; }
        }

        public override string RulesetEntityType
        {
            get { return "Defect"; }
        }

        public override ISystemEntitySupport SystemEntitySupport
        {
            get
            {
                return systemEntitySupport;
            }
        }
        /// <summary>
        /// Writes the static per-thread field, so the value changes for every DefectRulesetEntity
        /// on the calling thread, not just this instance.
        /// </summary>
        public override void SetSystemEntitySupport(ISystemEntitySupport systemEntitySupport)
        {
            DefectRulesetEntity.systemEntitySupport = systemEntitySupport;
        }

        /// <summary>
        /// Only the first action whose name matches exactly (case-sensitive) runs. If its rules
        /// fail, nothing runs and the result is false. If they pass, verifications and then
        /// consequences run, and the defect is posted. An unknown name also yields false.
        /// </summary>
        public override bool ExecuteAction(string actionName)
        {
            foreach (IAction act in ActionList)
            {
                if (act.Name.Equals(actionName))
                {
                    if (act.CheckRules())
                    {
                        act.ExecuteVerifications();
                        act.ExecuteConsequences();

                        SystemEntitySupport.Post("Defect", false);
                        return true;
                    }
                    else
                        return false;
                }
            }

            return false;
        }

        #region ALM Actions

        public override IQcActions QcActions { get; set; }

        public override bool ExecuteALMAction(string entityType, string qcActionName)
        {
            // Holding Ctrl+Shift while the action starts shows the action and entity names, then
            // copies the action name to the clipboard.
            if ((Control.ModifierKeys & Keys.Shift) == Keys.Shift && (Control.ModifierKeys & Keys.Control) == Keys.Control)
            {
                MessageBox.Show("Running Action <" + qcActionName + "> in " + entityType);
                if ((Control.ModifierKeys & Keys.Shift) == Keys.Shift && (Control.ModifierKeys & Keys.Control) == Keys.Control)
                {
                    Clipboard.SetText(qcActionName);
                }
            }

            //In this case we don't want to call Post in IPersistable.
            //We should just call Post and deal with prompts for missing fields
            //if an exception gets thrown. Post will deal with this.
            bool wasLocked = SystemEntitySupport.IsLocked();

            // Only assigned on the normal path, which breaks out of the loop; every exception path
            // returns or throws from inside the loop.
            bool returnValue;

            // Loops until the action finishes normally or the UI response is Finish or Abort;
            // CONTINUE re-runs the whole action from a clean DontRunALMDefaultBehavior
            // flag.
            while (true)
            {
                ((DefectSystemEntitySupport)systemEntitySupport).DontRunALMDefaultBehavior = false;
                // The flag is cleared before each attempt so a rerun after CONTINUE does not
                // inherit a value set by an earlier, interrupted run.
                try
                {
                    // Set context variables related to ALM Action
                    RulesetContext.SetVariable("ActionName", qcActionName, RulesetVarType.Local);

                    this.QcActions.ExecuteAction(qcActionName);

                    // Remove ALM Action context variables
                    RulesetContext.RemoveVariable("ActionName", RulesetVarType.Local);

                    // The action sets DontRunALMDefaultBehavior to suppress the default behaviour,
                    // so true means the default behaviour should still run.
                    returnValue = !((DefectSystemEntitySupport)systemEntitySupport).DontRunALMDefaultBehavior;
                    break;
                }
                catch (UIActionResponseException e)
                {
                    // The system support decides from the exception how the action ends: TRUE
                    // commits, FALSE cancels and CONTINUE reruns the loop.
                    switch (((DefectSystemEntitySupport)systemEntitySupport).ALMSystemSupport.HandleUIActionResponse(e, Name))
                    {
                        case HandleUIActionResult.TRUE:
                            //Check to see if locked. If it wasn't locked when the user
                            //started doing their thing that means we don't want to lock it
                            //after their action
                            if (!wasLocked && SystemEntitySupport.IsLocked())
                            {
                                // Posts only when the action itself acquired the lock, releasing
                                // it the way it was found; a lock held before the call is left
                                // alone.
                                SystemEntitySupport.Post(entityType, false);
                            }
                            return true;
                        case HandleUIActionResult.FALSE:
                            // If we are canceling and we weren't locked, 
                            // unlock.
                            if (!wasLocked && SystemEntitySupport.IsLocked())
                            {
                                // Refresh discards the changes made during the action, but only
                                // when the lock was not held before the call.
                                SystemEntitySupport.Refresh();
                            }
                            return false;
                        case HandleUIActionResult.CONTINUE:
                            // Don't revert. We want to start the rule again.
                            continue;

                        default:
                            // Thrown from inside a catch block, so the general catch below does
                            // not handle it and no Refresh is done.
                            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + e.UIActionResponse.Status + ")", e);
                    }
                }
                catch (Exception) // If anything else went wrong revert back.
                {
                    // If anything else goes wrong we should revert the changes and then
                    // throw the exception
                    if (!wasLocked && SystemEntitySupport.IsLocked())
                    {
                        // Same rollback as a cancel, then the original exception is rethrown with
                        // its stack trace intact.
                        SystemEntitySupport.Refresh();
                    }
                    throw;
                }
            }
            return returnValue;
        }

        #endregion

        #region IPersistable

        /// <summary>
        /// The base class loads its part first; each child element named qcActions is then loaded
        /// into the existing QcActions in document order.
        /// </summary>
        public override void DoLoadXML(XElement passEl)
        {
            base.DoLoadXML(passEl);
            foreach (XElement element in passEl.Elements("qcActions"))
            {
                switch (element.Name.LocalName)
                {
                    case "qcActions":
                        QcActions.DoLoadXML(element);
                        break;
                }
            }
        }

        /// <summary>
        /// Writes to the same writer right after the base content, so the qcActions element follows
        /// it, which matches the order DoLoadXML reads.
        /// </summary>
        public override void DoSaveXML(XmlWriter writer, bool excludeUID)
        {
            base.DoSaveXML(writer, excludeUID);

            QcActions.DoSaveXML(writer, excludeUID);
        }

        #endregion

        #region IDiff

        /// <summary>
        /// With a null argument, the compare object stored by an earlier call is reused. If there
        /// is none, the entity is just marked different.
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
            if (passedCompare is DefectRulesetEntity)
            {
                //  Mark as IsDiff = true so we will know that work needed
                //  to be done on this next time we compare
                isDiff = true;

                // This local shadows the field, which is why the next assignment goes through
                // this.
                DefectRulesetEntity compareObject = (DefectRulesetEntity)passedCompare;

                // Set the CompareObject for later translation, merging,, differencing, etc.
                this.compareObject = compareObject;

                // The counterpart is already stored when a UID mismatch throws, so
                // HasCompareObject stays true afterwards.
                if (!compareObject.UID.Equals(UID))
                    throw new CantCompareRulesetsException("UID's of DefectRulesetEntity's don't match");

                // If Diffs match no need to look at Rules
                if (!compareObject.DiffHash.Equals(DiffHash))
                {
                    // Both sides are marked so either one reports DIFFERENT. Equal hashes clear
                    // only this side's flag.
                    isDiff = true;
                    compareObject.isDiff = true;
                }
                else
                {
                    isDiff = false;
                }

                // Doing a full compare, so compare all of our children pieces
                if (recursive)
                {
                    QcActions.DoCompare(compareObject.QcActions, recursive);
                    HelpBaseCompare(compareObject, recursive);
                }
            }
            else
                throw new CantCompareRulesetsException("Trying to compare DefectRulesetEntity to non-DefectRulesetEntity");
        }

        /// <summary>
        /// Base hash first, then the QcActions hash when recursive; DoCompare relies on DiffHash
        /// being current.
        /// </summary>
        public override void GenerateDiffHash(bool recursive)
        {
            base.GenerateDiffHash(recursive);

            if (recursive)
            {
                QcActions.GenerateDiffHash(recursive);
            }
        }

        public override bool IsDiff
        {
            get
            {
                return isDiff;
            }
        }

        /// <summary>
        /// Checks run in order: an own-hash mismatch or no counterpart gives DIFFERENT. Otherwise,
        /// a difference in the base children or in QcActions gives CHILD_DIFF. For example, equal
        /// hashes with one changed QcAction give CHILD_DIFF.
        /// </summary>
        public override DiffType GetDiffType()
        {
            if (IsDiff || !HasCompareObject())
                return DiffType.DIFFERENT;
            else if (base.GetDiffType() != DiffType.SAME)
                return DiffType.CHILD_DIFF;
            else if (QcActions.GetDiffType() != DiffType.SAME)
                return DiffType.CHILD_DIFF;
            else
                return DiffType.SAME;
        }

        public override IDiff CompareObject
        {
            get
            {
                return compareObject;
            }
        }

        public override bool HasCompareObject()
        {
            return compareObject != null;
        }

        /// <summary>
        /// Clears the base, the stored counterpart and the QcActions counterparts together; until
        /// the next DoCompare, GetDiffType returns DIFFERENT.
        /// </summary>
        public override void ClearCompareObject()
        {
            base.ClearCompareObject();
            compareObject = null;
            QcActions.ClearCompareObject();
        }

        #endregion
    }
}
