/*
 * Represents requirement ("Req") entities inside a ruleset. The constructor registers the
 * requirement events, such as new, post, delete, trace and module events. For each event it sets
 * whether rules, verifications and consequences run. ExecuteAction runs a named ruleset action and
 * posts the entity. ExecuteALMAction runs a QC action and retries it when a UI response asks for
 * that, and it undoes any lock that the failed attempt took. XML load and save extend the base
 * data with the qcActions element. The compare and diff members check this entity against one with
 * the same UID, including its QC actions.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using Telsatra.AgiliProve.Core.Ruleset;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;

namespace Telsatra.AgiliProve.ALM.API.Ruleset
{
    public class RequirementRulesetEntity : AbstractALMRulesetEntity
    {
        /// <summary>
        /// Thread-static, so one value exists per thread and is shared by all requirement entities
        /// on that thread. SetSystemEntitySupport must run on the same thread before
        /// SystemEntitySupport is read, otherwise it reads null.
        /// </summary>
        [System.ThreadStatic]
        static private ISystemEntitySupport systemEntitySupport;

        public List<IApproverView> ApproverViews = null;

        /// <summary>
        /// Starts true, so an entity that has never been compared reports itself as different.
        /// </summary>
        private bool isDiff = true;
        /// <summary>
        /// Kept from the last DoCompare call. DoCompare falls back to it when it is later called
        /// with null.
        /// </summary>
        private RequirementRulesetEntity compareObject = null;

        public RequirementRulesetEntity(IRulesetContext rulesetContext)
        {
            InitAbstract(rulesetContext);
            // Allows fields to be added to this entity's field mapping.
            base.FieldMapping.CanAddFields = true;

            QcActions = new QcActions(this);
            
            ApproverViews = new List<IApproverView>();

            // None of the events run rules. Only the "Can…" checks (CanPost, CanDelete,
            // CanAddReqTraces, CanDeleteReqTraces) run verifications, and every event runs
            // consequences.
            base.AddExecutableSupport(GetExecutableSupport("ReqNew", "[New]", false, false, true));
            base.AddExecutableSupport(GetExecutableSupport("ReqMoveTo", "[MoveTo]", false, false, true));
            base.AddExecutableSupport(GetExecutableSupport("ReqCanPost", "[CanPost]", false, true, true));
            base.AddExecutableSupport(GetExecutableSupport("ReqAfterPost", "[AfterPost]", false, false, true));
            base.AddExecutableSupport(GetExecutableSupport("CanDelete", "[CanDelete]", false, true, true));
            base.AddExecutableSupport(GetExecutableSupport("ReqDialog", "[Dialog]", false, false, true));
            base.AddExecutableSupport(GetExecutableSupport("CanAddReqTraces", "[CanAddReqTraces]", false, true, true));
            base.AddExecutableSupport(GetExecutableSupport("CanDeleteReqTraces", "[CanDeleteReqTraces]", false, true, true));
            base.AddExecutableSupport(GetExecutableSupport("ReqEnterModule", "[EnterModule]", false, false, true));
            base.AddExecutableSupport(GetExecutableSupport("ReqExitModule", "[ExitModule]", false, false, true));
        }
        
        /// <summary>
        /// Creates a support for the named event that belongs to this entity, setting its label and
        /// its three execution switches.
        /// </summary>
        private ExecutableSupport GetExecutableSupport(string name, string userLabel, bool doRules, bool doVerifications, bool doConsequences)
        {
            return new ExecutableSupport(name, this) {UserLabel = userLabel, DoRules = doRules, DoVerifications = doVerifications, DoConsequences = doConsequences};
        }
        
        public override string Name
        {
            get
            {
                return "Req";
            }
        }

        public override string Label
        {
            get
            {
                return "Requirement";
            }
        }

        public override string RulesetEntityType
        {
            get
            {
                return "Req";
            }
        }

        #region ISystemEntitySupport

        public override ISystemEntitySupport SystemEntitySupport
        {
            get
            {
                return systemEntitySupport;
            }
        }

        public override void SetSystemEntitySupport(ISystemEntitySupport systemEntitySupport)
        {
            RequirementRulesetEntity.systemEntitySupport = systemEntitySupport;
        }

        /// <summary>
        /// The first action whose name matches exactly (case-sensitive) is used. If its rules pass,
        /// its verifications and then its consequences run, and the entity is posted as "Req" with
        /// the result true. If the rules fail, nothing runs or posts and the result is false. An
        /// unknown name also gives false.
        /// </summary>
        public override bool ExecuteAction(string actionName)
        {
            foreach (IAction actionI in base.ActionList)
            {
                if (actionI.Name.Equals(actionName))
                {
                    // Executing this Action
                    if (actionI.CheckRules())
                    {
                        actionI.ExecuteVerifications();
                        actionI.ExecuteConsequences();

                        SystemEntitySupport.Post("Req");

                        return true;
                    }
                    return false;
                }
            }
            return false;
        }
        #endregion

        #region IALMRulesetEntity

        public override IQcActions QcActions { get; set; }

        public override bool ExecuteALMAction(string entityType, string qcActionName)
        {
            #region Debug flags
            // Debug aid. Holding Shift+Ctrl shows the action and entity type in a message box. The
            // keys are read again after the modal box closes, and if they are still held the
            // action name is copied to the clipboard.
            if (((Control.ModifierKeys & Keys.Shift) == Keys.Shift) && ((Control.ModifierKeys & Keys.Control) == Keys.Control))
            {
                MessageBox.Show("Running Action <" + qcActionName + "> in " + entityType.ToString());
                if (((Control.ModifierKeys & Keys.Shift) == Keys.Shift) && ((Control.ModifierKeys & Keys.Control) == Keys.Control))
                {
                    Clipboard.SetText(qcActionName);
                }
            }
            #endregion

            // Records whether the entity was already locked before the action, so the cleanup
            // below only posts or refreshes a lock that this call took.
            bool systemEntityLocked = SystemEntitySupport.IsLocked();
            bool ret;
            do
            {
                ((IRequirementSystemEntitySupport)systemEntitySupport).DontRunALMDefaultBehavior = false;
                try
                {
                    // Makes the action name visible to the rules as a local variable while the
                    // action runs.
                    base.RulesetContext.SetVariable("ActionName", qcActionName, RulesetVarType.Local);

                    this.QcActions.ExecuteAction(qcActionName);

                    base.RulesetContext.RemoveVariable("ActionName", RulesetVarType.Local);

                    // True unless the action asked to skip the ALM default behavior during this
                    // run.
                    ret = !((IRequirementSystemEntitySupport) systemEntitySupport).DontRunALMDefaultBehavior;
                    break;
                }
                catch (UIActionResponseException e)
                {
                    // The system support turns the UI response into TRUE, FALSE or CONTINUE, and
                    // the name "Req" is passed along with it.
                    switch (((IRequirementSystemEntitySupport) systemEntitySupport).ALMSystemSupport.HandleUIActionResponse(e, this.Name))
                    {
                        // The response completed without asking to skip the default behaviour: any
                        // lock taken here is kept by posting the changes, and true is returned.
                        case HandleUIActionResult.TRUE:
                            if (!systemEntityLocked)
                            {
                                if (SystemEntitySupport.IsLocked())
                                {
                                    SystemEntitySupport.Post(entityType);
                                }
                            }
                            return true;
                        // The response asked to stop. A lock taken during this call is dropped by
                        // refreshing the entity, which discards its pending changes, and false is
                        // returned.
                        case HandleUIActionResult.FALSE:
                            if (!systemEntityLocked)
                            {
                                if (SystemEntitySupport.IsLocked())
                                {
                                    SystemEntitySupport.Refresh();
                                }
                            }
                            return false;
                        case HandleUIActionResult.CONTINUE:
                            // having it go through the loop implements the 'Retry'
                            break;
                        // Any other result is not expected, so it is raised with the response
                        // status and the original exception attached.
                        default:
                            throw new System.InvalidOperationException("Bad UIActionResponseExceptionType (" + e.UIActionResponse.Status.ToString() + ")", e);
                    }
                }
                catch
                {
                    if (!systemEntityLocked)
                    {
                        if (SystemEntitySupport.IsLocked())
                        {
                            SystemEntitySupport.Refresh();
                        }
                    }
                    throw;
                }
            } while (true);

            // Reached only through the break after a successful run, so ret is always assigned at
            // this point.
            return ret;
        }
        #endregion

        #region IPersist Members

        public override void DoLoadXML(XElement passEl)
        {
            base.DoLoadXML(passEl);
            // Only children named "qcActions" are enumerated, so the switch always matches. If
            // there are several such elements, each is loaded into the same QcActions in document
            // order.
            foreach (XElement el in passEl.Elements("qcActions"))
            {
                switch (el.Name.LocalName)
                {
                    case "qcActions":
                        this.QcActions.DoLoadXML(el);
                        break;
                }
            }
        }

        public override void DoSaveXML(XmlWriter writer, bool excludeUID)
        {
            // Base data is written first and the QC actions after it, the same order DoLoadXML
            // reads them back in.
            base.DoSaveXML(writer, excludeUID);

            this.QcActions.DoSaveXML(writer, excludeUID);
        }

        #endregion

        #region IDiff Members
        public override void DoCompare(object passedCompare, bool recursive = true)
        {
            // A null argument reuses the previous compare object. If none was ever set, the entity
            // is marked different and no comparison takes place.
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

            if (passedCompare is RequirementRulesetEntity)
            {
                isDiff = true;
                RequirementRulesetEntity compare = (RequirementRulesetEntity)passedCompare;
                // Stored before the UID check, so a UID mismatch still leaves this entity bound to
                // the object it was compared with.
                compareObject = compare;

                if (!compare.UID.Equals(UID))
                    throw new CantCompareRulesetsException("UID's of RequirementRulesetEntity's don't match");

                // Different hashes mark both sides as different, while equal hashes clear only
                // this side's flag. For example, two entities with identical hashes leave this
                // entity's isDiff false, and GetDiffType then looks at the child differences.
                if (!compare.DiffHash.Equals(DiffHash))
                {
                    isDiff = true;
                    compare.isDiff = true;
                }
                else
                {
                    isDiff = false;
                }

                // The recursive compare covers the QC actions first and then the inherited data. A
                // non-recursive compare compares only the hash.
                if (recursive)
                {
                    this.QcActions.DoCompare(compare.QcActions, recursive);

                    HelpBaseCompare(compare, recursive);
                }
            }
            else
            {
                throw new CantCompareRulesetsException("Trying to compare RequirementRulesetEntity to non-RequirementRulesetEntity");
            }
        }

        public override void GenerateDiffHash(bool recursive)
        {
            // The base hash is always generated, and the QC actions' hashes are generated only
            // when recursive is true.
            base.GenerateDiffHash(recursive);
            if (recursive)
            {
                this.QcActions.GenerateDiffHash(recursive);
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
        /// Without a compare object, or when this entity itself differs, the result is DIFFERENT. A
        /// change only in the base data or the actions gives CHILD_DIFF.
        /// </summary>
        public override DiffType GetDiffType()
        {
            // Return DIFFERENT if no compareObject or if item is different
            if (IsDiff || !HasCompareObject()) return DiffType.DIFFERENT;
            // Return CHILD_DIFF if any differences in sub items 
            else if (base.GetDiffType() != DiffType.SAME) return DiffType.CHILD_DIFF;
            else if (this.QcActions.GetDiffType() != DiffType.SAME) return DiffType.CHILD_DIFF;
            else return DiffType.SAME;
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
        /// Clears the comparison at every level so that no stale result remains. Afterwards
        /// GetDiffType returns DIFFERENT, because HasCompareObject is false.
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
