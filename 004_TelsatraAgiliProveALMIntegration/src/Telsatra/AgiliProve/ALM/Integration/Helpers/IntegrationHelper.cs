/*
 * Tells the ruleset that a named dialog has opened or closed. It stores the state globally, then
 * exposes the name and state as local variables only while the ContextDialog executable runs. It
 * removes those variables, then shows any queued post-processing messages in a PostProcessUI
 * dialog.
 */
using System.Net.Http;
using Telsatra.AgiliProve.ALM.Integration.UI;

namespace Telsatra.AgiliProve.ALM.Integration.Helpers
{
    public static class IntegrationHelper
    {
        public static void DoPostProcessing(API.Interfaces.UI.Service.IAlmContext almContext)
        {
            // No dialog is built when nothing is queued.
            if (almContext.RulesetContext.GetPostProcessingMessageCount() > 0)
            {
                PostProcessUI ppui = new PostProcessUI(almContext.RulesetContext.GetPostProcessingMessages());
                ppui.ShowDialog();
            }
        }
        public static void DialogBox(API.Interfaces.UI.Service.IAlmContext almContext, string name, bool isOpen)
        {
            // bool.ToString stores "True" or "False"; the DLG: prefix keeps one global per dialog
            // name.
            almContext.RulesetContext.SetVariable($"DLG:{name}", isOpen.ToString(), Core.API.Enums.RulesetVarType.Global);
            almContext.RulesetContext.SetVariable($"CurrentDialogName", name, Core.API.Enums.RulesetVarType.Local);
            almContext.RulesetContext.SetVariable($"CurrentDialogIsOpen", isOpen.ToString(), Core.API.Enums.RulesetVarType.Local);
            // The Local-scoped variables exist only for this run, so the script must execute
            // between setting and removing them; the DLG variable stays set afterwards.
            almContext.RulesetContext.ContextEntity.GetExecutableSupport("ContextDialog").Execute();
            almContext.RulesetContext.RemoveVariable($"CurrentDialogName", Core.API.Enums.RulesetVarType.Local);
            almContext.RulesetContext.RemoveVariable($"CurrentDialogIsOpen", Core.API.Enums.RulesetVarType.Local);
            // This runs after the script, so messages it queued are included.
            DoPostProcessing(almContext);
        }
    }
}
