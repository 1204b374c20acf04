/*
 * Marker attribute with no members, placed on dialog and control properties.
 */
using System;

namespace Telsatra.AgiliProve.Core.API.Models.Ruleset.UIControl
{
    public class DialogEditorEditableAttribute : System.Attribute
    {
        public DialogEditorEditableAttribute() : base() { }
    }
}
