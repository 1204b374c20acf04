/*
 * Copies the linked entities of one defect to another. Both ids come from parameters that may
 * contain tokens. Commit resolves them with ParseTokens and hands them to CopyLinkedEntities on
 * the defect entity support. PreCommit does nothing.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.Ruleset.Consequences;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Consequences
{
    public class CopyDefectLinkedEntitiesConsequence : AbstractConsequence
    {
        public const string SHORT_DESC = "Copy Defect Linked Entities Coverage";
        public const string LONG_DESC = "Copy one Defect's Linked Entities to another defect.";

        public const string PARAM_SourceDefectId = "sourceDefectId";
        public const string PARAM_TargetDefectId = "targetDefectId";


        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            return rulesetEntityType == "Defect";
        }

        public CopyDefectLinkedEntitiesConsequence()
        {
            // Both parameters default to empty and may be left blank, and nothing here checks that
            // either resolves to an id.
            RegisterParam(PARAM_SourceDefectId, "", "Source Defect Id", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
            RegisterParam(PARAM_TargetDefectId, "", "Target Defect Id", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
        }

        public override string ToString()
        {
            return SHORT_DESC;
        }

        public override void PreCommit()
        {
        }

        public override void Commit()
        {
            // The values are the source and target defect ids after token parsing. They are passed
            // on as strings without any check.
            string sourceTestId = RulesetEntity.ParseTokens(GetParamValue(PARAM_SourceDefectId));
            string targetTestId = RulesetEntity.ParseTokens(GetParamValue(PARAM_TargetDefectId));
            IDefectSystemEntitySupport tSupport = (IDefectSystemEntitySupport)RulesetEntity.SystemEntitySupport;
            tSupport.CopyLinkedEntities(sourceTestId, targetTestId, true);
        }
    }
}
