/*
 * Describes a dialog: its title, the variable for its result, the text, value and action for
 * submit and for cancel, an error message with details, and the list of controls it shows.
 */
using System.Collections.Generic;

namespace Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.UIControl
{
    public interface IDialog
    {

        string Title { get; set; }
        string ResultVariable { get; set; }

        string SubmitText { get; set; }
        string SubmitValue { get; set; }
        string CancelText { get; set; }
        string CancelValue { get; set; }
        string SubmitAction { get; set; }
        string CancelAction { get; set; }

        string ErrorMessage { get; set; }
        string ErrorDetails { get; set; }

        List<IControl> Controls { get; set; }
    }
}
