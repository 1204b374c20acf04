using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Interfaces.Models;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.Listeners;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Telsatra.AgiliProve.Core.Ruleset.Consequences
{
    /// <summary>
    /// Clears the record's signatures and writes a readable summary of the removed ones into a
    /// chosen field.
    /// </summary>
    public class ClearSignatures : AbstractConsequence, IFieldMappingsListener
    {
        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            // The context entity has no signatures or fields, so this action is hidden there.
            if (rulesetEntityType.Equals("CONTEXT_RULESET_ENTITY"))
            {
                return false;
            }
            return true;
        }

        #region ClearSignatures Stuff

        //Param Constants
        public const string PARAM_SignatureField = "signatureField";
        public const string PARAM_IgnoreMeaning = "ignoreMeaning";
        public const string PARAM_IncludeMeaning = "includeMeaning";

        public ClearSignatures()
        {
            RegisterParam(PARAM_SignatureField, "", "Signature Field", Telsatra.AgiliProve.Core.API.Enums.ParamEditorType.FIELDLIST, Telsatra.AgiliProve.Core.API.Enums.ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_IgnoreMeaning, "", "Ignore Meaning", Telsatra.AgiliProve.Core.API.Enums.ParamEditorType.TEXTBOX, Telsatra.AgiliProve.Core.API.Enums.ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_IncludeMeaning, "", "Include Meaning", Telsatra.AgiliProve.Core.API.Enums.ParamEditorType.TEXTBOX, Telsatra.AgiliProve.Core.API.Enums.ParamBlankAction.ErrorOnBlank);
        }

        public const string SHORT_DESC = "Clear Signatures";//Short Description used to save the consequence to the XML file in the CommitTime Things
        public const string LONG_DESC = "Clear signatures on the record.";//User Manual Description

        /*
         * Short Description used to save the consequence to the XML file in the CommitTime Things
         */
        public override String ToString()
        {
            return SHORT_DESC;
        }

        #endregion

        /*
         * By the time PreCommit is run all of the consequences will have been passed and loaded.
         * Think of all pre junk as part of a bigger case where during load you would be setting all the consequences paramaters up for what they need to be and then during PreCommit run internal validation is done while all other PreCommits do there checks, then after all PreCommits pass the Commit method is called on the consequence.
         */
        public override void PreCommit()
        {
        }

        /*
         * Being the actual work the consequence is to do!
         */
        public override void Commit()
        {
            string signatureField = GetParamValue(PARAM_SignatureField);
            string ignoreMeaning = GetParamValue(PARAM_IgnoreMeaning);
            string includeMeaning = GetParamValue(PARAM_IncludeMeaning);

            // The field is blanked first, so it ends up empty if deactivation or formatting throws
            // partway.
            RulesetEntity.SetFieldValue(signatureField, "");

            // Meaning filters are passed as given; their matching is done by the system support.
            List<ISignatureSimple> removedSignatures = RulesetEntity.SystemEntitySupport.DeactivateSignatures(includeMeaning, ignoreMeaning);

            // Each removed signature is separated by a dashed line and its dates use the context's
            // date-time format.
            string signatureRepresentation = RulesetEntity.SystemEntitySupport.BuildSignatureRepresentation(removedSignatures, "\r\n------------------------------\r\n", RulesetEntity.RulesetContext.DTTMFormat);

            RulesetEntity.SetFieldValue(signatureField, signatureRepresentation);
        }

        public void FieldRename(string origName, string newName)
        {
            CheckFieldRenameParam(PARAM_SignatureField, origName, newName);
        }

        public void FieldRemove(string name)
        {
            // A removed field leaves this param blank, which makes it invalid until a new field is
            // chosen.
            if (GetParamValue(PARAM_SignatureField).Equals(name))
            {
                SetParamValue(PARAM_SignatureField, "");
            }
        }
    }
}
