/*
 * Defines an editor that is started against a ruleset context, can be shown with an update
 * callback, and can be hidden.
 */
namespace Telsatra.AgiliProve.Core.Ruleset {
    using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
    using System.Diagnostics.CodeAnalysis;

    public interface IEditor {
        bool startEditor(IRulesetContext oContext);
        void showEditor(IRulesetContext oContext, IUpdateRulesetContext updateRulesetContext);
        void hideEditor();
    }
}
