/*
 * Holds the ordered groups of action names for a ruleset entity plus a fallback executable. It
 * dispatches a requested action name to the first group that lists it, or to the fallback when no
 * group does. It loads the groups and the fallback from a qcActions XML element and writes them
 * back. For diffing, GenerateDiffHash builds a hash from group UIDs, DoCompare pairs groups by
 * UID, and GetDiffType combines this object's own result with each child's.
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
using System.Xml;
using System.Xml.Linq;

namespace Telsatra.AgiliProve.ALM.API.Ruleset
{
    public class QcActions : IQcActions, IPersist, IDiff
    {
        #region Public Variables
        public const string XMLRef = "qcActions";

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
        public List<IQcActionList> ActionList { get { return actionList; } }
        public IExecutableSupport ExecutableSupport { get { return executableSupport; } }
        #endregion Public Variables
        #region Private Variables
        private IRulesetEntity rulesetEntity = null;
        private List<IQcActionList> actionList = new List<IQcActionList>();
        private IExecutableSupport executableSupport = null;
        private string fileLine = null;

        #endregion Private Variables

        #region Constructor
        public QcActions(IRulesetEntity rulesetEntity)
        {
            RulesetEntity = rulesetEntity;
            executableSupport = new Core.Ruleset.ExecutableSupport("ALM", rulesetEntity);
            UID = DiffHelper.NewUID();
        }
        /// <summary>
        /// Constructor to be used when loading from file
        /// </summary>
        /// <param name="executableSupport"></param>
        public QcActions(IExecutableSupport executableSupport)
        {
            // RulesetEntity stays null here, and DoLoadXML passes that value to every group and
            // executable it creates unless it is set first.
            this.executableSupport = executableSupport;
            UID = DiffHelper.NewUID();
        }
        #endregion Constructor
        #region IPersist

        // Excluded as used to get the Begin End Line Number and ignores elements that are not handled.
        [ExcludeFromCodeCoverage]
        public void DoLoadXML(XElement passEl)
        {
            IXmlLineInfo al = passEl;
            fileLine = $"{al.LineNumber} : {al.LinePosition}";
            // Clearing first makes a reload replace the groups rather than append to them; the
            // groups keep the order of their elements, and that order decides which group
            // ExecuteAction picks.
            ActionList.Clear();
            UID = DiffHelper.GetUIDFromXml(passEl, this);
            foreach (XElement el in passEl.Elements())
            {
                switch (el.Name.LocalName)
                {
                    case QcActionList.XMLRef:
                        QcActionList qcActionList = new QcActionList(RulesetEntity);
                        qcActionList.RulesetEntity = rulesetEntity;
                        qcActionList.DoLoadXML(el);
                        ActionList.Add(qcActionList);
                        break;
                    case "executableSupport":
                        // Without an executableSupport child, the executable from the constructor
                        // stays as the fallback.
                        executableSupport = new Core.Ruleset.ExecutableSupport("ALM", RulesetEntity);
                        executableSupport.RulesetEntity = RulesetEntity;
                        ExecutableSupport.DoLoadXML(el);
                        break;
                }
            }
        }
        public string FileLine
        {
            get
            {
                return fileLine;
            }
            private set
            {
                fileLine = value;
            }
        }

        // Excluded as most code is covered in Get Compare Content function
        [ExcludeFromCodeCoverage]
        public void DoSaveXML(XmlWriter writer, bool excludeUID)
        {
            writer.WriteStartElement(XMLRef);
            if (!excludeUID)
            {
                writer.WriteAttributeString("uid", UID);
            }
            // The fallback executable is written before the groups, and DoLoadXML accepts the
            // children in any order.
            writer.WriteStartElement("executableSupport");
            ExecutableSupport.DoSaveXML(writer, excludeUID);
            writer.WriteEndElement();
            // Every entry must be a QcActionList, because each is cast to that type to be saved
            // and a failed cast throws InvalidCastException.
            foreach (IQcActionList qcActionList in ActionList)
            {
                ((QcActionList)qcActionList).DoSaveXML(writer, excludeUID);
            }
            writer.WriteEndElement();
        }

        #endregion IPersist

        #region IDiff
        public void DoCompare(object passedCompare, bool recursive = true)
        {
            // As in QcActionList, a null argument reuses the stored partner, and without one this
            // object is marked different.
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
            if (passedCompare is QcActions)
            {
                IsDiff = true;
                QcActions toCompare = (QcActions)passedCompare;
                compareObject = toCompare;

                // Compare UID's.
                if (!toCompare.UID.Equals(UID)) throw new CantCompareRulesetsException("UID's of QcActions's don't match");
                // Because the hash is built only from group UIDs, equal hashes mean the same
                // groups in the same order, not unchanged group content.
                if (!toCompare.DiffHash.Equals(DiffHash))
                {
                    IsDiff = true;
                    toCompare.IsDiff = true;
                }
                else
                {
                    IsDiff = false;
                }

                // With recursive false only the group set is compared, and the children are not
                // compared again.
                if (recursive)
                {
                    ExecutableSupport.DoCompare(toCompare.ExecutableSupport, recursive);
                    foreach (IQcActionList qcActionList in ActionList)
                    {
                        // Groups are paired by UID rather than position; a group missing from the
                        // other side marks this object different, while groups present only on the
                        // other side already change the hash.
                        IQcActionList qcActionListToCompare = toCompare.ActionList.FirstOrDefault(m => m.UID.Equals(qcActionList.UID));
                        if (qcActionListToCompare != null)
                        {
                            qcActionList.DoCompare(qcActionListToCompare, recursive);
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
                throw new CantCompareRulesetsException("Trying to compare QcActions to non-QcActions");
            }
        }

        public string UID { get; private set; }

        public string DiffHash { get; private set; }

        public void GenerateDiffHash(bool recursive)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // The fallback executable's hash is always regenerated in full, whatever recursive
            // says.
            ExecutableSupport.GenerateDiffHash(true);
            foreach (IQcActionList qcActionList in ActionList)
            {
                // Only group UIDs enter this hash, e.g. groups with UIDs "a" then "b" hash
                // differently from "b" then "a", while an edited name inside a group shows up only
                // through that group's own diff.
                sb.Append(qcActionList.UID);
                if (recursive) qcActionList.GenerateDiffHash(recursive);
            }
            DiffHash = DiffHelper.InitHash(sb);
        }
        public bool IsDiff { get; private set; }

        /// <summary>
        /// DIFFERENT when the group set differs or no comparison has been made; CHILD_DIFF when only
        /// the fallback executable or a group's content differs.
        /// </summary>
        public DiffType GetDiffType()
        {
            if (IsDiff || !HasCompareObject()) return DiffType.DIFFERENT;
            if (ExecutableSupport.GetDiffType() != DiffType.SAME) return DiffType.CHILD_DIFF;
            foreach (IQcActionList qcActionList in ActionList)
            {
                if (qcActionList.GetDiffType() != DiffType.SAME) return DiffType.CHILD_DIFF;
            }
            return DiffType.SAME;
        }

        private QcActions compareObject = null;
        public virtual IDiff CompareObject { get { return compareObject; } }

        public bool HasCompareObject()
        {
            return compareObject != null;
        }

        public void ClearCompareObject()
        {
            compareObject = null;
            foreach (IQcActionList qcActionList in ActionList)
            {
                qcActionList.ClearCompareObject();
            }
        }
        #endregion //IDiff

        public void ExecuteAction(string sActionName)
        {
            // Groups are tried in list order and only the first match runs, e.g. with groups
            // ["~^Save"] and ["SaveAll"], the action "SaveAll" runs the first group.
            foreach (IQcActionList qcActionList in ActionList)
            {
                if (qcActionList.IsInList(sActionName))
                {
                    qcActionList.Execute();
                    return;
                }
            }

            // The fallback runs only when no group lists the action, including when there are no
            // groups at all.
            executableSupport.Execute();
        }
    }
}
