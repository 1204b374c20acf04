/*
 * Shows a message box once per transaction for the HP integration client. The constructor gives
 * each instance a fresh GUID, which serves as the name of a transaction flag. Verification returns
 * at once when that flag is "True". Otherwise it sets the flag first and then, for HPINTEGRATION,
 * shows the token-expanded message and title in a WinForms OK box. Other client types only get the
 * flag set and see nothing.
 */
using System;
using System.Windows.Forms;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.Ruleset.Verifications;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications
{
    public class ShowMessageBoxVerification : AbstractVerification
    {
        public const string SHORT_DESC = "Show Messagebox";
        public const string LONG_DESC = "Show Messagebox";
        private const string PARAM_Title = "title";
        private const string PARAM_Message = "message";

        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            // Enabled for every entity type on ALM.
            if (system.Equals("ALM"))
            {
                return true;
            }
            return false;
        }

        private string _guid = "";
        
        public ShowMessageBoxVerification()
        {
            RegisterParam(PARAM_Title, "", "Title", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_Message, "", "Message", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);
            // A per-instance GUID gives two message-box steps in one ruleset separate flags. A
            // repeated run of the same instance finds its own flag and skips.
            _guid = Guid.NewGuid().ToString();
        }

        public override string ToString()
        {
            return "Show Messagebox";
        }

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public override void Verification()
        {
            if (RulesetEntity.RulesetContext.GetVariable(_guid, RulesetVarType.Transaction).Equals((true.ToString())))
                return;

            // The flag is set before the box is shown, so a later pass of the ruleset in the same
            // transaction does not show it again.
            RulesetEntity.RulesetContext.SetVariable(_guid, true.ToString(), RulesetVarType.Transaction);

            switch (((IALMAgiliProveSupport)RulesetEntity.RulesetContext.SystemSupport).ClientType)
            {
                case Data.Enums.ALMClientType.HPINTEGRATION:
                    {
                        var message = RulesetEntity.ParseTokens(GetParamValue(PARAM_Message));
                        var title = RulesetEntity.ParseTokens(GetParamValue(PARAM_Title));
                        // MessageBox.Show blocks the calling thread until the user presses OK.
                        MessageBox.Show(message, title, MessageBoxButtons.OK);
                        break;
                    }
            }
        }
    }
}
