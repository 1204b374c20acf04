/*
 * Dialog input holding a label, the name of an items parameter, text, grid position, submit
 * variable and selected item.
 */
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.UIControl;

namespace Telsatra.AgiliProve.Core.API.Models.Ruleset.UIControl
{
    public class SelectionGroupInput : ISelectionGroupInput
    {
        [DialogEditorEditableAttribute]
        public string Label { get; set; }
        [DialogEditorEditableAttribute]
        public string ItemsParameter { get; set; }
        [DialogEditorEditableAttribute]
        public string Text { get; set; }
        public int Row { get; set; }
        public int Col { get; set; }

        [DialogEditorEditableAttribute]
        public string SubmitVariable { get; set; }
        [DialogEditorEditableAttribute]
        public string SelectedItem { get; set; }
        /// <summary>
        /// The only property here with an explicit initializer, so new controls start with
        /// AutoSelect on until it is cleared.
        /// </summary>
        [DialogEditorEditableAttribute]
        public bool AutoSelect { get; set; } = true;
    }
}
