/*
 * Defines the "Run" ruleset entity. It registers run and step hook points, runs named actions
 * through rules, verifications and consequences, and lets rulesets fire ALM UI actions, retrying
 * when the UI response asks for it. Loading, saving, hashing and comparing all go to the base
 * class first and then to the QcActions collection, which the constructor creates. The system
 * entity support is a per-thread static that SetSystemEntitySupport must fill before either
 * execute method runs. DoCompare fills isDiff and compareObject, which IsDiff, GetDiffType and
 * CompareObject read back.
 */
using System;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using Telsatra.AgiliProve.Core.Ruleset;
using System.Xml.Linq;
using System.Xml;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using System.Windows.Forms;

namespace Telsatra.AgiliProve.ALM.API.Ruleset
{
    public class RunRulesetEntity : AbstractALMRulesetEntity
    {

        /// <summary>
        /// InitAbstract runs first so the context is in place before any field mapping or hook
        /// registration. QcActions is created with this entity as its owner before the hooks are
        /// added.
        /// </summary>
        public RunRulesetEntity(IRulesetContext rulesetContext)
        {
            this.InitAbstract(rulesetContext);
            this.FieldMapping.CanAddFields = true;
            this.QcActions = new QcActions(this);

            // None of the hooks enable rules and all of them enable consequences. Only the four
            // CanPost and CanDelete hooks, for runs and for steps, also enable verifications.
            AddExecutableSupport(GetExecutableSupport("RunNew",          "[Run New]",      false, false, true));
            AddExecutableSupport(GetExecutableSupport("RunMoveTo",       "[Run MoveTo]",   false, false, true));
            AddExecutableSupport(GetExecutableSupport("RunCanPost",      "[Run CanPost]",  false, true,  true));
            AddExecutableSupport(GetExecutableSupport("RunCanDelete",    "[Run CanDelete]",false, true,  true));
            AddExecutableSupport(GetExecutableSupport("RunAfterPost",    "[Run AfterPost]",false, false, true));
            AddExecutableSupport(GetExecutableSupport("RunDialog",       "[Dialog]",       false, false, true));
            AddExecutableSupport(GetExecutableSupport("RunEnterModule",  "[EnterModule]",  false, false, true));
            AddExecutableSupport(GetExecutableSupport("RunExitModule",   "[ExitModule]",   false, false, true));

            AddExecutableSupport(GetExecutableSupport("StepNew",         "[Step New]",     false, false, true));
            AddExecutableSupport(GetExecutableSupport("StepMoveTo",      "[Step MoveTo]",  false, false, true));
            AddExecutableSupport(GetExecutableSupport("StepCanDelete",   "[Step CanDelete]",false, true,  true));
            AddExecutableSupport(GetExecutableSupport("StepCanPost",     "[Step CanPost]", false, true,  true));
            AddExecutableSupport(GetExecutableSupport("StepAfterPost",   "[Step AfterPost]",false, false, true));
        }

        /// <summary>
        /// Builds a hook bound to this entity, with its label and the three flags set through the
        /// object initializer.
        /// </summary>
        private ExecutableSupport GetExecutableSupport(string name, string userLabel, bool doRules, bool doVerifications, bool doConsequences)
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
        /// Name, Label and RulesetEntityType all return "Run", and ExecuteAction posts under the
        /// same literal.
        /// </summary>
        public override string Name
        {
            get
            {
                return "Run";
            }
        }

        public override string Label
        {
            get
            {
                return "Run";
            }
        }

        public override string RulesetEntityType
        {
            get
            {
                return "Run";
            }
        }

        /// <summary>
        /// Because of ThreadStatic, the value is shared by every RunRulesetEntity on one thread but
        /// not across threads. A thread that never called SetSystemEntitySupport reads null.
        /// </summary>
        [ThreadStatic]
        private static ISystemEntitySupport systemEntitySupport;

        public override ISystemEntitySupport SystemEntitySupport
        {
            get
            {
                return systemEntitySupport;
            }
        }

        public override void SetSystemEntitySupport(ISystemEntitySupport systemEntitySupport)
        {
            // Writes the static field, so the new support applies to all instances on the calling
            // thread, not just this one.
            RunRulesetEntity.systemEntitySupport = systemEntitySupport;
        }

        /// <summary>
        /// Only the first action whose name matches exactly, case-sensitively, is used, because
        /// both branches return. If its rules pass, verifications run, then consequences, then the
        /// Run entity is posted. Failed rules or no matching name return false without posting.
        /// </summary>
        public override bool ExecuteAction(string actionName)
        {
            foreach (IAction item in this.ActionList)
            {
                if (item.Name.Equals(actionName))
                {
                    if (item.CheckRules())
                    {
                        item.ExecuteVerifications();
                        item.ExecuteConsequences();
                        SystemEntitySupport.Post("Run", false);
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            return false;
        }

        public override IQcActions QcActions { get; set; }

        /// <summary>
        /// Allows ruleset to run the specified UIQcAction
        /// </summary>
        public override bool ExecuteALMAction(string entityType, string qcActionName)
        {

            // If CONTROL and SHIFT are both pressed, show the action being run
            if ((Control.ModifierKeys & Keys.Shift) == Keys.Shift && (Control.ModifierKeys & Keys.Control) == Keys.Control)
            {
                // The message box is modal, so the action does not start until the user dismisses
                // it.
                MessageBox.Show("Running Action <" + qcActionName + "> in " + entityType.ToString());
                // If CONTROL, SHIFT and ALT are pressed, copy action name to clipboard
                if ((Control.ModifierKeys & Keys.Shift) == Keys.Shift && (Control.ModifierKeys & Keys.Control) == Keys.Control && (Control.ModifierKeys & Keys.Alt) == Keys.Alt)
                {
                    // ModifierKeys is read again after the message box closes, so the clipboard
                    // copy depends on the keys held at that moment.
                    Clipboard.SetText(qcActionName);
                }
            }

            // Records whether the entity was already locked before the action. The later Post or
            // Refresh then acts only on a lock taken during the action. Example: unlocked before,
            // the action locks it, and a TRUE response posts it.
            bool entitySaved = SystemEntitySupport.IsLocked();

            bool rval;

            // The loop repeats only when the UI response handler returns CONTINUE. Every other
            // path breaks, returns or throws.
            while (true)
            {
                ((IRunSystemEntitySupport)systemEntitySupport).DontRunALMDefaultBehavior = false;

                // The flag is cleared at the start of each attempt, so a value set during an
                // earlier attempt cannot leak into a retry.
                try
                {
                    // Rules triggered by the action can read the current action name through this
                    // local variable.
                    RulesetContext.SetVariable("ActionName", qcActionName, RulesetVarType.Local);

                    QcActions.ExecuteAction(qcActionName);

                    // The action-name variable is removed once the action finishes; on an exception
                    // this step is skipped.
                    RulesetContext.RemoveVariable("ActionName", RulesetVarType.Local);

                    // The result is true unless the action set DontRunALMDefaultBehavior while it
                    // ran.
                    rval = !((IRunSystemEntitySupport)systemEntitySupport).DontRunALMDefaultBehavior;

                    break;
                }
                catch (UIActionResponseException e)
                {
                    // The handler receives the exception and this entity's name, "Run", and
                    // chooses the outcome.
                    switch (((IRunSystemEntitySupport)systemEntitySupport).ALMSystemSupport.HandleUIActionResponse(e, Name))
                    {
                        case HandleUIActionResult.TRUE:
                            // Posts under the entityType passed by the caller, not under "Run".
                            if (!entitySaved && SystemEntitySupport.IsLocked())
                            {
                                SystemEntitySupport.Post(entityType, false);
                            }

                            rval = true;

                            break;
                        case HandleUIActionResult.FALSE:
                            if (!entitySaved && SystemEntitySupport.IsLocked())
                            {
                                // Refreshing drops the changes made under a lock that the action
                                // took.
                                SystemEntitySupport.Refresh();
                            }

                            rval = false;

                            break;
                        case HandleUIActionResult.CONTINUE:
                            // Restarts the while loop, which resets the flag, sets ActionName
                            // again and reruns the whole action.
                            continue;
                        default:
                            // Any other handler result is raised as InvalidOperationException,
                            // with the original exception kept as inner.
                            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + e.UIActionResponse.Status + ")", e);
                    }

                    // The breaks inside the switch only leave the switch. This one leaves the
                    // retry loop for the TRUE and FALSE cases.
                    break;

                }
                catch
                {
                    // For any other exception, a lock taken during the action is undone by
                    // Refresh. The bare throw then rethrows with the original stack trace.
                    if (!entitySaved && SystemEntitySupport.IsLocked())
                    {
                        SystemEntitySupport.Refresh();
                    }

                    throw;
                }
            }

            return rval;
        }

        public override void DoLoadXML(XElement passEl)
        {
            base.DoLoadXML(passEl);

            // Only children named qcActions are enumerated, so the switch always matches. Several
            // such elements would each be loaded into the same QcActions, in document order.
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

        /// <summary>
        /// Writes base data, then QcActions, matching the order DoLoadXML reads them.
        /// </summary>
        public override void DoSaveXML(System.Xml.XmlWriter writer, bool excludeUID)
        {
            base.DoSaveXML(writer, excludeUID);

            this.QcActions.DoSaveXML(writer, excludeUID);
        }

        /// <summary>
        /// isDiff starts true, so an entity that was never compared reports itself as different.
        /// </summary>
        private bool isDiff = true;
        private RunRulesetEntity compareObject = null;

        public override void DoCompare(object passedCompare, bool recursive = true)
        {
            // A null argument reuses the last compare object. With none stored, the entity is
            // marked different and nothing else happens.
            if (passedCompare == null)
            {
                if (this.compareObject != null)
                    passedCompare = this.compareObject;
                else
                {
                    this.isDiff = true;
                    return;
                }
            }

            if (passedCompare is RunRulesetEntity)
            {
                this.isDiff = true;
                RunRulesetEntity compareRunRulesetEntity = (RunRulesetEntity)passedCompare;
                this.compareObject = compareRunRulesetEntity;

                if (!compareRunRulesetEntity.UID.Equals(this.UID))
                    throw new Telsatra.AgiliProve.Core.API.Exceptions.CantCompareRulesetsException("UID's of RunRulesetEntity's don't match");

                // A hash mismatch marks both sides as different. A match clears only this side's
                // flag and leaves the other object's flag unchanged.
                if (!compareRunRulesetEntity.DiffHash.Equals(this.DiffHash))
                {
                    this.isDiff = true;
                    compareRunRulesetEntity.isDiff = true;
                }
                else
                    this.isDiff = false;

                // now go on to compare next object in hierarchy
                if (recursive == true)
                {
                    // A recursive compare goes into QcActions first, then hands the base data to
                    // HelpBaseCompare.
                    this.QcActions.DoCompare(compareRunRulesetEntity.QcActions, recursive);
                    this.HelpBaseCompare(compareRunRulesetEntity, recursive);
                }
            }
            else
                throw new Telsatra.AgiliProve.Core.API.Exceptions.CantCompareRulesetsException("Trying to compare RunRulesetEntity to non-RunRulesetEntity");

        }

        public override void GenerateDiffHash(bool recursive)
        {
            // Base data is hashed first. QcActions is rehashed only when recursive is true.
            base.GenerateDiffHash(recursive);

            if (recursive == true)
            {
                this.QcActions.GenerateDiffHash(recursive);
            }
        }

        public override bool IsDiff
        {
            get
            {
                return this.isDiff;
            }
        }

        /// <summary>
        /// The result is DIFFERENT when the hashes differed or no compare was done. SAME is returned only
        /// when the hashes match and both the base data and QcActions are also SAME; otherwise it
        /// is DIFF.
        /// </summary>
        public override DiffType GetDiffType()
        {
            // The base is checked before QcActions, so a base difference returns first. Example:
            // hashes match, the base is SAME and one QcAction differs, giving CHILD_DIFF.
            if (!this.IsDiff && this.HasCompareObject())
            {
                if (base.GetDiffType() != DiffType.SAME)
                    return DiffType.CHILD_DIFF;

                if (this.QcActions.GetDiffType() != DiffType.SAME)
                    return DiffType.CHILD_DIFF;

                return DiffType.SAME;
            }
            else
                return DiffType.DIFFERENT;
        }

        public override IDiff CompareObject
        {
            get
            {
                return this.compareObject;
            }
        }

        public override bool HasCompareObject()
        {
            return this.compareObject != null;
        }

        /// <summary>
        /// Clears the base, this entity and QcActions. A later DoCompare(null) then finds no stored
        /// object and reports different.
        /// </summary>
        public override void ClearCompareObject()
        {
            base.ClearCompareObject();
            this.compareObject = null;
            this.QcActions.ClearCompareObject();
        }

    }

}
