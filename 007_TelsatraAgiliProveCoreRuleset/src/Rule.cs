using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Helpers;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Telsatra.AgiliProve.Core.API.Enums;
using System.Text;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;


namespace Telsatra.AgiliProve.Core.Ruleset
{
    [AnalyzeLogging()]
    public class Rule : IRule, IPersist, IDiff, ISearchable
    {
        private static log4net.ILog _logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);



        public const string XMLRef = "rule";




        private IRulesetEntity rulesetEntity;
        private String fileLine;
        private Rule compareObject = null;

        /// <summary>
        /// Override to string to provide some more detail.
        /// </summary>
        public override string ToString()
        {
            _logger.Trace("ToString::");
            return (Allow ? "Allow " : "Deny ") + this.Name;
        }



        public IRulesetEntity RulesetEntity
        {
            get { return rulesetEntity; }
            set
            {
                this.rulesetEntity = value;

            }
        }

        public Rule(IRulesetEntity rulesetEntity)
        {
            _logger.Trace($"<constructor>Rule::rulesetEntity({rulesetEntity.LogParam()})");
            this.RulesetEntity = rulesetEntity;
            this.Allow = true;

            this.Conditions = new List<ICondition>();
            UID = DiffHelper.NewUID();
        }

        /// <summary>
        /// This is the name of the rule
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// If true then allow if all contions pass else deny
        /// </summary>
        public bool Allow { get; set; }

        /// <summary>
        /// Comments about the rule explaining what it does
        /// </summary>
        public String Comments { get; set; }

        /// <summary>
        /// Defines the list of conditions that need to be checked for inclusion in this ruleset.
        /// </summary>
        public List<ICondition> Conditions { get; set; }

        /// <summary>
        /// Check if all conditions are met, if no conditions then always returns true.
        /// </summary>
        /// <returns>true if rule passes all conditions</returns>
        public bool CheckPass()
        {
            _logger.Trace("CheckPass::");
            // A rule with no conditions always passes, so it applies its Allow or Deny
            // unconditionally.
            if (Conditions.Count <= 0)
                return true;


            // Conditions are checked in list order and checking stops at the first failure, so
            // later conditions are not evaluated.
            foreach (ICondition condition in Conditions)
            {
                if (!condition.DoCheckCondition())
                    return false;
            }

            return true;

        }


        /// <summary>
        /// Can be used to load rule from xml file
        /// </summary>
        /// <param name="passEl">The XELement node for this file</param>

        [ExcludeFromCodeCoverage]
        public void DoLoadXML(XElement passEl)
        {
            _logger.Trace($"DoLoadXML::passEl({passEl.LogParam()})");
            IXmlLineInfo info = ((IXmlLineInfo)passEl);
            // Stored as "line : position" for error feedback; both are 0 when the document was
            // loaded without line info.
            this.fileLine =  $"{info.LineNumber} : {info.LinePosition}"; 
            Name = passEl.GetAttributeString("name");
            // Boolean.Parse accepts only "True" or "False" in any case and throws on a missing or
            // other value.
            Allow = Boolean.Parse(passEl.GetAttributeString("value"));
            UID = DiffHelper.GetUIDFromXml(passEl,this);

            // Reset so that a rule without a comments element ends up with an empty string rather
            // than null, which search relies on.
            Comments = "";

            // Child elements other than comments and condition are ignored.
            foreach (XElement oElement in passEl.Elements())
            {
                switch (oElement.Name.LocalName)
                {
                    case "comments":
                        // The first child node must be text or CDATA; an empty comments element
                        // makes this throw. Newlines are widened to CRLF for display.
                        Comments = (oElement.FirstNode as XText).Value.Replace("\n", "\r\n");
                        break;

                    case "condition":
                        ICondition oCond;
                        
                        // The "impl" attribute picks the condition implementation by name and must
                        // be present.
                        oCond = this.rulesetEntity.RulesetContext.ConditionUtil.GetConditionByName(oElement.Attribute("impl").Value);
                        // The entity is set before loading so the condition can use the ruleset
                        // context while it reads its XML.
                        oCond.RulesetEntity = this.RulesetEntity;
                        oCond.DoLoadXML(oElement);
                        Conditions.Add(oCond);

                        break;


                }



            }   //end foreach
        }

        /// <summary>
        /// Used as reference to this on disk for feedback if invalid ruleset file detected.
        /// </summary>
        public String FileLine { get { return fileLine; } private set { fileLine = value; } }


        /// <summary>
        /// Should write out the Xml representation of this object.
        /// Valid output: [Optional]&lt;rule name="Test rule" value="false"&gt;&lt;/rule&gt;
        /// </summary>
        /// <param name="writer">The writer to write to</param>
        /// <param name="excludeUID">Should the UID of this class not be written out to xml</param>

        [ExcludeFromCodeCoverage]
        public void DoSaveXML(XmlWriter writer, bool excludeUID)
        {
            _logger.Trace($"DoSaveXML::writer({writer.LogParam()})  excludeUID({excludeUID.LogParam()})");
            writer.WriteStartElement(XMLRef);
                writer.WriteAttributeString("name", Name);
                // Written as "True" or "False", which DoLoadXML reads back with Boolean.Parse.
                writer.WriteAttributeString("value", Allow.ToString());
            

            // Leaving the UID out means a reload gets whatever UID DiffHelper.GetUIDFromXml gives,
            // so later diffs may not pair with this rule.
            if (!excludeUID)
                writer.WriteAttributeString("uid", UID);

            if (Comments != null && Comments.Length > 0)
            {
                writer.WriteStartElement("comments");
                // CDATA keeps the comment text unescaped on reload.
                writer.WriteCData(Comments);
                writer.WriteEndElement();
            }


            // Each condition receives the same excludeUID choice, so the whole subtree is written
            // with or without UIDs.
            foreach (ICondition condition in this.Conditions)
            condition.DoSaveXML(writer, excludeUID);

            writer.WriteEndElement();

           
        }


        /// <param name="passedCompare">The object to compare with this object</param>
        /// <param name="recursive">Do a recussive compare if passed object is a Container</param>
        public void DoCompare(object passedCompare, bool recursive = true)
        {
            _logger.Trace($"DoCompare::passedCompare({passedCompare.LogParam()})  recursive({recursive.LogParam()})");
            // A null argument reuses the rule from the previous comparison; with none stored, the
            // rule counts as different and nothing else runs.
            if(passedCompare == null)
            {
                if (this.compareObject != null)
                    passedCompare = this.compareObject;
                else
                {
                    this.IsDiff = true;
                    return;
                }
            }

            // A non-Rule argument always throws, even when a stored comparison object exists.
            if (passedCompare is Rule)
            {
                // IsDiff is set pessimistically first so that an exception thrown by the UID check
                // leaves this rule marked as different.
                IsDiff = true;             //assume different until we know same
                Rule toCompare =  ((Rule)passedCompare);
                // The comparison object is stored before the UID check, so a later call with null
                // re-compares against it even when that check failed.
                compareObject = toCompare; 

                // Rules are paired by UID, not by name; comparing two rules with different UIDs is
                // a caller error and throws.
                if (!toCompare.UID.Equals(this.UID))
                    throw new CantCompareRulesetsException("UID's of Rule's don't match");


                // Both hashes must already have been produced by GenerateDiffHash, otherwise a
                // null DiffHash throws here.
                if (!toCompare.DiffHash.Equals(this.DiffHash))
                {
                    this.IsDiff = true;
                    // Only a mismatch is written back to the other rule; a match leaves its IsDiff
                    // as it was.
                    toCompare.IsDiff = true;
                }
                else
                {
                    this.IsDiff = false;
                }

                if (recursive)
                {
                    foreach(ICondition condition in this.Conditions)
                    {
                        // Each condition is matched to the other rule's condition by UID, so
                        // reordering conditions is not a difference.
                        var compareCondition = toCompare.Conditions.FirstOrDefault(m => m.UID.Equals(condition.UID));

                        if(compareCondition != null)
                        {
                            condition.DoCompare(compareCondition,recursive);
                        }
                        else
                        {
                            // A condition missing from the other rule marks this rule different,
                            // but conditions present only in the other rule are not detected from
                            // this side.
                            this.IsDiff = true;
                        }
                    }
                }

            }
            else
            {
                throw new CantCompareRulesetsException("Trying to compare TagLists to non-TagLists");
            }
        }

        public string UID
        {
            get;
            private set;
        }

        public string DiffHash
        {
            get;
            private set;
        }

        /// <summary>
        /// Generates a hash of the details of this rule.  This can be used to compare to another rule to check if the details match without
        /// having to compare each value individually
        /// </summary>
        /// <param name="recursive">Should the hash include its child classes</param>
        public void GenerateDiffHash(bool recursive)
        {
            _logger.Trace($"GenerateDiffHash::recursive({recursive.LogParam()})");
            StringBuilder builder = new StringBuilder();

            builder.Append(Name);
            builder.Append(Allow);
            // A null Comments and an empty Comments append nothing, so both give the same hash.
            builder.Append(Comments);
            

            // Only condition UIDs enter this hash, not their content; a condition's own changes
            // show up through its own DiffHash and GetDiffType.
            foreach(ICondition condition in Conditions)
            {
                builder.Append(condition.UID);
                if(recursive)
                    condition.GenerateDiffHash(recursive);
            }

            DiffHash = DiffHelper.InitHash(builder);

        }

        public bool IsDiff { get; private set; }

        /// <summary>
        /// Get the diff type for this rule including any comparison to its child classes
        /// </summary>
        /// <returns>The diff type of this rule</returns>
        public virtual DiffType GetDiffType()
        {
            _logger.Trace("GetDiffType::");
            // A rule that was never compared, or whose own details differ, reports DIFFERENT
            // rather than CHILD_DIFF.
            if (this.IsDiff || this.compareObject == null)
                return DiffType.DIFFERENT;
            

            //Now check inside the conditions for a diff

            foreach (IDiff diff in this.Conditions)
            {
                if (diff.GetDiffType() != DiffType.SAME)
                    return DiffType.CHILD_DIFF;
            }

            //if we get here the rule and all child tags match
            return DiffType.SAME;


        }

        /// <summary>
        /// Gets the compare object
        /// </summary>
        public virtual IDiff CompareObject
        {
            get { return compareObject; }
        }

        /// <summary>
        /// Indicates if this object has been compared to another object
        /// </summary>
        /// <returns>Boolean indicating if has a compare object set</returns>
        public bool HasCompareObject()
        {
            _logger.Trace("HasCompareObject::");
            return compareObject != null;
        }

        /// <summary>
        /// Clears any compare object set by doCompare
        /// </summary>
        public void ClearCompareObject()
        {
            _logger.Trace("ClearCompareObject::");
            this.compareObject = null;

            // Clearing cascades to every condition, so the whole subtree forgets its comparison.
            foreach (ICondition condition in this.Conditions)
                condition.ClearCompareObject();
        }


        [ExcludeFromCodeCoverage]
        public bool search(SearchType oSearchType, string sSearch)
        {
            _logger.Trace($"search::oSearchType({oSearchType.LogParam()})  sSearch({sSearch.LogParam()})");
            //Search root attribute values

            if (oSearchType == SearchType.TEXT)
            {
                // Only TEXT searches look at this rule; every other search type returns
                // false. Comments or Name being null throws here.
                if (Comments.Contains(sSearch, StringComparison.OrdinalIgnoreCase))
                    return true;

                if (Name.Contains(sSearch, StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            return false;
        }

    }
}
