/*
 * Checkbox control for a dialog. Row and Col are its only properties not marked
 * DialogEditorEditableAttribute.
 */
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.UIControl;

namespace Telsatra.AgiliProve.Core.API.Models.Ruleset.UIControl
{
    public class CheckBoxInput : ICheckBoxInput
    {
        [DialogEditorEditableAttribute]
        public string Label { get; set; }
        /// <summary>
        /// The checked and unchecked states carry their own value strings, separate from the label.
        /// </summary>
        [DialogEditorEditableAttribute]
        public string CheckedValue { get; set; }
        [DialogEditorEditableAttribute]
        public string UnCheckedValue { get; set; }
        public int Row { get; set; }
        public int Col { get; set; }

        [DialogEditorEditableAttribute]
        public string SubmitVariable { get; set; }
    }
}
