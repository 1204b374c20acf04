/*
 * Shows a field-editing dialog during PreCommit and posts the entity once the user confirms. A
 * non-empty error config aborts immediately with its text. Otherwise the field config JSON becomes
 * the list of fields the dialog shows. Token parsing is applied to the title, the field config and
 * the error config, but not to the field change value. Only the integration client runs this path;
 * the AgiliProve client type always fails with a configuration message, and Commit does nothing.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing.Design;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Ruleset.Consequences.CustomUI;
using static Telsatra.AgiliProve.ALM.API.Ruleset.Consequences.CustomUI.PnlEditFields;
using Telsatra.AgiliProve.ALM.Data.Enums;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using Telsatra.AgiliProve.Core.API.Models;
using Telsatra.AgiliProve.Core.Ruleset.Consequences;
using Newtonsoft.Json;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Consequences
{
    public class EditFieldConsequence : AbstractConsequence
    {
        public const string SHORT_DESC = "Edit Fields";
        public const string LONG_DESC = "Will show dialog and expect user to edit fields";
        public const string PARAM_DialogTitle = "dialogTitle";
        public const string PARAM_FieldConfig = "fieldConfig";
        public const string PARAM_FieldChange = "fieldChange";
        public const string PARAM_ErrorConfig = "errorConfig";

        #region "Static section"
        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            return system.Equals("ALM");
        }
        #endregion

        public EditFieldConsequence()
        {
            RegisterParam(PARAM_DialogTitle, "Modify Defect", "Dialog Title");
            // These defaults are tokens. #FieldConfig# and #ErrorConfig# are expanded by
            // ParseTokens, while the field change value is handed to the dialog as stored, without
            // parsing.
            RegisterParam(PARAM_FieldConfig, "#FieldConfig#", "Field Config");
            RegisterParam(PARAM_FieldChange, "#FieldChange#", "Field Change");
            RegisterParam(PARAM_ErrorConfig, "#ErrorConfig#", "Error Config");
        }
        public override string ToString()
        {
            return SHORT_DESC;
        }
        public override void PreCommit()
        {
            IALMSystemSupport alm = (IALMSystemSupport)RulesetEntity.RulesetContext.SystemSupport;
            // Client types other than the two listed match no case, so PreCommit returns without
            // effect.
            switch(alm.ClientType)
            {
                case ALMClientType.HPINTEGRATION:
                    Dictionary<string, object> dictionary = new Dictionary<string, object>();
                    string fieldConfigJson = RulesetEntity.ParseTokens(GetParamValue(PARAM_FieldConfig));
                    string errorConfigMsg = RulesetEntity.ParseTokens(GetParamValue(PARAM_ErrorConfig));
                    //Error
                    if (!string.IsNullOrEmpty(errorConfigMsg))
                    {
                        UIActionResponseException ex = UIActionResponseException.CreateFailedShowMessage("Abort", $"{errorConfigMsg}");
                        throw ex;
                    }
                    // An empty config, or a JSON array with no entries, skips both the dialog and
                    // the post, leaving PreCommit with no effect.
                    if (!string.IsNullOrEmpty(fieldConfigJson))
                    {
                        List<FieldInfo> fieldConfig = JsonConvert.DeserializeObject<List<FieldInfo>>(fieldConfigJson);
                        if (fieldConfig.Count > 0)
                        {
                            // The dialog receives its inputs through this dictionary, under the
                            // keys "Fields" and "FieldChange".
                            dictionary.Add("Fields", fieldConfig);
                            dictionary.Add("FieldChange", GetParamValue(PARAM_FieldChange));
                            DlgEditField dlgEditField = new DlgEditField(alm, RulesetEntity, dictionary);
                            dlgEditField.Text = RulesetEntity.ParseTokens(GetParamValue(PARAM_DialogTitle));
                            // The Global variable is set only while the dialog is open, so other
                            // rules can tell that this dialog is running.
                            RulesetEntity.RulesetContext.SetVariable("AP_DlgEditField", true.ToString(), RulesetVarType.Global);
                            DialogResult result = dlgEditField.ShowDialog();
                            RulesetEntity.RulesetContext.RemoveVariable("AP_DlgEditField", RulesetVarType.Global);
                            // Any result other than OK, such as closing the dialog, is treated as
                            // a cancel and throws, so the post below never runs.
                            if (result != DialogResult.OK)
                            {
                                UIActionResponseException ex = UIActionResponseException.CreateFailedShowMessage("Cancelled", "Updates were cancelled");
                                throw ex;
                            }
                            (RulesetEntity.SystemEntitySupport as ISystemEntitySupport).Post(RulesetEntity.RulesetEntityType, true);
                        }
                    }
                    break;
                case ALMClientType.AGILIPROVE:
                    throw UIActionResponseException.CreateFailedShowMessage("Operation Prevented", "There is an issue with the system Configuration", "Please contact your administration with the details on how you got here");
            }
        }
        public override void Commit()
        {
        }
    }
}
