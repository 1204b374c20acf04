/*
 * Shows a field-editing dialog when the desktop integration client runs the ruleset, then either
 * posts the entity or rolls it back. Verification guards itself with a global variable keyed by a
 * GUID that the constructor creates, so each instance shows its dialog at most once while that
 * flag stays set. The field list comes from a JSON parameter whose tokens are expanded first. The
 * dialog receives the list through a variables dictionary, and a global AP_DlgEditField flag is
 * held only while the dialog is open. Cancelling refreshes the entity and throws a failure
 * message, while OK posts the entity.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Ruleset.Consequences.CustomUI;
using Telsatra.AgiliProve.ALM.API.Utilities.Attributes;
using Telsatra.AgiliProve.ALM.Data.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.Listeners;
using Telsatra.AgiliProve.Core.Ruleset.Verifications;
using Newtonsoft.Json;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications
{
    /// <summary>
    /// Class EditField.
    /// Implements the <see cref="AbstractVerification" />
    /// </summary>
    /// <seealso cref="AbstractVerification" />
    public class EditFieldVerification : AbstractVerification
    {
        public const string SHORT_DESC = "Edit Fields";
        public const string LONG_DESC = "Edit Fields";

        /// <summary>
        /// Parameter keys used with RegisterParam and GetParamValue; stored values are read back
        /// under these names.
        /// </summary>
        public const string PARAM_DialogTitle = "dialogTitle";
        public const string PARAM_FieldConfig = "fieldConfig";

        /// <summary>
        /// Enabled for every entity type on the ALM system; rulesetEntityType is not consulted.
        /// </summary>
        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            if (system.Equals(ALMSystemType.ALM.ToString()))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Key of this instance's global "already shown" flag. It is unique per instance, so two
        /// edit-field rules in one ruleset keep separate flags.
        /// </summary>
        private string _guid = "";

        /// <summary>
        /// default constructor, registers inputs
        /// </summary>
        public EditFieldVerification() : base()
        {
            base.RegisterParam(PARAM_DialogTitle, "Modify Defect", "Dialog Title", Core.API.Enums.ParamEditorType.TEXTBOX, Core.API.Enums.ParamBlankAction.IgnoreBlank);
            // The default is a token that ParseTokens expands at run time, so the JSON can come
            // from elsewhere in the ruleset instead of being typed here.
            base.RegisterParam(PARAM_FieldConfig, "#FieldConfig#", "Field Config", Core.API.Enums.ParamEditorType.TEXTBOX, Core.API.Enums.ParamBlankAction.IgnoreBlank);
            _guid = Guid.NewGuid().ToString();
        }
        public override string ToString()
        {
            return SHORT_DESC;
        }
        
        /// <summary>
        /// If criteria not met, throws verification exception.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public override void Verification()
        {
            // The flag is set before the dialog opens, so any re-entry in the same context returns
            // here without showing the dialog again.
            if (RulesetEntity.RulesetContext.GetVariable(_guid, Core.API.Enums.RulesetVarType.Global).Equals("True"))
                return;

            RulesetEntity.RulesetContext.SetVariable(_guid, "True", Core.API.Enums.RulesetVarType.Global);

            // ClientType is read through a second cast to IALMAgiliProveSupport, so the system
            // support object must implement both interfaces.
            IALMSystemSupport system = (IALMSystemSupport)RulesetEntity.RulesetContext.SystemSupport;

            switch (((IALMAgiliProveSupport) system).ClientType)
            {
                case ALMClientType.HPINTEGRATION:
                    {
                        // Create variables required by the dialog
                        var variables = new Dictionary<string, object>();
                        // If the config is blank after token expansion there is nothing to edit:
                        // the case breaks and the verification passes without posting.
                        string fieldConfig = RulesetEntity.ParseTokens(GetParamValue(PARAM_FieldConfig));

                        if (!String.IsNullOrEmpty(fieldConfig))
                        {
                            // The expected JSON is an array of FieldInfo objects; an empty array
                            // also skips the dialog and the post.
                            List<PnlEditFields.FieldInfo> fields = JsonConvert.DeserializeObject<List<PnlEditFields.FieldInfo>>(fieldConfig);
                            if (fields.Count > 0)
                            {
                                variables.Add("Fields", fields);
                                // FieldChange starts as an empty JSON array string for the dialog
                                // to fill.
                                variables.Add("FieldChange", "[]");

                                // Marks that the edit dialog is open; it is removed as soon as
                                // ShowDialog returns, whatever the result.
                                RulesetEntity.RulesetContext.SetVariable("AP_DlgEditField",
                                    "True", Core.API.Enums.RulesetVarType.Global);
                                DlgEditField dialog = new DlgEditField(system, RulesetEntity, variables);
                                dialog.Text = RulesetEntity.ParseTokens(GetParamValue(PARAM_DialogTitle));
                                var result = dialog.ShowDialog();

                                RulesetEntity.RulesetContext.RemoveVariable("AP_DlgEditField",
                                    Core.API.Enums.RulesetVarType.Global);
                                // Any result other than OK, such as Cancel or closing the window,
                                // discards edits by refreshing the entity before failing the
                                // action. Only OK reaches the Post call that follows.
                                if (result != DialogResult.OK)
                                {
                                    UIActionResponseException e =
                                        UIActionResponseException.CreateFailedShowMessage("Cancelled",
                                            "Updates were cancelled");
                                    ((IALMSystemEntitySupport)RulesetEntity.SystemEntitySupport).Refresh();
                                    throw e;
                                }

                                ((IALMSystemEntitySupport)RulesetEntity.SystemEntitySupport).Post(RulesetEntity.RulesetEntityType, true);

                            }
                        }

                        break;
                    }

                // A client type other than these two falls through, and the verification passes
                // silently.
                case ALMClientType.AGILIPROVE:
                    throw UIActionResponseException.CreateFailedShowMessage("Operation Prevented",
                        "There is an issue with the system Configuration",
                        "Please contact your administration with the details on how you got here");
            }
        }
    }
}
