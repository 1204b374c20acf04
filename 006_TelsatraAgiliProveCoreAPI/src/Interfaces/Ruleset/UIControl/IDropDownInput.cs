/*
 * Drop-down placed by row and column, with a label, a selected item, items held in one string, a
 * submit variable and a MultiSelect flag.
 */
using System;
namespace Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.UIControl
{
    public interface IDropDownInput : IControl
    {
        String Label { get; set; }
        String SelectedItem { get; set; }
        String DropDownItems { get; set; }
        Int32 Row { get; set; }
        Int32 Col { get; set; }
        String SubmitVariable { get; set; }
        Boolean MultiSelect { get; set; }
    }
}
