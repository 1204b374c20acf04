/*
 * Text element for a dialog, with editable Text and a row and column position.
 */
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.UIControl;

namespace Telsatra.AgiliProve.Core.API.Models.Ruleset.UIControl
{
    public class LabelText : ILabelText
    {

        [DialogEditorEditableAttribute]
        public string Text { get; set; }
        public int Row { get; set; }
        public int Col { get; set; }
    }
}
