/*
 * Sets a field on the current requirement from a field of the external document it refers to.
 * Commit reads the document id from the field named by the id parameter. It fetches the document
 * field for that id with GetExtReqField and writes the value into the target field. PreCommit
 * first runs the modify hook for the target field.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.Ruleset.Consequences;
using System;
using System.Linq;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Consequences
{
    public class CoyFieldFromDocumentConsequence : AbstractConsequence
    {
        public const string SHORT_DESC = "Copy Field From Document";
        public const string LONG_DESC = "Will set a field to the value from the document field.";

        public const string PARAM_DocAlmIdField = "docAlmIdField";
        public const string PARAM_DocField = "docField";
        public const string PARAM_TargetField = "targetField";

        /// <summary>
        /// Enabled only when system is exactly "ALM" and the entity type is exactly "Req".
        /// String.Equals here is case sensitive.
        /// </summary>
        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            if (system.Equals("ALM"))
            {
                if (rulesetEntityType.Equals("Req"))
                {
                    return true;
                }
            }
            return false;
        }


        public CoyFieldFromDocumentConsequence()
        {
            // Only the id field has a default, DOC_ALM_ID. None of the three parameters is
            // required.
            RegisterParam(PARAM_DocAlmIdField, "DOC_ALM_ID", "Document ALM Id Field", ParamEditorType.FIELDLIST, ParamBlankAction.IgnoreBlank);
            RegisterParam(PARAM_DocField, "", "Document Field", ParamEditorType.FIELDLIST, ParamBlankAction.IgnoreBlank);
            RegisterParam(PARAM_TargetField, "", "Target Field", ParamEditorType.FIELDLIST, ParamBlankAction.IgnoreBlank);
        }

        public override string ToString()
        {
            // Shows the configured target field between << and >>. For example, a target of RQ_X
            // gives "Copy Field From Document<<RQ_X>>".
            return "Copy Field From Document<<" + GetParamValue(PARAM_TargetField) + ">>";
        }

        public override void PreCommit()
        {
            string targetField = GetParamValue(PARAM_TargetField);
            // The hook gets the raw parameter value, while Commit maps it through GetFieldName
            // before writing.
            RulesetEntity.SystemEntitySupport.PreFieldModifyHook(targetField);
                       
        }

        public override void Commit()
        {
            IRequirementSystemEntitySupport tSupport = (IRequirementSystemEntitySupport)RulesetEntity.SystemEntitySupport;

            string docIdFieldName = RulesetEntity.GetFieldName(GetParamValue(PARAM_DocAlmIdField));
            string docAlmId = tSupport.GetFieldValue(docIdFieldName);
            // The document field parameter is passed as stored, not mapped through GetFieldName
            // like the id and target fields.
            string docFieldValue = tSupport.GetExtReqField(docAlmId, GetParamValue(PARAM_DocField));
            string targetField = RulesetEntity.GetFieldName(GetParamValue(PARAM_TargetField));
            tSupport.SetFieldValue(targetField, docFieldValue);
        }
    }
}
