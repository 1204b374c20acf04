/*
 * Implements the ruleset entity for ALM resources and resource folders. The constructor registers
 * the executable supports for their lifecycle events. ExecuteAction and ExecuteALMAction run named
 * actions through a system entity support held per thread and post, refresh or retry around them.
 * QcActions is carried through XML load and save, hash generation and comparison.
 * SetSystemEntitySupport must run on the calling thread before either execute method, and both
 * sides need GenerateDiffHash before DoCompare gives a meaningful answer.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using Telsatra.AgiliProve.Core.API;
using Telsatra.AgiliProve.Core.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using System.Windows.Forms;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;

namespace Telsatra.AgiliProve.ALM.API.Ruleset
{
    public class ResourceRulesetEntity : AbstractALMRulesetEntity
    {
        #region Constructors
        /// <summary>
        /// Each thread has its own copy, shared by every ResourceRulesetEntity on that thread; it
        /// stays null on a thread until SetSystemEntitySupport is called there.
        /// </summary>
        [ThreadStatic]
        private static ISystemEntitySupport systemEntitySupport;

        public ResourceRulesetEntity(IRulesetContext rulesetContext)
            : base()
        {
            InitAbstract(rulesetContext);

            FieldMapping.CanAddFields = true;

            // Load, save, hashing and comparison all delegate to this object, so it has to exist
            // before any of them run.
            QcActions = new QcActions(this);

            // The three flags set DoRules, DoVerifications and DoConsequences in that order; only
            // the CanPost and CanDelete events turn verifications on, and none of them enables
            // rules.
            AddExecutableSupport(GetExecutableSupport("ResourceNew", "[Resource New]", false, false, true));
            AddExecutableSupport(GetExecutableSupport("ResourceMoveTo", "[Resource MoveTo]", false, false, true));
            AddExecutableSupport(GetExecutableSupport("ResourceCanPost", "[Resource CanPost]", false, true, true));
            AddExecutableSupport(GetExecutableSupport("ResourceCanDelete", "[Resource CanDelete]", false, true, true));
            AddExecutableSupport(GetExecutableSupport("ResourceAfterPost", "[Resource AfterPost]", false, false, true));
            AddExecutableSupport(GetExecutableSupport("ResourceDialog", "[Dialog]", false, false, true));
            AddExecutableSupport(GetExecutableSupport("ResourceEnterModule", "[EnterModule]", false, false, true));
            AddExecutableSupport(GetExecutableSupport("ResourceExitModule", "[ExitModule]", false, false, true));

            AddExecutableSupport(GetExecutableSupport("ResourceFolderNew", "[Resource Folder New]", false, false, true));
            AddExecutableSupport(GetExecutableSupport("ResourceFolderMoveTo", "[Resource Folder MoveTo]", false, false, true));
            AddExecutableSupport(GetExecutableSupport("ResourceFolderCanPost", "[Resource Folder CanPost]", false, true, true));
            AddExecutableSupport(GetExecutableSupport("ResourceFolderCanDelete", "[Resource Folder CanDelete]", false, true, true));
            AddExecutableSupport(GetExecutableSupport("ResourceFolderAfterPost", "[Resource Folder AfterPost]", false, false, true));
        }

        /// <summary>
        /// Builds and configures the support but does not register it; the caller passes the result
        /// to AddExecutableSupport.
        /// </summary>
        private ExecutableSupport GetExecutableSupport(string name, string userLabel, bool doRules, bool doVerifications, bool doConsequences)
        {
            ExecutableSupport exe = new ExecutableSupport(name, this);
            exe.UserLabel = userLabel;
            exe.DoRules = doRules;
            exe.DoVerifications = doVerifications;
            exe.DoConsequences = doConsequences;

            return exe;
        }
        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public override string Name
        {
            get
            {
                return @"Resource";
            }
        }

        /// <summary>
        /// Gets the label.
        /// </summary>
        /// <value>
        /// The label.
        /// </value>
        public override string Label
        {
            get { return "Resource"; }
        }

        /// <summary>
        /// Gets the type of the ruleset entity.
        /// </summary>
        /// <value>
        /// The type of the ruleset entity.
        /// </value>
        public override string RulesetEntityType
        {
            get { return "Resource"; }
        }

        #endregion
        #region IEntity methods

        /// <summary>
        /// Gets the system entity support.
        /// </summary>
        /// <value>
        /// The system entity support.
        /// </value>
        public override ISystemEntitySupport SystemEntitySupport
        {
            get { return systemEntitySupport; }
        }

        /// <summary>
        /// Sets the system entity support.
        /// </summary>
        /// <param name="systemEntitySupport">The system entity support.</param>
        public override void SetSystemEntitySupport(ISystemEntitySupport systemEntitySupport)
        {
            ResourceRulesetEntity.systemEntitySupport = systemEntitySupport;
        }


        /// <summary>
        /// Executes the action.
        /// </summary>
        /// <param name="actionName">Name of the action.</param>
        /// <returns></returns>
        public override bool ExecuteAction(string actionName)
        {
            // Only the first action whose name matches exactly (case-sensitive Equals) is run; if
            // no name matches, the method returns false.
            foreach (IAction act in ActionList)
            {
                if (act.Name.Equals(actionName))
                {
                    // When the rules fail, verifications and consequences are skipped and false is
                    // returned at once.
                    if (act.CheckRules())
                    {
                        act.ExecuteVerifications();
                        act.ExecuteConsequences();
                        // A selected Resource is posted in preference to a selected
                        // ResourceFolder; true is still returned when neither is selected.
                        if (this.SystemEntitySupport.IsEntitySelected("Resource"))
                        {
                            SystemEntitySupport.Post("Resource", false);
                        }
                        else
                        {
                            if (this.SystemEntitySupport.IsEntitySelected("ResourceFolder"))
                            {
                                SystemEntitySupport.Post("ResourceFolder", false);
                            }
                        }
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

        public override IQcActions QcActions
        {
            get;
            set;
        }

        public override bool ExecuteALMAction(string entityType, string qcActionName)
        {
            // With Shift and Ctrl held, a message box shows the action name and entity type; the
            // keys are read again after the modal box closes, and the name is copied to the
            // clipboard only if they are still held.
            if ((Control.ModifierKeys & (Keys.Shift | Keys.Control)) == (Keys.Shift | Keys.Control))
            {
                MessageBox.Show("Running Action <" + qcActionName + "> in " + entityType.ToString());
                if ((Control.ModifierKeys & (Keys.Shift | Keys.Control)) == (Keys.Shift | Keys.Control))
                {
                    Clipboard.SetText(qcActionName);
                }
            }
            // The lock state is captured before the action runs, so the later Post or Refresh
            // happens only when this call took the lock (unlocked before, locked now).
            bool isLocked = this.SystemEntitySupport.IsLocked();
            bool result;
            // Loops only when the UI response handler asks for CONTINUE; every other outcome
            // returns, breaks or rethrows.
            do
            {
                // The thread-static field is cast through both interfaces, so a support that does
                // not implement them throws InvalidCastException here.
                IALMSystemEntitySupport ALMSystemEntitySupport = (IALMSystemEntitySupport)(IResourceSystemEntitySupport)systemEntitySupport;
                // The flag is reset on every pass so that a retried action starts clean; an action
                // sets it to suppress the ALM default behaviour.
                ALMSystemEntitySupport.DontRunALMDefaultBehavior = false;
                try
                {
                    // ActionName is set as a local variable while the action runs, so rules can
                    // read which ALM action fired.
                    RulesetContext.SetVariable("ActionName", qcActionName, Core.API.Enums.RulesetVarType.Local);
                    this.QcActions.ExecuteAction(qcActionName);
                    RulesetContext.RemoveVariable("ActionName", Core.API.Enums.RulesetVarType.Local);
                    // True tells the caller to let ALM run its default behaviour; for example, an
                    // action that set DontRunALMDefaultBehavior yields false.
                    result = !ALMSystemEntitySupport.DontRunALMDefaultBehavior;
                    break;
                }
                catch (Core.API.Exceptions.UIActionResponseException e)
                {
                    // TRUE posts the changes when this call took the lock and returns true. FALSE
                    // refreshes to discard them and returns false. CONTINUE reruns the action from
                    // the top, and any other value throws.
                    switch(ALMSystemEntitySupport.ALMSystemSupport.HandleUIActionResponse(e, Name))
                    {
                        case   Core.API.Enums.HandleUIActionResult.TRUE:
                            if(!isLocked && this.SystemEntitySupport.IsLocked())
                            {
                                this.SystemEntitySupport.Post(entityType, false);
                            }
                            return true;
                        case  Core.API.Enums.HandleUIActionResult.FALSE:
                            if (!isLocked && this.SystemEntitySupport.IsLocked())
                            {
                                this.SystemEntitySupport.Refresh();
                            }
                            return false;
                        case Core.API.Enums.HandleUIActionResult.CONTINUE:
                            // This break leaves only the switch, so the do loop starts another
                            // pass.
                            break;  
                        default:
                            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + e.UIActionResponse.Status.ToString() + ")", e);
                    }
                }
                catch (Exception)
                {
                    // On any other exception, a lock taken by this call is released by refreshing,
                    // and the original exception is rethrown with its stack intact.
                    if (!isLocked && this.SystemEntitySupport.IsLocked())
                    {
                        this.SystemEntitySupport.Refresh();
                    }
                    throw;
                }
             }while(true);
            // Reached only through the break in the try block, which is the only place result is
            // assigned.
            return result;
        }

        #endregion

        #region Save & Load
        /// <summary>
        /// The base content loads first. Every child named qcActions is then loaded in document
        /// order into the same QcActions, and the switch always matches because Elements already
        /// filters by that name.
        /// </summary>
        public override void DoLoadXML(XElement passEl)
        {
            base.DoLoadXML(passEl);
            foreach (XElement el in passEl.Elements("qcActions"))
            {
                switch (el.Name.LocalName)
                {
                    case "qcActions" :
                        QcActions.DoLoadXML(el);
                        break;
                }
                
            }
        }

        /// <summary>
        /// Writes in the same order that DoLoadXML reads: the base content first, then QcActions.
        /// </summary>
        public override void DoSaveXML(XmlWriter writer, bool excludeUID)
        {
            base.DoSaveXML(writer, excludeUID);
            QcActions.DoSaveXML(writer, excludeUID);
        }
        #endregion

        #region IDiff Methods

        /// <summary>
        /// Starts true so that an entity never compared reports a difference; compareObject keeps
        /// the last entity it was compared with.
        /// </summary>
        private bool isDiff = true;
        private ResourceRulesetEntity compareObject = null;

        /// <summary>
        /// A null argument reuses the previous compareObject, or marks this entity different when
        /// there is none. A mismatched UID throws after compareObject has already been stored.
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
            if (passedCompare is ResourceRulesetEntity)
            {
                isDiff = true;

                ResourceRulesetEntity myCompare = (ResourceRulesetEntity)passedCompare;
                compareObject = myCompare;
                if (!myCompare.UID.Equals(this.UID))
                    throw new Core.API.Exceptions.CantCompareRulesetsException("UID's of ResourceRulesetEntity's don't match");
                // A hash mismatch marks both sides as different, but a match clears only this
                // side's flag.
                if (!myCompare.DiffHash.Equals(this.DiffHash))
                {
                    isDiff = true;
                    myCompare.isDiff = true;
                }
                else
                    isDiff = false;
                if (recursive)
                {
                    QcActions.DoCompare(myCompare.QcActions, recursive);
                    // Recursive comparison covers QcActions and the base class members, whose
                    // results GetDiffType reads.
                    HelpBaseCompare(myCompare, recursive);  //Need to call my base class diff code
                }
            }
            else
                throw new Core.API.Exceptions.CantCompareRulesetsException("Trying to compare ResourceRulesetEntity to non-ResourceRulesetEntity");
        }

        public override void GenerateDiffHash(bool recursive)
        {
            // DoCompare compares DiffHash values, so both entities must run this before being
            // compared.
            base.GenerateDiffHash(recursive); // generates this objects DiffHash
            if (recursive)
            {
                QcActions.GenerateDiffHash(recursive);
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
        /// Checks run in priority order. Own difference or no compare object gives DIFFERENT, a
        /// differing base child or QcActions gives CHILD_DIFF, and otherwise SAME; for example,
        /// equal hashes with changed qcActions give CHILD_DIFF.
        /// </summary>
        public override Core.API.Enums.DiffType GetDiffType()
        {
            if (this.IsDiff || !this.HasCompareObject())
            {
                return Core.API.Enums.DiffType.DIFFERENT;
            }

            if (base.GetDiffType() != Core.API.Enums.DiffType.SAME)
            {
                return Core.API.Enums.DiffType.CHILD_DIFF;
            }

            if (this.QcActions.GetDiffType() != Core.API.Enums.DiffType.SAME)
            {
                return Core.API.Enums.DiffType.CHILD_DIFF;
            }
           
            return Core.API.Enums.DiffType.SAME;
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
        /// isDiff is left unchanged, but GetDiffType returns DIFFERENT afterwards because
        /// HasCompareObject is false.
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
