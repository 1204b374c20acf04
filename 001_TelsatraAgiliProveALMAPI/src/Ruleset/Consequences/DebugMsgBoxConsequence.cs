/*
 * Debug consequence that, during PreCommit, shows a message box with the title and message
 * parameters after token substitution, and only when the ALM client type is the integration
 * client. The AgiliProve client and any other client type show nothing, and Commit does nothing.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using Telsatra.AgiliProve.ALM.Data.Enums;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.Ruleset.Consequences;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.System;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Consequences
{
    public class DebugMsgBoxConsequence : AbstractConsequence
    {
        public const string SHORT_DESC = "Debug:Show Message Box";
        public const string LONG_DESC = "Note: will only work in integration client.";

        public const string PARAM_Title = "title";
        public const string PARAM_Message = "message";

        #region "Static section"
        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            return system.Equals("ALM");
        }
        #endregion

        public DebugMsgBoxConsequence()
        {
            // The title has a fixed default and must not be blank; the message may be left blank.
            RegisterParam(PARAM_Title, "Debug Message", "Title", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_Message, "", "Message");
        }
        public override string ToString()
        {
            // Uses the raw parameter values before ParseTokens, so tokens appear unexpanded in the
            // tree label.
            return $"Debug:Show Message Box<<{GetParamValue(PARAM_Title)} // {GetParamValue(PARAM_Message)}>>";
        }

        [ExcludeFromCodeCoverage]
        public override void PreCommit()
        {
            switch (((IALMAgiliProveSupport)RulesetEntity.RulesetContext.SystemSupport).ClientType)
            {
                case ALMClientType.HPINTEGRATION:
                    // MessageBox.Show takes the body text first and the caption second, so the
                    // message parameter is the body and the title parameter is the caption.
                    MessageBox.Show(RulesetEntity.ParseTokens(GetParamValue(PARAM_Message)), RulesetEntity.ParseTokens(GetParamValue(PARAM_Title)));
                    break;
                case ALMClientType.AGILIPROVE:
                    break;
            }
        }
        public override void Commit()
        {
        }
    }
}
