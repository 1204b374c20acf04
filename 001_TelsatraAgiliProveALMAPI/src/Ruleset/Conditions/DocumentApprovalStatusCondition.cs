/*
 * A condition for requirements under ALM that passes when the requirement's parent is of the
 * "Document" type and that parent's approval status is in a configured list. The status field name
 * is translated through the entity's field mapping, and the parent is found through RQ_FATHER_ID.
 * The field is then read with GetExtReqField for the parent's type id and compared against the
 * list.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.Ruleset.Conditions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Conditions
{
    public class DocumentApprovalStatusCondition : AbstractCondition
    {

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

        public const String SHORT_DESC = "Document Approval Status";
        public const String LONG_DESC = "Will return true if the document approval status matches one of the items";

        public const String PARAM_ApprStatusField = "apprStatusField";
        public const String PARAM_StatusValues = "statusValues";

        public DocumentApprovalStatusCondition()
        {

            RegisterParam(PARAM_ApprStatusField, "APPROVAL_STATUS",
                "Approval Status Field",ParamEditorType.FIELDLIST, ParamBlankAction.ErrorOnBlank);

            // The default list is "Draft,Rework", and the list is not token-parsed before use.
            RegisterParam(PARAM_StatusValues, "Draft,Rework",
                "Approval Status Values", ParamEditorType.TEXTBOX);
        }

        public override string Name
        {
            get { return SHORT_DESC; }
        }

        public override String ToString()
        {
            return "Document Approval Status <<" + GetParamValue(PARAM_StatusValues) + ">>";
        }

        public override bool CheckCondition()
        {
            IRequirementSystemEntitySupport ss = (IRequirementSystemEntitySupport)RulesetEntity.SystemEntitySupport;

            String extReqField = RulesetEntity.GetFieldName(GetParamValue(PARAM_ApprStatusField));
            String statVal = GetParamValue(PARAM_StatusValues);
            
            // Empty entries are dropped, so "Draft,,Rework" yields two values. Surrounding spaces
            // are kept, and Contains compares exactly and case-sensitively.
            List<String> fatherStatusValues = statVal
                .Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();

            String reqTypeId = "";
            // IsParentReqType also returns the parent's type id through reqTypeId, and that id
            // selects where the approval field is read. A requirement whose parent is not a
            // Document fails.
            if (ss.IsParentReqType("Document", ss.GetFieldValue("RQ_FATHER_ID"), out reqTypeId))
            {
                String apprVal = ss.GetExtReqField(reqTypeId, extReqField);
                // Example: with the list "Draft,Rework", the status "Rework" gives true, while
                // "rework" or "Approved" falls through to false.
                if (fatherStatusValues.Contains(apprVal)) return true;
            }

            return false;
        }
        
    }

}
