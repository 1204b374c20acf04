/*
 * Defines the ruleset entity for components, covering their steps, parameters and folders. The
 * constructor registers a fixed list of named executable supports. ExecuteALMAction runs a named
 * ALM action through QcActions with the action name held as a local ruleset variable. It then
 * interprets any UIActionResponseException through the ALM system support, and posts or refreshes
 * when the entity became locked during the call. The system entity support lives in a
 * thread-static field, so SetSystemEntitySupport must run on the executing thread first.
 * Persistence and diff members extend the base behaviour with the QcActions collection.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using Telsatra.AgiliProve.Core.Ruleset;
using System.Windows.Forms;


namespace Telsatra.AgiliProve.ALM.API.Ruleset
{
    /// <summary>
    /// Represents a group of rule, verification and consequence to be executed together.
    /// </summary>
    public class ComponentRulesetEntity : AbstractALMRulesetEntity
    {
        public ComponentRulesetEntity(IRulesetContext rulesetContext):base()
        {
            // InitAbstract runs with the given context before anything else in the constructor
            // touches the entity.
            InitAbstract(rulesetContext);
            FieldMapping.CanAddFields = true;

            QcActions = new QcActions(this);

            // Flag order is doRules, doVerifications, doConsequences. No support here enables
            // rules, every support enables consequences, and only the CanPost and CanDelete
            // variants also enable verifications.
            AddExecutableSupport(GetExecutableSupport("ComponentNew", "[Component New]", false, false, true)); 
            AddExecutableSupport(GetExecutableSupport("ComponentMoveTo", "[Component MoveTo]", false, false, true)); 
            AddExecutableSupport(GetExecutableSupport("ComponentCanPost", "[Component CanPost]", false,  true, true)); 
            AddExecutableSupport(GetExecutableSupport("ComponentCanDelete", "[Component CanDelete]", false,  true, true)); 
            AddExecutableSupport(GetExecutableSupport("ComponentReqAfterPost", "[Component AfterPost]", false, false, true));
            
            AddExecutableSupport(GetExecutableSupport("ComponentDialog", "[Dialog]", false, false, true));

            AddExecutableSupport(GetExecutableSupport("ComponentEnterModule", "[EnterModule]", false, false, true));
            AddExecutableSupport(GetExecutableSupport("ComponentExitModule", "[ExitModule]", false, false, true));
            
            AddExecutableSupport(GetExecutableSupport("ComponentStepNew", "[ComponentStep New]", false, false, true));
            AddExecutableSupport(GetExecutableSupport("ComponentStepMoveTo", "[ComponentStep MoveTo]", false, false, true));
            AddExecutableSupport(GetExecutableSupport("ComponentStepCanPost", "[ComponentStep CanPost]", false, true, true));
            AddExecutableSupport(GetExecutableSupport("ComponentStepCanDelete", "[ComponentStep CanDelete]", false, true, true));
            AddExecutableSupport(GetExecutableSupport("ComponentStepAfterPost", "[ComponentStep AfterPost]", false, false, true));

            AddExecutableSupport(GetExecutableSupport("ComponentParamNew", "[ComponentParam New]", false, false, true));
            AddExecutableSupport(GetExecutableSupport("ComponentParamMoveTo", "[ComponentParam MoveTo]", false, false, true));
            AddExecutableSupport(GetExecutableSupport("ComponentParamCanPost", "[ComponentParam CanPost]", false, true, true));
            AddExecutableSupport(GetExecutableSupport("ComponentParamCanDelete", "[ComponentParam CanDelete]", false, true, true));
            AddExecutableSupport(GetExecutableSupport("ComponentParamAfterPost", "[ComponentParam AfterPost]", false, false, true));
           
            AddExecutableSupport(GetExecutableSupport("ComponentFolderNew", "[ComponentFolder New]", false, false, true));
            AddExecutableSupport(GetExecutableSupport("ComponentFolderMoveTo", "[ComponentFolder MoveTo]", false, false, true));
            AddExecutableSupport(GetExecutableSupport("ComponentFolderCanPost", "[ComponentFolder CanPost]", false,  true, true)); 
            AddExecutableSupport(GetExecutableSupport("ComponentFolderCanDelete", "[ComponentFolder CanDelete]", false,  true, true)); 
            AddExecutableSupport(GetExecutableSupport("ComponentFolderAfterPost", "[ComponentFolder AfterPost]", false, false, true)); 

        }

        /// <summary>
        /// Builds the support with an object initializer, so the three booleans map positionally
        /// onto DoRules, DoVerifications and DoConsequences. For example (false, true, true) turns
        /// on verifications and consequences only.
        /// </summary>
        private ExecutableSupport GetExecutableSupport(string name, string userLabel, bool doRules, bool doVerifications, bool doConsequences)
        {
            return new ExecutableSupport(name, this)
                   {UserLabel = userLabel, DoRules = doRules, DoVerifications = doVerifications, DoConsequences = doConsequences};
        }

        /// <summary>
        /// Name is also the value passed to HandleUIActionResponse in ExecuteALMAction.
        /// </summary>
        public override string Name
        {
            get { return "Component"; }
        }

        public override String Label
        {
            get { return "Component"; }
        }

        public override string RulesetEntityType
        {
            get { return "Component"; }
        }

        /// <summary>
        /// ThreadStatic gives each thread its own copy, shared by all instances on that thread. On
        /// a thread where SetSystemEntitySupport was never called the value is null.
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

        /// <summary>
        /// Writes the static field, so it changes the support for every ComponentRulesetEntity on
        /// the current thread, not just this instance.
        /// </summary>
        public override void SetSystemEntitySupport(ISystemEntitySupport systemEntitySupport)
        {
            ComponentRulesetEntity.systemEntitySupport = systemEntitySupport;
        }

        /// <summary>
        /// Only the first action whose name matches exactly (case-sensitive) is considered. If its
        /// rules fail, false is returned without running verifications or consequences. No match
        /// also gives false.
        /// </summary>
        public override bool ExecuteAction(string actionName)
        {
            foreach (IAction action in ActionList)
                if (action.Name.Equals(actionName))
                {
                    if (action.CheckRules())
                    {
                        action.ExecuteVerifications();
                        action.ExecuteConsequences();

                        // Posting prefers a selected Component; a ComponentFolder is posted only
                        // when no Component is selected. If neither is selected, nothing is posted
                        // but true is still returned.
                        if (SystemEntitySupport.IsEntitySelected("Component"))
                        {
                            SystemEntitySupport.Post("Component",false);
                        }
                        else if (SystemEntitySupport.IsEntitySelected("ComponentFolder"))
                        {
                            SystemEntitySupport.Post("ComponentFolder",false);
                        }

                        return true;
                    }
                    else
                        return false;
                }

            return false;
        }

        #region ALM embedded Members (QcActions, ExecuteALMAction)

        public override IQcActions QcActions { get; set; }

        public override bool ExecuteALMAction(String entityType, string qcActionName)
        {
            // With Shift and Control held, the action name and entity type are shown. The keys are
            // read again after the message box closes, and the name is copied to the clipboard
            // only if both are still down.
            if ((Control.ModifierKeys & Keys.Shift) == Keys.Shift && (Control.ModifierKeys & Keys.Control) == Keys.Control)
            {
                MessageBox.Show("Running Action <" + qcActionName +"> in " +entityType.ToString());
                if ((Control.ModifierKeys & Keys.Shift) == Keys.Shift &&
                    (Control.ModifierKeys & Keys.Control) == Keys.Control)
                {
                    Clipboard.SetText(qcActionName);
                }
            }
            // Capturing the lock state before running lets the later checks react only to a lock
            // taken during this call, not one that already existed.
            bool wasLocked = SystemEntitySupport.IsLocked();
            // The loop ends only through a return or a throw. A CONTINUE response runs the whole
            // action again from the top.
            while (true)
                {
                    ((IComponentSystemEntitySupport)systemEntitySupport).DontRunALMDefaultBehavior = false;
                    try
                    {
                        // The action name is exposed to the ruleset as a local variable for the
                        // duration of the action.
                        RulesetContext.SetVariable("ActionName", qcActionName, RulesetVarType.Local);
                        QcActions.ExecuteAction(qcActionName);
                        RulesetContext.RemoveVariable("ActionName", RulesetVarType.Local);

                        // DontRunALMDefaultBehavior is reset to false at the top of each pass, so
                        // true is returned unless the action set it during this pass.
                        return !((IComponentSystemEntitySupport)systemEntitySupport).DontRunALMDefaultBehavior;
                    }
                    catch (UIActionResponseException uiare)
                    {
                        // The system support maps the thrown UI response to TRUE, FALSE or
                        // CONTINUE, using this entity's Name.
                        switch (((IComponentSystemEntitySupport)systemEntitySupport).ALMSystemSupport.HandleUIActionResponse(uiare, Name))
                        {
                            case HandleUIActionResult.TRUE:
                                // On TRUE, a lock acquired during the call is released by posting
                                // the entity type the caller passed in.
                                if (!wasLocked && SystemEntitySupport.IsLocked())
                                {
                                    SystemEntitySupport.Post(entityType, false);
                                }
                                return true;
                            case HandleUIActionResult.FALSE:
                                // On FALSE, a lock acquired during the call is dropped by
                                // refreshing instead of posting, so the ruleset's changes are not
                                // saved.
                                if (!wasLocked && SystemEntitySupport.IsLocked())
                                {
                                    // All the RulesetTree exec must check isLocked in the related post on exit
                                    // We have to call the Refresh in the Cancel Case, because a changes was done in the ruleset
                                    SystemEntitySupport.Refresh();
                                }
                                return false;
                            case HandleUIActionResult.CONTINUE:
                                // This break leaves only the switch statement, so control returns
                                // to the enclosing while loop.
                                break;
                            default:
                                // Any other result is treated as invalid, and the response status
                                // is included in the message.
                                throw new InvalidOperationException("Bad UIActionResponseExceptionType (" +
                                                                    uiare.UIActionResponse.Status + ")", uiare);
                        }
                    }
                    catch
                    {
                        // For any other exception, a lock taken during the call is released by
                        // refreshing. The bare throw then rethrows with the original stack trace.
                        if (!wasLocked && SystemEntitySupport.IsLocked())
                        {
                            SystemEntitySupport.Refresh();
                        }
                        throw;
                    }
                }
        }
 
        #endregion

        #region Persist Support

        public override void DoLoadXML(XElement passEl)
        {
            base.DoLoadXML(passEl);
            // Because Elements is filtered to qcActions, the switch only ever sees that name. Each
            // matching child is loaded into the same QcActions in document order.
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

        public override void DoSaveXML(XmlWriter writer, bool excludeUID)
        {
            // The base content is written first and the QcActions content after it.
            base.DoSaveXML(writer, excludeUID);
            QcActions.DoSaveXML(writer, excludeUID);
       }
 
        #endregion

        #region Diff Support

        /// <summary>
        /// Starts true, so an entity that has never been compared reports itself as different.
        /// </summary>
        private bool isDiff = true;

        private ComponentRulesetEntity compareObject = null;

        public override void DoCompare(object passedCompare, bool recursive = true)
        {
            // A null argument reuses the last compared object. If there is none, the entity is
            // marked different and the method returns without throwing.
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
            if (passedCompare is ComponentRulesetEntity)
            {
                isDiff = true;
                ComponentRulesetEntity compare = (ComponentRulesetEntity) passedCompare;
                compareObject = compare;
                // Entities are paired by UID; comparing two with different UIDs is an error rather
                // than a difference.
                if (!compare.UID.Equals(UID))
                    throw new CantCompareRulesetsException("UID's of ComponentRulesetEntity's don't match");
                // Equal hashes clear isDiff on this side only. Unequal hashes mark both sides as
                // different.
                if (!compare.DiffHash.Equals(DiffHash))
                {
                    isDiff = true;
                    compare.isDiff = true;
                }
                else
                {
                    isDiff = false;
                }

                // Children, meaning QcActions and the base members, are compared only when
                // recursive is true.
                if (recursive)
                {
                    QcActions.DoCompare(compare.QcActions, recursive);
                    HelpBaseCompare(compare, recursive);
                }

            }
            else
            {
                throw new CantCompareRulesetsException("Trying to compare ComponentRulesetEntity to non-ComponentRulesetEntity");
            }
        }

        public override void GenerateDiffHash(bool recursive)
        {
            // The base hash is generated first; QcActions gets its own hash only in recursive
            // mode.
            base.GenerateDiffHash(recursive);
            if (recursive)
            {
                QcActions.GenerateDiffHash(recursive);
            }
        }

        public override bool IsDiff
        {
            get { return isDiff; }
        }

        public override DiffType GetDiffType()
        {
            // An entity with no compare object counts as different even if isDiff is false. This
            // happens, for example, after ClearCompareObject, which leaves isDiff unchanged.
            if (IsDiff || !HasCompareObject())
                return DiffType.DIFFERENT;
            // CHILD_DIFF is reported only after this entity's own hash has matched.
            if (base.GetDiffType() != DiffType.SAME)
                return DiffType.CHILD_DIFF;
            // QcActions is checked after the base children, and either one differing yields
            // CHILD_DIFF.
            if (QcActions.GetDiffType() != DiffType.SAME)
                return DiffType.CHILD_DIFF;
            return DiffType.SAME;
        }
        public override IDiff CompareObject
        {
            get { return compareObject; }
        }

        public override bool HasCompareObject()
        {
            return compareObject != null;
        }

        public override void ClearCompareObject()
        {
            // The comparison is cleared at this level, in the base members and in QcActions, so a
            // later DoCompare(null) call has no object to fall back on.
            compareObject = null;
            base.ClearCompareObject();
            QcActions.ClearCompareObject();
        }
        #endregion

    }
}
