/*
 * Delegates for editor extensions. One adds menu contributions, and the other returns a Windows
 * Forms Control for an entity type; both take the context by ref.
 */
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using System.Windows.Forms;

namespace Telsatra.AgiliProve.Core.API.Models.Ruleset
{
    public delegate void EditorMenuContribDelegate(ref IRulesetContext rulesetContext);
    public delegate Control EditorSystemEntityContribDelegate(ref IRulesetContext rulesetContext, string entityType);
}
