/*
 * Positioned dialog element whose only property marked editable is an integer Height. It holds no
 * text of its own.
 */
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.UIControl;

namespace Telsatra.AgiliProve.Core.API.Models.Ruleset.UIControl
{
    public class LabelHtml : ILabelHtml
    {
        public int Row { get; set; }
        public int Col { get; set; }

        [DialogEditorEditableAttribute]
        public int Height { get; set; }
    }
}
