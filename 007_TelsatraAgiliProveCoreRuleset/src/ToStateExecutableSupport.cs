/*
 * Evaluates, executes, saves and diffs one state transition, which is made of rules,
 * verifications, consequences and post-consequences. CheckRules picks the first passing rule and
 * stores it in LastRule. DoConsequences_PreCommit resets and sets LastRule; DoConsequences_Commit
 * and DoConsequences_PostCommit throw without it and act only when its Allow is true, so the three
 * phases must be called in that order. DoLoadXML and DoSaveXML move the four child lists through
 * PersistHelper. GenerateDiffHash, DoCompare and GetDiffType match children by UID against another
 * instance, which is kept in compareObject.
 */
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Helpers;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Telsatra.AgiliProve.Core.Ruleset
{
    [AnalyzeLogging]
    public class ToStateExecutableSupport : IToStateExecutableSupport, IPersist, IDiff
    {
        private static log4net.ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

        /// <summary>
        /// The rule that decided the last CheckRules call. It is null after a reset when no rule
        /// has passed since, or after a failed pre-commit.
        /// </summary>
        private IRule LastRule = null;
        /// <summary>
        /// Holds "line : position" of the XML element this object was loaded from; it stays null
        /// for objects built in code.
        /// </summary>
        private string fileLine;

        /// <summary>
        /// The instance last given to DoCompare, reused when DoCompare gets null, and cleared by
        /// ClearCompareObject.
        /// </summary>
        private ToStateExecutableSupport compareObject;

        public List<IRule> Rules { get; set; }
        public List<IVerification> Verifications { get; set; }
        public List<IConsequence> Consequences { get; set; }
        public IRulesetEntity RulesetEntity { get; set; }
        public List<IConsequence> PostConsequences { get; set; }

        public ToStateExecutableSupport()
        {
            _logger.Trace($"<constructor>ToStateExecutableSupport::");
            Rules = new List<IRule>();
            Verifications = new List<IVerification>();
            Consequences = new List<IConsequence>();
            PostConsequences = new List<IConsequence>();
            // A fresh UID for objects built in code; DoLoadXML replaces it with the UID read from
            // the XML.
            UID = DiffHelper.NewUID();
        }


        /// <summary>
        /// Rules are tried in list order and the first whose CheckPass is true decides, so later
        /// rules are not evaluated. Example: A fails, B passes with Allow false, C passes with
        /// Allow true gives false, and LastRule becomes B. With no passing rule, or an empty list,
        /// defaultValue is returned and LastRule is left as it was.
        /// </summary>
        public bool CheckRules(bool defaultValue)
        {
            _logger.Trace($"CheckRules::defaultValue({defaultValue.LogParam()})");
            foreach (var rule in Rules)
            {
                if (rule.CheckPass())
                {
                    LastRule = rule;
                    return rule.Allow;
                }
            }

            return defaultValue;
        }

        public void ExecuteVerifications()
        {
            _logger.Trace($"ExecuteVerifications::");
            // Runs in list order; an exception from one verification stops the rest and
            // propagates.
            foreach (var verification in Verifications)
            {
                verification.DoVerification();
            }
        }

        public void DoConsequences_PreCommit()
        {
            _logger.Trace($"DoConsequences_PreCommit::");
            // Clearing first keeps a LastRule from an earlier run from letting Commit go ahead
            // when no rule passes now.
            this.LastRule = null;
            // Because the default is false, the transition is refused both when no rule passes and
            // when the first passing rule denies it. In the second case LastRule still holds that
            // denying rule.
            if (this.CheckRules(false))
            {

                try
                {
                    this.DoPreCommitList(this.Consequences);
                }
                catch (Exception)
                {
                    // After a failed pre-commit, the consequences before the failing one have
                    // already been rolled back. Clearing LastRule makes a later Commit or
                    // PostCommit throw instead of committing them.
                    this.LastRule = null;
                    throw;
                }
            }
            else
            {
                throw new InvalidOperationException("Transition rules failed before PreCommit.");
            }
        }

        public void DoConsequences_Commit()
        {
            _logger.Trace($"DoConsequences_Commit::");
            // Enforces the call order: Commit is only valid after a pre-commit that found a
            // passing rule.
            if (this.LastRule == null)
            {
                InvalidOperationException ex = new InvalidOperationException("Last Rule not set to allow commit.");
                _logger.Error(ex.Message, ex);
                throw ex;
            }

            // After a successful pre-commit this holds, because CheckRules returned this rule's
            // Allow. If it is false, commit does nothing.
            if (this.LastRule.Allow)
            {
                this.DoCommit(this.Consequences);
            }

        }

        /// <summary>
        /// Post-commits the main consequences, then optionally runs the full three-phase cycle on
        /// PostConsequences. LastRule is not cleared afterwards, so a second call repeats the work.
        /// </summary>
        public void DoConsequences_PostCommit(bool doPostConsequences)
        {
            _logger.Trace($"DoConsequences_PostCommit::doPostConsequences({doPostConsequences.LogParam()})");
            if (this.LastRule == null)
            {
                InvalidOperationException ex = new InvalidOperationException("Last Rule not set to allow PostCommit.");
                _logger.Error(ex.Message, ex);
                throw ex;
            }

            if (this.LastRule.Allow)
            {
                this.DoPostCommit(this.Consequences);
                if (doPostConsequences)
                {
                    this.DoPostConsequences();
                }

            }
        }

        /// <summary>
        /// All three phases run back to back here. If a post-consequence fails in pre-commit, the
        /// earlier ones are rolled back and the exception leaves DoConsequences_PostCommit after
        /// the main consequences were already post-committed.
        /// </summary>
        private void DoPostConsequences()
        {
            _logger.Trace($"DoPostConsequences::");
            this.DoPreCommitList(this.PostConsequences);
            this.DoCommit(this.PostConsequences);
            this.DoPostCommit(this.PostConsequences);
        }

        /// <summary>
        /// An index loop is used so that a failure at position i can roll back only items 0 to i-1.
        /// The failing item itself is not rolled back. Example: a failure at index 2 rolls back
        /// items 0 and 1, then rethrows. An exception inside a rollback replaces the original one
        /// and skips the remaining rollbacks.
        /// </summary>
        private void DoPreCommitList(List<IConsequence> lst)
        {
            _logger.Trace($"DoPreCommitList::lst({lst.LogParam()})");
            for (var i = 0; i < lst.Count; i++)
            {
                IConsequence consequence = lst[i];
                try
                {
                    consequence.DoPreCommit();
                }
                catch (Exception)
                {
                    for (var x = 0; x < i; x++)
                    {
                        lst[x].DoRollback();
                    }
                    throw;
                }
            }

        }

        /// <summary>
        /// Has no rollback; an exception stops the remaining post-commits and propagates.
        /// </summary>
        private void DoPostCommit(List<IConsequence> lst)
        {
            _logger.Trace($"DoPostCommit::lst({lst.LogParam()})");
            foreach (IConsequence consequence in lst)
            {
                consequence.DoPostCommit();
            }
        }

        /// <summary>
        /// Commits each consequence in list order with no rollback on failure.
        /// </summary>
        private void DoCommit(List<IConsequence> lst)
        {
            _logger.Trace($"DoCommit::lst({lst.LogParam()})");
            foreach (IConsequence consequence in lst)
            {
                consequence.DoCommit();
            }
        }

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public void DoLoadXML(XElement passEl)
        {
            _logger.Trace($"DoLoadXML::passEl({passEl.LogParam()})");
            IXmlLineInfo passInfo = passEl;
            fileLine = string.Format("{0} : {1}", passInfo.LineNumber, passInfo.LinePosition);
            UID = DiffHelper.GetUIDFromXml(passEl, this);
            foreach (var el in passEl.Elements())
            {
                switch (el.Name.LocalName)
                {
                    case "rules":
                        PersistHelper.LoadRules(el, Rules, RulesetEntity);
                        break;
                    case "verifications":
                        PersistHelper.LoadVerifications(el, Verifications, RulesetEntity);
                        break;
                    case "consequences":
                        PersistHelper.LoadConsequences(el, Consequences, RulesetEntity);
                        break;
                    case "postConsequences":
                        PersistHelper.LoadConsequences(el, PostConsequences, RulesetEntity);
                        break;
                }
            }
        }

        /// <summary>
        /// Gives the source position recorded by DoLoadXML, for use in messages about this
        /// transition.
        /// </summary>
        public string FileLine
        {
            get => fileLine;
            private set => fileLine = value;
        }

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public void DoSaveXML(XmlWriter writer, bool excludeUID)
        {
            _logger.Trace($"DoSaveXML::writer({writer.LogParam()})  excludeUID({excludeUID.LogParam()})");
            // Empty lists write no element, which DoLoadXML accepts because each section is
            // optional.
            if (Rules.Count > 0)
            {
                PersistHelper.SaveRules(writer, Rules, excludeUID);
            }
            if (Verifications.Count > 0)
            {
                PersistHelper.SaveVerifications(writer, Verifications, excludeUID);
            }
            if (Consequences.Count > 0)
            {
                PersistHelper.SaveConsequences(writer, Consequences, excludeUID, "consequences");
            }
            if (PostConsequences.Count > 0)
            {
                PersistHelper.SaveConsequences(writer, PostConsequences, excludeUID, "postConsequences");
            }
        }

        /// <summary>
        /// Both objects need a DiffHash from GenerateDiffHash before this runs, since the other
        /// object's hash is dereferenced. Passing null re-compares against the stored
        /// compareObject; if there is none, this object is just marked different.
        /// </summary>
        public void DoCompare(object passedCompare, bool recursive = true)
        {
            _logger.Trace($"DoCompare::passedCompare({passedCompare.LogParam()})  recursive({recursive.LogParam()})");
            if (passedCompare == null)
            {
                if (compareObject != null)
                {
                    passedCompare = compareObject;
                }
                else
                {
                    IsDiff = true;
                    return;
                }
            }
            if (passedCompare is ToStateExecutableSupport)
            {
                // This provisional true is overwritten by the hash comparison just below. A
                // mismatch marks both sides different.
                IsDiff = true;
                var compare = (ToStateExecutableSupport)passedCompare;
                compareObject = compare;
                if (!compare.DiffHash.Equals(DiffHash))
                {
                    IsDiff = true;
                    compare.IsDiff = true;
                }
                else
                {
                    IsDiff = false;
                }

                if (recursive)
                {
                    // Children are looked up by UID in this object only. A child that exists only
                    // in the other object is not found here, but it still changes that object's
                    // UID-based hash. Each matched pair is compared recursively.
                    foreach (var rule in Rules)
                    {
                        var ex = compare.Rules.FirstOrDefault(m => m.UID.Equals(rule.UID));
                        if (ex != null)
                        {
                            rule.DoCompare(ex, recursive);
                        }
                        else
                        {
                            IsDiff = true;
                        }
                    }
                    foreach (var ver in Verifications)
                    {
                        var ex = compare.Verifications.FirstOrDefault(m => m.UID.Equals(ver.UID));
                        if (ex != null)
                        {
                            ver.DoCompare(ex, recursive);
                        }
                        else
                        {
                            IsDiff = true;
                        }
                    }
                    foreach (var consequence in Consequences)
                    {
                        var ex = compare.Consequences.FirstOrDefault(m => m.UID.Equals(consequence.UID));
                        if (ex != null)
                        {
                            consequence.DoCompare(ex, recursive);
                        }
                        else
                        {
                            IsDiff = true;
                        }
                    }
                    foreach (var consequence in PostConsequences)
                    {
                        var ex = compare.PostConsequences.FirstOrDefault(m => m.UID.Equals(consequence.UID));
                        if (ex != null)
                        {
                            consequence.DoCompare(ex, recursive);
                        }
                        else
                        {
                            IsDiff = true;
                        }
                    }
                }
            }
            else
            {
                throw new CantCompareRulesetsException("Trying to compare ToStateExecutableSupport to non-ToStateExecutableSupport object");
            }
        }

        public string DiffHash { get; private set; }

        /// <summary>
        /// The hash covers only the UIDs of the direct children in list order. Adding, removing or
        /// reordering children changes it, but an edit inside a child shows up only in that child's
        /// own hash, which is built when recursive is true.
        /// </summary>
        public void GenerateDiffHash(bool recursive)
        {
            _logger.Trace($"GenerateDiffHash::recursive({recursive.LogParam()})");
            var sb = new System.Text.StringBuilder("");
            foreach (var rule in Rules)
            {
                sb.Append(rule.UID);
                if (recursive)
                {
                    rule.GenerateDiffHash(recursive);
                }
            }
            foreach (var ver in Verifications)
            {
                sb.Append(ver.UID);
                if (recursive)
                {
                    ver.GenerateDiffHash(recursive);
                }
            }
            foreach (var cons in Consequences)
            {
                sb.Append(cons.UID);
                if (recursive)
                {
                    cons.GenerateDiffHash(recursive);
                }
            }
            foreach (var postCons in PostConsequences)
            {
                sb.Append(postCons.UID);
                if (recursive)
                {
                    postCons.GenerateDiffHash(recursive);
                }
            }
            DiffHash = DiffHelper.InitHash(sb);
        }


        public string UID { get; private set; }
        public bool IsDiff { get; private set; }

        /// <summary>
        /// Returns DIFFERENT if this object differs or was never compared. Otherwise it returns
        /// CHILD_DIFF at the first child that is not SAME, scanning rules, verifications,
        /// consequences and then post-consequences. If neither applies, it returns SAME.
        /// </summary>
        public virtual DiffType GetDiffType()
        {
            _logger.Trace($"GetDiffType::");
            DiffType workingType = DiffType.SAME;

            if (IsDiff || !HasCompareObject())
            {
                workingType = DiffType.DIFFERENT;
                return workingType;
            }
            foreach (var rule in Rules)
            {
                if (rule.GetDiffType() != DiffType.SAME)
                {
                    workingType = DiffType.CHILD_DIFF;
                    return workingType;
                }
            }
            foreach (var ver in Verifications)
            {
                if (ver.GetDiffType() != DiffType.SAME)
                {
                    workingType = DiffType.CHILD_DIFF;
                    return workingType;
                }
            }

            foreach (var cons in Consequences)
            {
                if (cons.GetDiffType() != DiffType.SAME)
                {
                    workingType = DiffType.CHILD_DIFF;
                    return workingType;
                }
            }
            foreach (var cons in PostConsequences)
            {
                if (cons.GetDiffType() != DiffType.SAME)
                {
                    workingType = DiffType.CHILD_DIFF;
                    return workingType;
                }
            }
            
            return workingType;
        }
        public virtual IDiff CompareObject => compareObject;

        /// <summary>
        /// Tells whether DoCompare has stored a comparison target since the last clear.
        /// </summary>
        public bool HasCompareObject()
        {
            _logger.Trace($"HasCompareObject::");
            return compareObject != null;
        }

        /// <summary>
        /// After this call HasCompareObject is false, so GetDiffType reports DIFFERENT until
        /// DoCompare runs again. IsDiff keeps its last value.
        /// </summary>
        public void ClearCompareObject()
        {
            _logger.Trace($"ClearCompareObject::");
            compareObject = null;
            foreach (var item in Rules)
            {
                item.ClearCompareObject();
            }
            foreach (var item in Verifications)
            {
                item.ClearCompareObject();
            }
            foreach (var item in Consequences)
            {
                item.ClearCompareObject();
            }
        }
    }
}
