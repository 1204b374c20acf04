/*
 * Increments a field value of the form "major" or "major.minor". PreCommit calls the entity's
 * modify hook when the entity has an Id, then checks that each numeric part parses and throws a
 * user-facing failure if not. Commit reads the field again, parses it with int.Parse, bumps either
 * part, formats the result and writes it back. Commit relies on that earlier check; if the value
 * no longer parses by then, int.Parse throws.
 */
using System;
using System.Linq;

using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Exceptions;

namespace Telsatra.AgiliProve.Core.Ruleset.Consequences
{
    public class IncrementFieldConsequence : AbstractConsequence
    {
        public const String SHORT_DESC = "Increment Field";
        public const String LONG_DESC = "Increment a field.";

        public const String PARAM_FieldName = "fieldName";
        public const String PARAM_IncrementMajor = "incrementMajor";
        public const String PARAM_ForceDecimalView = "forceDecimalView";

        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            // Not offered for "CONTEXT_RULESET_ENTITY"; every other entity type returns true.
            if (rulesetEntityType.Equals("CONTEXT_RULESET_ENTITY"))
            {
                return false;
            }
            return true;
        }

        public IncrementFieldConsequence()
            : base()
        {
            RegisterParam(PARAM_FieldName, "", "Field Name", Telsatra.AgiliProve.Core.API.Enums.ParamEditorType.FIELDLIST, Telsatra.AgiliProve.Core.API.Enums.ParamBlankAction.ErrorOnBlank);
            // By default the major part is incremented and no decimal part is forced.
            RegisterParam(PARAM_IncrementMajor, true.ToString(), "Increment Major", Telsatra.AgiliProve.Core.API.Enums.ParamEditorType.CHECKBOX, Telsatra.AgiliProve.Core.API.Enums.ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_ForceDecimalView, false.ToString(), "Force Decimal View", Telsatra.AgiliProve.Core.API.Enums.ParamEditorType.CHECKBOX, Telsatra.AgiliProve.Core.API.Enums.ParamBlankAction.ErrorOnBlank);
        }

        public override string ToString()
        {
            return "Increment Field<<" + GetParamValue(PARAM_FieldName) +">>";
        }

        /// <summary>
        /// Only checks that the value parses, so that Commit's int.Parse calls do not fail; an
        /// entity with no Id skips only the modify hook.
        /// </summary>
        public override void PreCommit()
        {
            String entId = RulesetEntity.SystemEntitySupport.Id;
            string sFieldName = GetParamValue(PARAM_FieldName);

            // The hook runs only for an entity with a non-null, non-empty Id.
            if ((entId != null) && (entId.Length > 0))
            {
                RulesetEntity.SystemEntitySupport.PreFieldModifyHook(sFieldName);
            }
            {
                // This block runs in every case; the validation does not depend on the Id.
                string sValue = RulesetEntity.GetFieldValue(sFieldName);

                // The parsed numbers are discarded; only whether each part parses matters here.
                int i = 0;
                if (sValue.Contains("."))
                {
                    String major = sValue.GetTextBefore(".");
                    String minor = sValue.GetTextAfter(".");

                    if (!int.TryParse(major, out i))
                    {
                        throw UIActionResponseException.CreateFailedShowMessage("Increment Field Failed", "Unable to parse and increment field value <" + sValue + ">.");
                    }

                    if (!int.TryParse(minor, out i))
                    {
                        throw UIActionResponseException.CreateFailedShowMessage("Increment Field Failed", "Unable to parse and increment field value <" + sValue + ">.");
                    }
                }
                else
                {
                    if (!int.TryParse(sValue, out i))
                    {
                        throw UIActionResponseException.CreateFailedShowMessage("Increment Field Failed", "Unable to parse and increment field value <" + sValue + ">.");
                    }

                }
            }
        }

        public override void Commit()
        {
            String sFieldName = GetParamValue(PARAM_FieldName);
            String sValue = RulesetEntity.GetFieldValue(sFieldName);
            bool bIncrementMajor = GetParamValueBool(PARAM_IncrementMajor);
            bool bForceDecimalView = GetParamValueBool(PARAM_ForceDecimalView);
            int major = 0;
            int minor = 0;

            // Splits at "." into major and minor; a value with no "." is all major and its minor
            // stays 0.
            if (sValue.Contains("."))
            {
                String sMajor = sValue.GetTextBefore(".");
                String sMinor = sValue.GetTextAfter(".");

                major = int.Parse(sMajor);
                minor = int.Parse(sMinor);
            }
            else
            {
                major = int.Parse( sValue );
            }

            // Incrementing major resets minor: "3.4" becomes "4". Otherwise only minor grows:
            // "3.4" becomes "3.5" and "7" becomes "7.1".
            if (bIncrementMajor)
            {
                ++major;
                minor = 0;
            }
            else
            {
                ++minor;
            }

            String sNewValue = major.ToString();

            // The decimal part is written when it is non-zero or forced, so with Force Decimal
            // View "3.4" incremented on major becomes "4.0".
            if (bForceDecimalView || (minor != 0))
            {
                sNewValue += "." + minor.ToString();
            }

            RulesetEntity.SetFieldValue(sFieldName, sNewValue);
        }

    }
}
