using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.Listeners;
using System;
using System.Linq;
using System.Text;

namespace Telsatra.AgiliProve.Core.Ruleset.Consequences
{
    /// <summary>
    /// Appends text to a field holding a delimited list, optionally skipping text that is already
    /// in the list.
    /// </summary>
    public class AddToFieldConsequence : AbstractConsequence, IFieldMappingsListener
    {
        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            // The context entity has no record fields to write to, so this action is hidden there.
            if (rulesetEntityType.Equals("CONTEXT_RULESET_ENTITY"))
            {
                return false;
            }
            return true;
        }

        #region AddToFieldConsequence Stuff

        //Param Constants
        public const string PARAM_FieldName = "fieldName";
        public const string PARAM_Delim = "delim";
        public const string PARAM_Text = "text";
        public const string PARAM_AllowDuplicates = "allowDups";

        public AddToFieldConsequence()
        {
            RegisterParam(PARAM_FieldName, "", "Field Name", Telsatra.AgiliProve.Core.API.Enums.ParamEditorType.FIELDLIST, Telsatra.AgiliProve.Core.API.Enums.ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_Delim, ",", "Delimiter:", Telsatra.AgiliProve.Core.API.Enums.ParamEditorType.TEXTBOX, Telsatra.AgiliProve.Core.API.Enums.ParamBlankAction.ErrorOnBlank);
            // The default text is a special-value token that is resolved when the action commits.
            RegisterParam(PARAM_Text, "#UserName#", "Text:", Telsatra.AgiliProve.Core.API.Enums.ParamEditorType.TEXTBOX, Telsatra.AgiliProve.Core.API.Enums.ParamBlankAction.ErrorOnBlank);
            // Stored as the string form of false, which is why the flag is read back with
            // GetParamValueBool.
            RegisterParam(PARAM_AllowDuplicates, false.ToString(), "Allow Duplicates:", Telsatra.AgiliProve.Core.API.Enums.ParamEditorType.CHECKBOX, Telsatra.AgiliProve.Core.API.Enums.ParamBlankAction.IgnoreBlank);
        }

        public const string SHORT_DESC = "Append Text to delimited field";//Short Description used to save the consequence to the XML file in the CommitTime Things
        public const string LONG_DESC = "Append Text to a field as part of a delimited list.\r\n\nSpecified Text supports Special Values.";//User Manual Description

        /*
         * Short Description used to save the consequence to the XML file in the CommitTime Things
         */
        public override String ToString()
        {
            // The field name is included so several instances of this action can be told apart in
            // the saved ruleset.
            return "Append Text to delimited field<<" + GetParamValue(PARAM_FieldName) + ">>";
        }

        #endregion

        /*
         * By the time PreCommit is run all of the consequences will have been passed and loaded.
         * Think of all pre junk as part of a bigger case where during load you would be setting all the consequences paramaters up for what they need to be and then during PreCommit run internal validation is done while all other PreCommits do there checks, then after all PreCommits pass the Commit method is called on the consequence.
         */
        public override void PreCommit()
        {
            string fieldName = GetParamValue(PARAM_FieldName);

            // Lets the system veto or prepare the field change before any action in the batch
            // commits.
            RulesetEntity.SystemEntitySupport.PreFieldModifyHook(fieldName);
        }

        /*
         * Being the actual work the consequence is to do!
         */
        public override void Commit()
        {
            string fieldName = GetParamValue(PARAM_FieldName);
            string delim = GetParamValue(PARAM_Delim);
            string text = RulesetEntity.ParseTokens(GetParamValue(PARAM_Text));
            bool allowDups = GetParamValueBool(PARAM_AllowDuplicates);

            // Tokens that resolve to nothing leave the field untouched rather than appending a
            // lone delimiter.
            if (text.Length <= 0)
            {
                return;
            }

            string fieldValue = RulesetEntity.GetFieldValue(fieldName);
            StringBuilder buff = new StringBuilder(fieldValue);

            if (allowDups == false)
            {
                // Empty entries are dropped, so ",a,,b" with delim "," holds "a" and "b". The
                // match is exact and case-sensitive.
                if (fieldValue.Split(new string[] { delim }, StringSplitOptions.RemoveEmptyEntries).Contains(text) == false)
                {
                    // No leading delimiter on an empty field: "" plus "x" gives "x", while "a"
                    // plus "x" gives "a,x".
                    if (fieldValue.Length > 0)
                    {
                        buff.Append(delim);
                    }
                    buff.Append(text);
                }
                else
                {
                    // The text is already present, so the field is not rewritten at all.
                    return;
                }
            }
            else
            {
                if (fieldValue.Length > 0)
                {
                    buff.Append(delim);
                }
                buff.Append(text);
            }

            RulesetEntity.SetFieldValue(fieldName, buff.ToString());
        }

        /// <summary>
        /// Keeps the stored field name in step when the field is renamed elsewhere.
        /// </summary>
        public void FieldRename(string sOrigName, string sNewName)
        {
            CheckFieldRenameParam(PARAM_FieldName, sOrigName, sNewName);
        }

        public void FieldRemove(string sName)
        {
            
        }
    }
}
