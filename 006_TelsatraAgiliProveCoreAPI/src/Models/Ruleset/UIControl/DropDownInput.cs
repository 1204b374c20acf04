/*
 * Drop-down control for a dialog: label, selected item, items, grid position, submit variable, and
 * a multi-select flag.
 */
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.UIControl;

namespace Telsatra.AgiliProve.Core.API.Models.Ruleset.UIControl
{
    public class DropDownInput : IDropDownInput
    {
        [DialogEditorEditableAttribute]
        public string Label { get; set; }

        [DialogEditorEditableAttribute]
        public string SelectedItem { get; set; }

        /// <summary>
        /// The items are held in a single string, not a collection.
        /// </summary>
        [DialogEditorEditableAttribute]
        public string DropDownItems { get; set; }

        public int Row { get; set; }
        public int Col { get; set; }

        [DialogEditorEditableAttribute]
        public string SubmitVariable { get; set; }

        /// <summary>
        /// Not marked DialogEditorEditableAttribute, unlike the other value properties.
        /// </summary>
        public bool MultiSelect { get; set; }
    }
}
