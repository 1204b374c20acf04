/*
 * Decides which fields, links and attachments are left out of an entity's signature hash. The
 * constructor seeds exclusions for each entity type, as fixed field names plus anchored regex
 * patterns, and then merges in a comma-separated project list. The signature model classes call
 * the ShouldExclude methods while they append their hash text. An unrecognised entity type gets no
 * exclusions at all, and its project list is ignored too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
using Telsatra.AgiliProve.Core.API.Extensions;
using System.Text.RegularExpressions;
namespace Telsatra.AgiliProve.ALM.API.Models.Signature
{
    public class ExcludeDefinition: IExcludeDefinition
    {
        List<string> FieldNames = null;
        List<string> Regexes = null;
        List<string> LinkTypes = null;
        bool Attachments = false;

        /// <summary>
        /// For a known entity type, excludeFields must not be null because it is split without a
        /// check, and an empty string adds one empty field name. Example: "Defect" with
        /// "BG_STATUS,~^BG_USER_.*,LINK:RUN,ATTACHMENTS" excludes BG_VTS and BG_STATUS by name,
        /// fields matching ^BG_USER_.*, Run and Step links, and every attachment.
        /// </summary>
        public ExcludeDefinition(string almEntityType, string excludeFields)
        {
            FieldNames = new List<string>();
            Regexes = new List<string>();
            LinkTypes = new List<string>();
            switch (almEntityType)
            {
                case "Req":
                    FieldNames.Add("RQ_VTS");
                    FieldNames.Add("RQ_FATHER_NAME");
                    Regexes.Add("^RQ_VC_.*");
                    AddProjectConfigFields(excludeFields);
                    break;
                case "Component":
                    FieldNames.Add("CO_VTS");
                    Regexes.Add("^CO_VC_.*");
                    Regexes.Add("^CS_VC_.*");
                    Regexes.Add("^CSP_VC_.*");
                    AddProjectConfigFields(excludeFields);
                    break;
                case "Resource":
                    FieldNames.Add("RSC_VTS");
                    Regexes.Add("^RSC_VC_.*");
                    AddProjectConfigFields(excludeFields);
                    break;
                case "Test":
                    FieldNames.Add("TS_VTS");
                    FieldNames.Add("DS_VTS");
                    FieldNames.Add("TSC_VTS");
                    FieldNames.Add("TP_VTS");
                    Regexes.Add("^TS_VC_.*");
                    Regexes.Add("^DS_VC_.*");
                    Regexes.Add("^TSC_VC_.*");
                    Regexes.Add("^TP_VC_.*");
                    AddProjectConfigFields(excludeFields);
                    break;
                case "TestSet":
                    FieldNames.Add("CY_VTS");
                    FieldNames.Add("TC_VTS");
                    AddProjectConfigFields(excludeFields);
                    break;
                case "Run":
                    FieldNames.Add("RN_VTS");
                    AddProjectConfigFields(excludeFields);
                    break;
                case "Defect":
                    FieldNames.Add("BG_VTS");
                    AddProjectConfigFields(excludeFields);
                    break;
            }
        }
        private void AddProjectConfigFields(string fieldList)
        {
            // Entries are not trimmed, so " BG_X" keeps its leading space as part of the field
            // name. Matching is by prefix, so any entry starting with ATTACHMENTS, such as
            // ATTACHMENTS_X, turns on attachment exclusion instead of naming a field.
            foreach (string substr in fieldList.Split(",".ToCharArray()))
            {
                if (substr.StartsWith("~"))
                {
                    Regexes.Add(substr.GetTextAfter("~"));
                }
                else if (substr.StartsWith("LINK:"))
                {
                    AddLinkTypes(substr.GetTextAfter("LINK:"));
                }
                else if (substr.StartsWith("ATTACHMENTS"))
                {
                    Attachments = true;
                }
                else
                {
                    FieldNames.Add(substr);
                }
            }
        }
        /// <summary>
        /// Expands one link keyword into the link-type names it covers. Keywords are
        /// case-sensitive, and an unknown keyword adds nothing.
        /// </summary>
        private void AddLinkTypes(string linkName)
        {
            switch (linkName)
            {
                case "REQ":
                    LinkTypes.Add("LinkReqTraceFrom");
                    LinkTypes.Add("LinkReqTraceTo");
                    LinkTypes.Add("ReqCoverage");
                    LinkTypes.Add("Req");
                    break;
                case "TEST":
                    LinkTypes.Add("TestCoverage");
                    LinkTypes.Add("Test");
                    break;
                case "TESTSET":
                    LinkTypes.Add("TestSet");
                    LinkTypes.Add("TSTest");
                    break;
                case "RUN":
                    LinkTypes.Add("Run");
                    LinkTypes.Add("Step");
                    break;
                case "DEFECT":
                    LinkTypes.Add("Defect");
                    break;
            }
        }

        #region Implementation of IExcludeDefinition

        public bool ShouldExcludeLink(string linkType)
        {
            if (LinkTypes.Contains(linkType)) return true;
            return false;
        }

        /// <summary>
        /// Exact names are checked first, then each pattern is tried in turn. Regex.IsMatch finds a
        /// match anywhere in the name unless the pattern is anchored, which is why the built-in
        /// patterns start with ^; for example, TS_VC_STATUS matches ^TS_VC_.*. A malformed pattern
        /// from the project list throws here, not when it was added.
        /// </summary>
        public bool ShouldExcludeField(string fieldName)
        {
            if (FieldNames.Contains(fieldName)) return true;
            foreach(string regex in Regexes)
            {
                if (Regex.IsMatch(fieldName, regex)) return true;
            }
            return false;
        }

        /// <summary>
        /// The file name is not consulted: either every attachment is excluded or none is.
        /// </summary>
        public bool ShouldExcludeAttachment(string fileName)
        {
            return Attachments;
        }
        #endregion
        /// <summary>
        /// Lists the four exclusion sets, one per line.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("     Fields: "+ string.Join(",", FieldNames));
            sb.AppendLine("      Regex: " + string.Join(",", Regexes));
            sb.AppendLine("  LinkTypes: " + string.Join(",", LinkTypes));
            sb.AppendLine($"Attachments: {Attachments.ToString()}");
            return sb.ToString();
        }
    }
}
