/*
 * Dialog input with a label, initial text, grid position and submit variable. It has the same
 * shape as TextInput, minus the Password flag.
 */
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.UIControl;

namespace Telsatra.AgiliProve.Core.API.Models.Ruleset.UIControl
{
    public class MemoInput : IMemoInput
    {
        [DialogEditorEditableAttribute]
        public string Label { get; set; }
        [DialogEditorEditableAttribute]
        public string Text { get; set; }
        public int Row { get; set; }
        public int Col { get; set; }

        [DialogEditorEditableAttribute]
        public string SubmitVariable { get; set; }
    }
}
