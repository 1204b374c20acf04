/*
 * Holds one named group of action names, each either an exact name or a regular expression marked
 * by a leading "~", together with the executable that runs when a requested action matches the
 * group. IsInList decides whether a name belongs to the group. Execute first performs the
 * configured pre-execute step (none, save-and-refresh, or lock) on the ruleset entity's system
 * entity, then runs the executable. The group loads from and saves to a qcActionList XML element.
 * For diffing, GenerateDiffHash must run on both sides before DoCompare, and GetDiffType reads the
 * result.
 */
using log4net;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Helpers;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace Telsatra.AgiliProve.ALM.API.Ruleset
{

    public class QcActionList : IQcActionList, IPersist, IDiff
    {
        #region Public Variables
        public const string XMLRef = "qcActionList";

        public IRulesetEntity RulesetEntity
        {
            get
            {
                return rulesetEntity;
            }
            set
            {
                rulesetEntity = value;
            }
        }
        public string Name { get; set; }
        public PreExecuteActionType PreExecuteAction { get; set; }
        public List<string> QCActionNames { get { return qcActionNames; } }
        public IExecutableSupport ExecutableSupport { get { return executableSupport; } }
        #endregion Public Variables
        #region Private Variables
        private IRulesetEntity rulesetEntity = null;
        /// <summary>
        /// Each entry is either an exact action name or "~" followed by a regular expression;
        /// DoLoadXML replaces the whole list rather than adding to it.
        /// </summary>
        public List<string> qcActionNames = new List<string>();
        private IExecutableSupport executableSupport = null;
        /// <summary>
        /// Holds "line : position" of the element this group was loaded from, and stays null for a
        /// group that was never loaded.
        /// </summary>
        private string fileLine = null;
        #endregion Private Variables

        #region Constructor
        public QcActionList(IRulesetEntity rulesetEntity)
        {
            // Refresh is the default, and it stays in force when the XML has no preExecuteAction
            // value that parses.
            PreExecuteAction = PreExecuteActionType.Refresh;
            RulesetEntity = rulesetEntity;
            executableSupport = new Core.Ruleset.ExecutableSupport("ALM", rulesetEntity);
            // A fresh UID is assigned here; DoLoadXML replaces it with the one read from the XML,
            // and DoCompare refuses to compare groups whose UIDs differ.
            UID = DiffHelper.NewUID();
        }
        #endregion Constructor
        #region IPersist
        [ExcludeFromCodeCoverage]
        public void DoLoadXML(XElement passEl)
        {
            IXmlLineInfo al = passEl;
            fileLine = $"{al.LineNumber} : {al.LinePosition}";

            Name = passEl.GetAttributeString("name");
            UID = DiffHelper.GetUIDFromXml(passEl, this);
            // If the value does not parse as a PreExecuteActionType, the previous value, normally
            // Refresh, is kept.
            if (Enum.TryParse<PreExecuteActionType>(passEl.GetAttributeString("preExecuteAction"), out PreExecuteActionType preExecuteActionType)){
                PreExecuteAction = preExecuteActionType;
            }
            // The ids attribute is split on commas with no trimming, so "A, B" yields "A" and "
            // B", and an empty string yields a single empty entry.
            qcActionNames = new List<string>(passEl.GetAttributeString("ids").Split(",".ToCharArray()));
            foreach (XElement el in passEl.Elements())
            {
                switch (el.Name.LocalName)
                {
                    case "executableSupport":
                        // The executable is rebuilt for each executableSupport child, so when
                        // several appear only the last one's settings remain.
                        executableSupport = new Core.Ruleset.ExecutableSupport("ALM", RulesetEntity);
                        ExecutableSupport.RulesetEntity = rulesetEntity;
                        ExecutableSupport.DoLoadXML(el); 
                        break;
                }
            }

        }
        public string FileLine { get { return fileLine; } private set { fileLine = value; } }
        [ExcludeFromCodeCoverage]
        public void DoSaveXML(XmlWriter writer, bool excludeUID)
        {
            writer.WriteStartElement(XMLRef);
            writer.WriteAttributeString("name", Name);
            writer.WriteAttributeString("preExecuteAction", PreExecuteAction.ToString());
            if (!excludeUID)
            {
                writer.WriteAttributeString("uid", UID);
            }

            string comma = "";
            StringBuilder sb = new StringBuilder();
            // Sorting reorders the in-memory list itself, so a later GenerateDiffHash also
            // concatenates the names in sorted order.
            QCActionNames.Sort();
            foreach (string qcActionName in QCActionNames)
            {
                // Joins with commas and no spaces, e.g. ["B","A"] is written as "A,B", which
                // DoLoadXML splits back into the same entries.
                sb.Append(comma + qcActionName);
                comma = ",";
            }
            writer.WriteAttributeString("ids", sb.ToString());
            writer.WriteStartElement("executableSupport");
            ExecutableSupport.DoSaveXML(writer, excludeUID);
            writer.WriteEndElement();

            writer.WriteEndElement();
        }
        #endregion IPersist

        #region IDiff
        public void DoCompare(object passedCompare, bool recursive = true)
        {
            // With no argument the previous comparison partner is reused; with none stored, the
            // group counts as different and nothing else is compared.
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
            if (passedCompare is QcActionList)
            {
                IsDiff = true;
                QcActionList toCompare = (QcActionList)passedCompare;
                compareObject = toCompare;

                // Compare UID's.
                if (!toCompare.UID.Equals(UID)) throw new CantCompareRulesetsException("UID's of QcActionList's don't match");
                // DiffHash must already be generated on both objects, otherwise this call fails on
                // null.
                if (!toCompare.DiffHash.Equals(DiffHash))
                {
                    IsDiff = true;
                    toCompare.IsDiff = true;
                }
                else
                {
                    IsDiff = false;
                }

                // The executable is compared in every case, so GetDiffType can report CHILD_DIFF
                // when only the executable differs.
                ExecutableSupport.DoCompare(toCompare.ExecutableSupport, recursive);
            }
            else
            {
                throw new CantCompareRulesetsException("Trying to compare QcActionList to non-QcActionList");
            }
        }
        public string UID { get; private set; }
        public string DiffHash { get; private set; }
        public void GenerateDiffHash(bool recursive)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(Name);
            sb.Append(PreExecuteAction);
            // Names are appended in current list order with no separators after Name and
            // PreExecuteAction, so reordering the names changes the hash.
            foreach (string s in qcActionNames) sb.Append(s);
            DiffHash = DiffHelper.InitHash(sb);
            if (recursive)
            {
                ExecutableSupport.GenerateDiffHash(recursive);
            }
        }

        public bool IsDiff { get; private set; }

        public DiffType GetDiffType()
        {
            // DIFFERENT covers both a group whose own content changed and one that has never been
            // compared.
            if (IsDiff || !HasCompareObject()) return DiffType.DIFFERENT;
            if (executableSupport.GetDiffType() != DiffType.SAME) return DiffType.CHILD_DIFF;
            return DiffType.SAME;
        }

        private QcActionList compareObject = null;
        public virtual IDiff CompareObject { get { return compareObject; } }

        public bool HasCompareObject()
        {
            return compareObject != null;
        }

        public void ClearCompareObject()
        {
            compareObject = null;
            ExecutableSupport.ClearCompareObject();
        }
        #endregion //IDiff

        public bool IsInList(string actionName)
        {
            foreach (string qcActionId in QCActionNames)
            {
                // A "~" entry is a regular expression matched anywhere in the name, e.g. "~Save"
                // matches both "Save" and "AutoSaveAll"; other entries need an exact,
                // case-sensitive match.
                if (qcActionId.StartsWith("~"))
                {
                    // Regex.IsMatch throws ArgumentException for an invalid pattern, which ends
                    // the search with that exception.
                    if (Regex.IsMatch(actionName, qcActionId.Substring(1)))
                    {
                        return true;
                    }
                }
                else
                {
                    if (qcActionId.Equals(actionName))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public void Execute()
        {
            // An exception from the pre-execute step propagates, so the executable then does not
            // run.
            PerformPreExecuteAction();

            executableSupport.Execute();
        }

        private void PerformPreExecuteAction()
        {
            switch (PreExecuteAction)
            {
                case PreExecuteActionType.None:
                    break; ;
                case PreExecuteActionType.Refresh:
                    try
                    {
                        // A failed save is ignored only when no entity is selected, so the action
                        // still runs; a selected entity's failed save stops the action before the
                        // refresh could discard its changes.
                        rulesetEntity.SystemEntitySupport.Post(rulesetEntity.RulesetEntityType, false);
                    }
                    catch when (!rulesetEntity.SystemEntitySupport.IsEntitySelected())
                    {
                    }
                    rulesetEntity.SystemEntitySupport.Refresh();
                    break;
                case PreExecuteActionType.Lock:
                    // Locking needs a lockable system entity; otherwise the user gets a failure
                    // message and nothing runs.
                    if (!(rulesetEntity.SystemEntitySupport is ISystemEntitySupportLockable))
                    {
                        UIActionResponseException uiException = UIActionResponseException.CreateFailedShowMessage(
                            "Failed to Lock Entity",
                            "Entity type [" + rulesetEntity.SystemEntitySupport.EntityType + "] does not support locking.",
                            "",
                            "");
                        throw uiException;

                    }
                    ISystemEntitySupportLockable systemEntitySupportLockable = (ISystemEntitySupportLockable)rulesetEntity.SystemEntitySupport;
                    string lockHolder = systemEntitySupportLockable.GetCheckedOutByUser();
                    // An empty holder means the entity is free, and a holder equal to the current
                    // user apart from case lets this user go on, e.g. "USER1" against "user1".
                    if (lockHolder.Length > 0 && !lockHolder.Equals(rulesetEntity.SystemEntitySupport.UserId, StringComparison.OrdinalIgnoreCase))
                    {
                        UIActionResponseException uiActionResponseException2 = UIActionResponseException.CreateFailedShowMessage(
                            "Failed to Lock Entity",
                            "Unable to lock entity, already checked out by user: " + lockHolder + ".",
                            "",
                            "");
                        throw uiActionResponseException2;
                    }
                    bool alreadyHardLocked = false;
                    // If the hard-lock check fails, the entity counts as not locked, so LockObject
                    // is still attempted.
                    try
                    {
                        alreadyHardLocked = systemEntitySupportLockable.IsHardLocked();
                    }
                    catch
                    {
                    }
                    // Skipping LockObject when the entity is already hard-locked avoids locking it
                    // a second time.
                    if (!alreadyHardLocked)
                    {
                        systemEntitySupportLockable.LockObject();
                    }
                    break; ;
            }
        }
    }
}
