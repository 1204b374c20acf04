/*
 * Multi-line text input placed by row and column, with a label, text and a submit variable.
 */
using System;
namespace Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.UIControl
{
    public interface IMemoInput : IControl
    {
        String Label { get; set; }
        String Text { get; set; }
        Int32 Row { get; set; }
        Int32 Col { get; set; }
        String SubmitVariable { get; set; }
    }
}
