/*
 * Dialog definition holding a list of controls plus a title, a result variable, submit and cancel
 * text, values and actions, and error text. The constructor creates an empty Controls list, so
 * controls can be added right after construction.
 */
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.UIControl;
using System.Collections.Generic;

namespace Telsatra.AgiliProve.Core.API.Models.Ruleset.UIControl
{
    public class Dialog : IDialog
    {
        [DialogEditorEditableAttribute]
        public string Title { get; set; }

        //Result dataset variable
        [DialogEditorEditableAttribute]
        public string ResultVariable { get; set; }

        [DialogEditorEditableAttribute]
        public string SubmitText { get; set; }
        [DialogEditorEditableAttribute]
        public string SubmitValue { get; set; }
        [DialogEditorEditableAttribute]
        public string CancelText { get; set; }
        [DialogEditorEditableAttribute]
        public string CancelValue { get; set; }
        [DialogEditorEditableAttribute]
        public string SubmitAction { get; set; }
        [DialogEditorEditableAttribute]
        public string CancelAction { get; set; }


        /// <summary>
        /// ErrorMessage and ErrorDetails are not marked DialogEditorEditableAttribute, unlike the
        /// properties above.
        /// </summary>
        public string ErrorMessage { get; set; }
        public string ErrorDetails { get; set; }

        /// <summary>
        /// Settable, so a caller can still replace the list, including with null.
        /// </summary>
        public List<IControl> Controls { get; set; }

        public Dialog()
        {
            this.Controls = new List<IControl>();
        }
    }
}
