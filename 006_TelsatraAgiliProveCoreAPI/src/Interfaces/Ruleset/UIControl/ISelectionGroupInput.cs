/*
 * Selection group placed by row and column. Its items come from a named parameter, and it has a
 * label, text, a selected item, a submit variable and an AutoSelect flag.
 */
using System;
namespace Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.UIControl
{
    public interface ISelectionGroupInput : IControl
    {
        String Label { get; set; }
        String ItemsParameter { get; set; }
        String Text { get; set; }
        Int32 Row { get; set; }
        Int32 Col { get; set; }
        String SubmitVariable { get; set; }
        String SelectedItem { get; set; }
        Boolean AutoSelect { get; set; }
    }
}
