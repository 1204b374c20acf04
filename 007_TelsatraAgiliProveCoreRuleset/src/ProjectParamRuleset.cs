/*
 * Holds one project parameter definition: its label, variable name, input type, default value,
 * required flag, extra type-specific info and an optional comment. It reads and writes itself as a
 * "projectParam" element, with the fields as attributes and the comment as a CDATA child. For
 * comparison it builds a hash over every field and checks it against a peer that has the same UID.
 */
namespace Telsatra.AgiliProve.Core.Ruleset
{
    using System;
    using System.Xml;
    using System.Text;
    using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
    using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
    using System.Xml.Linq;
    using Telsatra.AgiliProve.Core.API.Exceptions;
    using Telsatra.AgiliProve.Core.API.Helpers;
    using Telsatra.AgiliProve.Core.API.Enums;
    using Telsatra.AgiliProve.Core.API.Extensions;

    /// <summary>
    /// Instances are made directly, or by ProjectParamList when it loads XML or creates a new
    /// parameter.
    /// </summary>
    public class ProjectParamRuleset : IProjectParamRuleset, IProjectParam, IPersist, IDiff
    {
        #region IProjectParamRuleset Implementation

        /// <summary>
        /// Starts empty rather than null so that saving and hashing treat a missing comment element
        /// the same as an empty one.
        /// </summary>
        public String Comment { get; set; } = "";

        /// <summary>
        /// A new UID is made for parameters created in code; DoLoadXML overwrites it with the
        /// stored one.
        /// </summary>
        public ProjectParamRuleset()
        {
            UID = DiffHelper.NewUID();
        }

        public String Label { get; set; }
        public String VarName { get; set; }
        public ParamType ParamType { get; set; }
        public String DefaultValue { get; set; }
        public Boolean Required { get; set; }
        /// <summary>
        /// ProjectParamList reads this as the checked/unchecked pair for checkboxes and as the item
        /// list for drop-downs.
        /// </summary>
        public String AddlInfo { get; set; }

        #endregion
        #region IPersist Implementation
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public void DoLoadXML(XElement passEl)
        {
            IXmlLineInfo lineInfo = passEl;
            this.FileLine = string.Format("{0} : {1}", lineInfo.LineNumber, lineInfo.LinePosition);

            Label = passEl.GetAttributeString("label");
            VarName = passEl.GetAttributeString("varName");
            // Enum.Parse is case-sensitive and throws ArgumentException for an unknown or empty
            // name, so a bad "paramType" stops the load.
            ParamType = (ParamType)Enum.Parse(typeof(ParamType), passEl.GetAttributeString("paramType"));
            DefaultValue = passEl.GetAttributeString("defaultValue");
            // bool.Parse accepts "True" or "false" in any letter case and throws otherwise, so
            // "required" must be present. DoSaveXML writes "True" or "False", which reads back
            // correctly.
            Required = bool.Parse(passEl.GetAttributeString("required"));
            AddlInfo = passEl.GetAttributeString("addlInfo");
            UID = DiffHelper.GetUIDFromXml(passEl, this);

            foreach (var el in passEl.Elements())
            {
                switch (el.Name.LocalName)
                {
                    case "comment":
                        // The CDATA section written by DoSaveXML loads as XCData, which derives
                        // from XText, so the cast succeeds. XML parsing turns line breaks into
                        // "\n", and the Replace restores "\r\n". If there are several comment
                        // elements, the last one wins.
                        String commentValue = (el.FirstNode as XText).Value;
                        commentValue = commentValue.Replace("\n", "\r\n");
                        this.Comment = commentValue;
                        if (Comment == null) { Comment = ""; }
                        break;
                }
            }
        }

        public String FileLine { get; private set; }

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public void DoSaveXML(XmlWriter writer, bool excludeUID)
        {
            writer.WriteStartElement("projectParam");
            writer.WriteAttributeString("label", Label);
            writer.WriteAttributeString("varName", VarName);
            writer.WriteAttributeString("paramType", ParamType.ToString());
            writer.WriteAttributeString("defaultValue", DefaultValue);
            // Written as "True" or "False" by bool.ToString, matching what DoLoadXML parses.
            writer.WriteAttributeString("required", Required.ToString());
            writer.WriteAttributeString("addlInfo", AddlInfo);
            if (!excludeUID)
            {
                writer.WriteAttributeString("uid", UID);
            }

            // The comment element is written only when the comment has text. CDATA keeps the
            // text's markup characters literal instead of escaping them.
            if ((Comment != null) && (Comment.Length > 0))
            {
                writer.WriteStartElement("comment");
                writer.WriteCData(Comment);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
        #endregion

        #region IDiff Implementation

        /// <summary>
        /// Same flow as ProjectParamList.DoCompare, but without children, so recursive has no
        /// effect. A null argument reuses the stored peer. A type or UID mismatch throws with
        /// IsDiff already true. A hash mismatch marks both sides and returns.
        /// </summary>
        public void DoCompare(Object passedCompare, bool recursive = true)
        {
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

            if (passedCompare is ProjectParamRuleset)
            {
                IsDiff = true;
                ProjectParamRuleset thisCompare = (ProjectParamRuleset)passedCompare;
                this.compareObject = thisCompare;

                if (!thisCompare.UID.Equals(this.UID))
                {
                    throw new CantCompareRulesetsException("UID's of ProjectParamRuleset's don't match");
                }

                if (!thisCompare.DiffHash.Equals(this.DiffHash))
                {
                    IsDiff = true;
                    thisCompare.IsDiff = true;
                    return;
                }

                IsDiff = false;
            }
            else
            {
                throw new CantCompareRulesetsException("Trying to compare ProjectParamRuleset to non-ProjectParamRuleset");
            }
        }

        public String UID { get; private set; }
        public String DiffHash { get; private set; }
        /// <summary>
        /// UID is not part of the hash, so two parameters with equal fields and different UIDs hash
        /// the same. ParamType is appended as its name and Required as "True" or "False". Null
        /// strings add nothing.
        /// </summary>
        public void GenerateDiffHash(bool recursive)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(Label);
            sb.Append(VarName);
            sb.Append(ParamType);
            sb.Append(DefaultValue);
            sb.Append(Required);
            sb.Append(AddlInfo);
            sb.Append(Comment);
            DiffHash = DiffHelper.InitHash(sb);
        }

        public bool IsDiff { get; private set; }


        /// <summary>
        /// Returns DIFFERENT when the hashes differed or no comparison has been made; there is no
        /// CHILD_DIFF case because there are no children.
        /// </summary>
        public virtual DiffType GetDiffType()
        {
            if (this.IsDiff || !this.HasCompareObject()) { return DiffType.DIFFERENT; }

            return DiffType.SAME;
        }


        private ProjectParamRuleset compareObject = null;
        public virtual IDiff CompareObject { get { return this.compareObject; } }

        public bool HasCompareObject() { return this.compareObject != null; }

        /// <summary>
        /// Leaves IsDiff and DiffHash unchanged, so GetDiffType returns DIFFERENT until the next
        /// comparison.
        /// </summary>
        public void ClearCompareObject()
        {
            this.compareObject = null;
        }


        #endregion
    }
}
