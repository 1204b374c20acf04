/*
 * Defines a ruleset verification that starts an exploratory run by asking the client to open a
 * custom dialog. The constructor registers the configurable parameters, and PopulateControlValue
 * fills the three field-list editors with the Run entity's field mappings. Verification runs once
 * per ruleset context. It executes the configured pre-run consequences, picks the dialog type from
 * the client type, and throws a UIActionResponseException carrying the dialog's type name and the
 * parameter values. That exception is the verification's result, so past the guard Verification
 * never returns normally.
 */
using System;
using System.Windows.Forms;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Models;
using Telsatra.AgiliProve.Core.Ruleset.Verifications;
using Telsatra.AgiliProve.Core.Ruleset.Consequences;
using Telsatra.AgiliProve.ALM.Data.Enums;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.ExploratoryTesting
{
    public class ExploratoryRunVerification : AbstractVerification
    {
        public const string SHORT_DESC = "Exploratory Run";
        public const string LONG_DESC = "Do the Exploratory Run";

        /// <summary>
        /// These keys both register the parameters and name the entries in the Parameters
        /// dictionary sent with the custom UI response, so renaming one changes what the dialog
        /// receives.
        /// </summary>
        public const string PARAM_RunExpField = "fieldRunExploratoryTest";
        public const string PARAM_RunTestersField = "fieldRunTesters";
        public const string PARAM_StepReqLinkage = "stepReqLinkage";
        public const string PARAM_AutoCreateObservation = "autoCreateObservation";
        public const string PARAM_DurationInMinutes = "durationInMinutes";
        public const string PARAM_ObservationUIScaleFactor = "observationScaleFactor";
        public const string PARAM_TestViewFieldInfo = "testViewFieldInfo";
        public const string PARAM_RunViewFieldInfo = "runViewFieldInfo";
        public const string PARAM_StepAddlFieldInfo = "stepAddlFieldInfo";
        public const string PARAM_DefectViewFieldInfo = "defectViewFieldInfo";
        public const string PARAM_PreConsequences = "preConsequences";

        /// <summary>
        /// Returns true only when system is exactly "ALM" and the entity type is "Run" or
        /// "TestSet". The comparisons are case-sensitive, and a null system throws
        /// NullReferenceException.
        /// </summary>
        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            if (system.Equals("ALM"))
            {
                if (rulesetEntityType == "Run"
                    || rulesetEntityType == "TestSet")
                    return true;
            }

            return false;
        }

        public ExploratoryRunVerification()
        {
            // The three FIELDLIST parameters get their combo boxes filled in PopulateControlValue;
            // the rest use the base editor.
            RegisterParam(PARAM_RunExpField, "", "Run Exploratory Test Field:", ParamEditorType.FIELDLIST, ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_RunTestersField, "", "Run Testers Field:", ParamEditorType.FIELDLIST, ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_StepReqLinkage, "", "Step Req Linkage:", ParamEditorType.FIELDLIST, ParamBlankAction.ErrorOnBlank);
            // Defaults are stored as text, so the checkbox defaults hold "True".
            RegisterParam(PARAM_AutoCreateObservation, true.ToString(), "Auto Create First Observation:", ParamEditorType.CHECKBOX, ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_DurationInMinutes, true.ToString(), "Duration In Minutes:", ParamEditorType.CHECKBOX, ParamBlankAction.ErrorOnBlank);
            // The scale factor stays text and is sent on unparsed.
            RegisterParam(PARAM_ObservationUIScaleFactor, "1.0", "Observation UI Scale Factor", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);

            RegisterParam(PARAM_PreConsequences, "", "Pre Run Consequences", ParamEditorType.CONSEQUENCELIST, ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_TestViewFieldInfo, "", "Test View Field List", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_RunViewFieldInfo, "", "Run View Field List", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_StepAddlFieldInfo, "", "Step Addl Fields", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_DefectViewFieldInfo, "", "Defect View Fields", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);
        }

        public override string ToString()
        {
            return SHORT_DESC;
        }

        public override void Verification()
        {
            // The first call in a context sets this local variable, so any later call in the same
            // context returns at once without rerunning the pre-consequences or requesting the
            // dialog again. The flag is set before the consequences run, so a failed pre-process
            // still leaves it set.
            if (RulesetEntity.RulesetContext.GetVariable("ExploratoryRunVerification", RulesetVarType.Local).Equals(true.ToString()))
                return;

            RulesetEntity.RulesetContext.SetVariable("ExploratoryRunVerification", true.ToString(), RulesetVarType.Local);

            // The extended data is cast to List<IConsequence>; any other type throws
            // InvalidCastException.
            var csqList = (System.Collections.Generic.List<IConsequence>)GetParamExtData(PARAM_PreConsequences);
            try
            {
                ConsequenceUtil.RunCsqs(csqList);
            }
            catch (Exception ex)
            {
                // A post-processing message records the exception text before the rethrow, so no
                // run dialog is requested when a pre-run consequence fails.
                RulesetEntity.RulesetContext.AddPostProcessingMessage(new PostProcessMessage("Error During Pre Process", "There was an error during pre-process: " + ex.Message, ""));
                throw;
            }

            string pluginToUse = "";

            // Only HPINTEGRATION selects a dialog type; AGILIPROVE is refused with a failure
            // message.
            ALMClientType clientType = ((IALMAgiliProveSupport)RulesetEntity.RulesetContext.SystemSupport).ClientType;
            switch (clientType)
            {
                case ALMClientType.HPINTEGRATION:
                    pluginToUse = typeof(DlgExploratoryRun).AssemblyQualifiedName;
                    break;
                case ALMClientType.AGILIPROVE:
                    throw UIActionResponseException.CreateFailedShowMessage("Operation Prevented",
                                                                "There is an issue with the system Configuration",
                                                                "Please contact your administration with the details on how you got here",
                                                                "");
            }

            // The custom UI request travels as a thrown exception. Parameters is replaced with a
            // fresh dictionary, and Add would throw ArgumentException on a repeated key.
            var exc = UIActionResponseException.CreateCustomUI(pluginToUse);
            exc.UIActionResponse.Parameters = new System.Collections.Generic.Dictionary<string, string>();
            exc.UIActionResponse.Parameters.Add(PARAM_RunExpField, GetParamValue(PARAM_RunExpField));
            exc.UIActionResponse.Parameters.Add(PARAM_RunTestersField, GetParamValue(PARAM_RunTestersField));
            exc.UIActionResponse.Parameters.Add(PARAM_StepReqLinkage, GetParamValue(PARAM_StepReqLinkage));
            exc.UIActionResponse.Parameters.Add(PARAM_AutoCreateObservation, GetParamValue(PARAM_AutoCreateObservation));
            // This value goes through GetParamValueBool and back to string, so the dialog receives
            // "True" or "False" rather than the raw stored text.
            exc.UIActionResponse.Parameters.Add(PARAM_DurationInMinutes, GetParamValueBool(PARAM_DurationInMinutes).ToString());
            exc.UIActionResponse.Parameters.Add(PARAM_ObservationUIScaleFactor, GetParamValue(PARAM_ObservationUIScaleFactor));
            // The four view-field lists pass through RulesetEntity.ParseTokens before sending; the
            // other values go as stored.
            exc.UIActionResponse.Parameters.Add(PARAM_TestViewFieldInfo, RulesetEntity.ParseTokens(GetParamValue(PARAM_TestViewFieldInfo)));
            exc.UIActionResponse.Parameters.Add(PARAM_RunViewFieldInfo, RulesetEntity.ParseTokens(GetParamValue(PARAM_RunViewFieldInfo)));
            exc.UIActionResponse.Parameters.Add(PARAM_StepAddlFieldInfo, RulesetEntity.ParseTokens(GetParamValue(PARAM_StepAddlFieldInfo)));
            exc.UIActionResponse.Parameters.Add(PARAM_DefectViewFieldInfo, RulesetEntity.ParseTokens(GetParamValue(PARAM_DefectViewFieldInfo)));
            throw exc;
        }

        /// <summary>
        /// Only the three FIELDLIST parameters are customised. Each combo becomes a non-editable
        /// drop-down listing the Run entity's field mappings, with the stored value set as its
        /// text, and every other parameter uses the base implementation.
        /// </summary>
        public override void PopulateControlValue(int paramIndex, Control ctrl)
        {
            String paramName = GetParamName(paramIndex);

            switch (paramName)
            {
                // The casts assume the editor control is a ComboBox; any other control throws
                // InvalidCastException.
                case PARAM_RunExpField:
                    ((ComboBox)ctrl).DropDownStyle = ComboBoxStyle.DropDownList;
                    ((ComboBox)ctrl).Items.Clear();
                    ((ComboBox)ctrl).Items.AddRange(RulesetEntity.RulesetContext.GetRulesetEntity("Run").GetFieldMappingList().ToArray());
                    ((ComboBox)ctrl).Text = GetParamValue(paramName);
                    break;
                case PARAM_RunTestersField:
                    ((ComboBox)ctrl).DropDownStyle = ComboBoxStyle.DropDownList;
                    ((ComboBox)ctrl).Items.Clear();
                    ((ComboBox)ctrl).Items.AddRange(RulesetEntity.RulesetContext.GetRulesetEntity("Run").GetFieldMappingList().ToArray());
                    ((ComboBox)ctrl).Text = GetParamValue(paramName);
                    break;
                case PARAM_StepReqLinkage:
                    ((ComboBox)ctrl).DropDownStyle = ComboBoxStyle.DropDownList;
                    ((ComboBox)ctrl).Items.Clear();
                    ((ComboBox)ctrl).Items.AddRange(RulesetEntity.RulesetContext.GetRulesetEntity("Run").GetFieldMappingList().ToArray());
                    ((ComboBox)ctrl).Text = GetParamValue(paramName);
                    break;
                default:
                    base.PopulateControlValue(paramIndex, ctrl);
                    break;
            }
        }
    }
}
