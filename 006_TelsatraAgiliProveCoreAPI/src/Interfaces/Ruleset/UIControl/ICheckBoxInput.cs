/*
 * Dialog check box placed by row and column, with a label, string values for the checked and
 * unchecked states, and a submit variable.
 */
using System;
namespace Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.UIControl
{
    public interface ICheckBoxInput : IControl
    {
        String Label { get; set; }
        String CheckedValue { get; set; }
        String UnCheckedValue { get; set; }
        Int32 Row { get; set; }
        Int32 Col { get; set; }
        String SubmitVariable { get; set; }
    }
}
