/*
 * Extends the core ruleset entity with a list of approver views and with QC action members left to
 * subclasses, and carries the views through XML load and save, comparison, diff hashing and
 * documentation output. The list starts null, is created empty by InitAbstract and is replaced
 * when DoLoadXML meets an approversView element. AddApproverView also registers each view as a
 * state-name listener on this entity and as a tag listener on the context's tag lists, and
 * RemoveApproverView undoes both. HelpBaseCompare, GenerateDiffHash and ClearCompareObject call
 * the base class first and then visit the views, and GetDiffType rolls view results into
 * CHILD_DIFF.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.Listeners;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Helpers;
using Telsatra.AgiliProve.ALM.Data.Interfaces;


namespace Telsatra.AgiliProve.ALM.API.Ruleset
{
    public abstract class AbstractALMRulesetEntity : Core.Ruleset.AbstractRulesetEntity, IAlmRulesetEntity
    {
        /// <summary>
        /// One logger is shared by all instances, named by the full name of the declaring type
        /// found through reflection.
        /// </summary>
        private static log4net.ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

        protected AbstractALMRulesetEntity()
        {
        }

        #region Initialize

        /// <summary>
        /// Base initialisation runs before the list is created; AddApproverView and the other view
        /// methods dereference approverViews, so they throw NullReferenceException until this, or a
        /// DoLoadXML that finds an approversView element, has run.
        /// </summary>
        protected override void InitAbstract(IRulesetContext rulesetContext)
        {
            base.InitAbstract(rulesetContext);
            this.approverViews = new List<IApproverView>();
        }

        #endregion

        #region Load/Save XML

        public override void DoLoadXML(XElement xmlElement)
        {
            base.DoLoadXML(xmlElement);
            // Elements filters on the unqualified name, so only direct children called
            // approversView without a namespace are seen, and the switch below always matches.
            IEnumerable<XElement> elTmp = xmlElement.Elements("approversView");
            foreach (XElement elx in elTmp)
            {
                switch (elx.Name.LocalName)
                {
                    case "approversView":
                        // Each approversView element starts a fresh list, so with several such
                        // elements only the views of the last one remain in approverViews.
                        this.approverViews = new List<IApproverView>();
                        this.DoLoadXML_approverViews(elx);
                        break;
                }
            }
        }

        /// <summary>
        /// Reads only children named approverView and ignores all others; each becomes an
        /// ApproverView owned by this entity and goes through AddApproverView, so loading sets up
        /// the same listeners as adding a view by hand.
        /// </summary>
        private void DoLoadXML_approverViews(XElement el)
        {
            _logger.Trace($"DoLoadXML_approverViews::el({el.LogParam()})");

            foreach (XElement elx in el.Elements())
            {
                switch (elx.Name.LocalName)
                {
                    case "approverView":
                        ApproverView approverView = new ApproverView(this);
                        approverView.DoLoadXML(elx);
                        this.AddApproverView(approverView);
                        break;
                }
            }
        }

        /// <summary>
        /// Writes the base content, then one approversView element even when the list is empty,
        /// with each view inside it in list order; this is the shape DoLoadXML reads back. Every
        /// view must be an ApproverView, or the cast throws InvalidCastException.
        /// </summary>
        public override void DoSaveXML(XmlWriter writer, bool excludeUID)
        {
            base.DoSaveXML(writer, excludeUID);

            writer.WriteStartElement("approversView");
            foreach (IApproverView approverView in this.approverViews)
            {
                ((ApproverView) approverView).DoSaveXML(writer, excludeUID);
            }

            writer.WriteEndElement();
        }


        #endregion

        #region QC Action Support

        public abstract bool ExecuteALMAction(string entityType, string qcActionName);

        public abstract IQcActions QcActions { get; set; }

        #endregion

        #region Approvers View

        /// <summary>
        /// Public and mutable, and null until InitAbstract or DoLoadXML sets it; changing it
        /// directly skips the listener registration done by AddApproverView and RemoveApproverView.
        /// </summary>
        public List<IApproverView> approverViews = null;

        /// <summary>
        /// The view must also implement IStateNameListener and ITagListener, or a cast throws after
        /// the view is already in the list. RulesetContext and its TagLists must be set.
        /// </summary>
        public void AddApproverView(IApproverView approverView)
        {
            _logger.Trace($"AddApproverView::approverView({approverView.LogParam()})");

            this.approverViews.Add(approverView);
            this.AddStateNameListener((IStateNameListener) approverView);
            this.RulesetContext.TagLists.AddTagListener((ITagListener) approverView);
        }

        /// <summary>
        /// Reverses AddApproverView; a view that is not in the list still goes through both
        /// listener removals.
        /// </summary>
        public void RemoveApproverView(IApproverView approverView)
        {
            _logger.Trace($"RemoveApproverView::approverView({approverView.LogParam()})");

            this.approverViews.Remove(approverView);
            this.RemoveStateNameListener((IStateNameListener) approverView);
            this.RulesetContext.TagLists.RemoveTagListener((ITagListener) approverView);
        }

        /// <summary>
        /// Gathers the selection pairs of every visible view, keeps duplicates, and sorts by first
        /// string, then second: ("B","x"), ("A","z"), ("A","y") become ("A","y"), ("A","z"),
        /// ("B","x").
        /// </summary>
        public List<(string, string)> GetApproverViewNames()

        {
            _logger.Trace($"GetApproverViewNames::");

            List<(string, string)> ret = new List<(string, string)>();

            //return approverView names based on visibility
            foreach (IApproverView av in this.approverViews)
            {
                if (av.IsVisible())
                {
                    ret.AddRange(av.ApproverViewSelections());
                }
            }

            ret.Sort();

            return ret;
        }

        /// <summary>
        /// Returns the first view in list order whose IsApproverViewSelect accepts the selection,
        /// or null when none does, including when the list is empty.
        /// </summary>
        public IApproverView GetApproverView(string approvalSelection)
        {
            _logger.Trace($"GetApproverView::approvalSelection({approvalSelection.LogParam()})");

            foreach (IApproverView approverView in this.approverViews)
            {
                if (approverView.IsApproverViewSelect(approvalSelection))
                    return approverView;
            }

            return null;
        }

        #endregion

        #region Help Documentation

        /// <summary>
        /// Returns true only when a view of this entity has no view with the same UID in the
        /// compared entity; views found only in the other entity do not set it. Matched views use
        /// the caller's recursive flag, while the base call always passes true. The base call comes
        /// before the type check, so an object of another type reaches the base first and then
        /// raises CantCompareRulesetsException.
        /// </summary>
        protected override bool HelpBaseCompare(object passedCompare, bool recursive = true)
        {
            bool checksumsAreDiff = false;
            base.HelpBaseCompare(passedCompare, true);

            AbstractALMRulesetEntity ruleset;
            IApproverView approverViewComp;

            if (passedCompare is AbstractALMRulesetEntity)
            {
                ruleset = (AbstractALMRulesetEntity) passedCompare;

                foreach (IApproverView av in this.approverViews)
                {
                    // Views are paired by UID, so their order in the two lists does not matter;
                    // with duplicate UIDs the first match wins.
                    approverViewComp = ruleset.approverViews.FirstOrDefault(m => m.UID.Equals(av.UID));
                    if (approverViewComp != null)
                    {
                        av.DoCompare(approverViewComp, recursive);
                    }
                    else
                    {
                        checksumsAreDiff = true;
                    }
                }
            }
            else
            {
                throw new CantCompareRulesetsException(
                    "Trying to compare AbstractALMRulesetEntity to non-AbstractALMRulesetEntity");
            }

            return checksumsAreDiff;
        }

        /// <summary>
        /// The views get their own hashes only when recursive is true.
        /// </summary>
        public override void GenerateDiffHash(bool recursive)
        {
            base.GenerateDiffHash(recursive);

            if (recursive)
            {
                foreach (IApproverView av in this.approverViews)
                {
                    av.GenerateDiffHash(recursive);
                }
            }
        }

        public override DiffType GetDiffType()
        {
            // A difference on the entity itself, or no compared entity, is reported as DIFFERENT
            // before the views are checked.
            if (this.IsDiff || !this.HasCompareObject())
            {
                return DiffType.DIFFERENT;
            }

            foreach (IApproverView av in this.approverViews)
            {
                // Any view that differs makes the whole entity CHILD_DIFF.
                if (av.GetDiffType() != DiffType.SAME)
                    return DiffType.CHILD_DIFF;
            }

            return DiffType.SAME;
        }

        /// <summary>
        /// The views drop their compared counterparts along with the entity.
        /// </summary>
        public override void ClearCompareObject()
        {
            base.ClearCompareObject();

            foreach (IApproverView av in this.approverViews)
            {
                av.ClearCompareObject();
            }
        }

        /// <summary>
        /// Appends two sections after the base output: each QC action's name with an MD5 from
        /// SimpleDocumentationHelper, then each view's ApprovalSelection with its MD5, both
        /// indented and in list order. QcActions must not be null.
        /// </summary>
        public override void WriteDocumentation(TextWriter tw)
        {
            base.WriteDocumentation(tw);

            // write qcActions
            tw.WriteLine($"    QC Actions [{this.Name}]");
            foreach (IQcActionList qcAction in this.QcActions.ActionList)
            {
                tw.WriteLine($"         {qcAction.Name} : {SimpleDocumentationHelper.GetMd5(qcAction)}");
            }

            //write approvers view
            tw.WriteLine($"    Approvers View [{this.Name}]");
            {
                foreach (IApproverView approverView in this.approverViews)
                {
                    tw.WriteLine($"         {approverView.ApprovalSelection} : {SimpleDocumentationHelper.GetMd5(approverView)}");
                }
            }
        }
        #endregion
    }
}
