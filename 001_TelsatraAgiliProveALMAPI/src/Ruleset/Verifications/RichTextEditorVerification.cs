/*
 * Asks the host to open a rich-text editor for one field of the current entity, passing the editor
 * settings as string parameters. Verification runs once while the global
 * RichTextEditorVerificationAlreadyShown flag is set. It picks the editor type for the desktop
 * integration client and fails for the AGILIPROVE client. It then throws a CustomUI response
 * carrying the target variable, field name, title, blank rule, page width and UI scale. That throw
 * is the normal exit, not an error: the host handles the response and shows the editor.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Const;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Utilities.Attributes;
using Telsatra.AgiliProve.ALM.Data.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.Listeners;
using Telsatra.AgiliProve.Core.Ruleset.Verifications;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications
{
    /// <summary>
    /// RichText Editor Verification class.
    /// Implements the <see cref="AbstractVerification" />
    /// </summary>
    /// <seealso cref="AbstractVerification" />
    public class RichTextEditorVerification : AbstractVerification
    {
        public const string SHORT_DESC = "Rich Text Editor";
        public const string LONG_DESC = "Edit value of field in Rich Text Editor UI Dialog";

        /// <summary>
        /// Keys for the six registered parameters. The response uses its own capitalised keys, such
        /// as TargetVariable.
        /// </summary>
        public const string PARAM_TargetVariable = "targetVariable";
        public const string PARAM_FieldName = "fieldName";
        public const string PARAM_Title = "title";
        public const string PARAM_AllowBlank = "allowBlank";
        public const string PARAM_EditorPageWidth = "editorPageWidth";
        public const string PARAM_UIScale = "uiScale";

        /// <summary>
        /// Returns true on ALM for Req, Test, TestSet, Run or Defect only.
        /// </summary>
        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            if (system.Equals(ALMSystemType.ALM.ToString()))
            {
                if (!(!rulesetEntityType.Equals(RulesetEntityType.Req) &&
                    !rulesetEntityType.Equals(RulesetEntityType.Test) &&
                    !rulesetEntityType.Equals(RulesetEntityType.TestSet) &&
                    !rulesetEntityType.Equals(RulesetEntityType.Run)) ||
                     rulesetEntityType.Equals(RulesetEntityType.Defect))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// default constructor, registers inputs
        /// </summary>
        public RichTextEditorVerification() : base()
        {
            // Defaults are target variable "RichText", blank allowed, page width "4.0" and UI
            // scale "1.5". Width and scale stay as text and are passed through unparsed.
            base.RegisterParam(PARAM_TargetVariable, "RichText", "Target Variable:", Core.API.Enums.ParamEditorType.TEXTBOX, Core.API.Enums.ParamBlankAction.WarnOnBlank);
            base.RegisterParam(PARAM_FieldName, "", "Field Name:", Core.API.Enums.ParamEditorType.FIELDLIST, Core.API.Enums.ParamBlankAction.WarnOnBlank);
            base.RegisterParam(PARAM_Title, "", "Title:", Core.API.Enums.ParamEditorType.TEXTBOX, Core.API.Enums.ParamBlankAction.WarnOnBlank);
            base.RegisterParam(PARAM_AllowBlank, "True", "Allow Blank:", Core.API.Enums.ParamEditorType.CHECKBOX, Core.API.Enums.ParamBlankAction.WarnOnBlank);
            base.RegisterParam(PARAM_EditorPageWidth, "4.0", "Editor Page Width:", Core.API.Enums.ParamEditorType.TEXTBOX, Core.API.Enums.ParamBlankAction.WarnOnBlank);
            base.RegisterParam(PARAM_UIScale, "1.5", "UI Scale:", Core.API.Enums.ParamEditorType.TEXTBOX, Core.API.Enums.ParamBlankAction.WarnOnBlank);
        }

        public override string ToString()
        {
            return SHORT_DESC;
        }

        /// <summary>
        /// If criteria not met, throws verification exception.
        /// </summary>
        public override void Verification()
        {
            // The flag name is fixed, so all rich-text editor rules share it within the global
            // context, and only the first one to run there opens an editor.
            if (RulesetEntity.RulesetContext.GetVariable("RichTextEditorVerificationAlreadyShown", Core.API.Enums.RulesetVarType.Global).Equals("True"))
                return;

            RulesetEntity.RulesetContext.SetVariable("RichTextEditorVerificationAlreadyShown", "True", Core.API.Enums.RulesetVarType.Global);

            // Left empty for client types other than the two below; the response is still built
            // and thrown with it.
            string customUIType = "";
            switch (((IALMSystemSupport)RulesetEntity.RulesetContext.SystemSupport).ClientType)
            {
                case ALMClientType.HPINTEGRATION:
                    {
                        customUIType = typeof(API.Ruleset.UI.RichTextEditor.DlgRichTextEditor).AssemblyQualifiedName;
                        break;
                    }
                case ALMClientType.AGILIPROVE:
                    {
                        // The AGILIPROVE client has no editor here, so the action is refused
                        // before any response is built.
                        throw UIActionResponseException.CreateFailedShowMessage("Operation Prevented", 
                            "There is an issue with the system Configuration",
                            "Please contact your administration with the details on how you got here");
                    }
            }

            UIActionResponseException e = UIActionResponseException.CreateCustomUI(customUIType);
            // The parameter map is replaced with a fresh dictionary, so each key below is added
            // exactly once; a repeated Add on the same key would throw.
            e.UIActionResponse.Parameters = new Dictionary<string, string>();
            e.UIActionResponse.Parameters.Add("TargetVariable", GetParamValue(PARAM_TargetVariable));
            e.UIActionResponse.Parameters.Add("FieldName", GetParamValue(PARAM_FieldName));
            // Only the title is token-expanded; the field name and target variable are sent as
            // stored.
            e.UIActionResponse.Parameters.Add("Title", RulesetEntity.ParseTokens(GetParamValue(PARAM_Title)));
            // GetParamValueBool turns the checkbox value into a bool, and ToString then gives
            // "True" or "False".
            e.UIActionResponse.Parameters.Add("AllowBlank", GetParamValueBool(PARAM_AllowBlank).ToString());
            e.UIActionResponse.Parameters.Add("EditorPageWidth", GetParamValue(PARAM_EditorPageWidth));
            e.UIActionResponse.Parameters.Add("UIScale", GetParamValue(PARAM_UIScale));

            throw e;
        }
    }
}
