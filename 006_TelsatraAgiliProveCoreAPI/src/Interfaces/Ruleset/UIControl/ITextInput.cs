/*
 * Text input placed by row and column, with a label, a submit variable and a Password flag.
 */
using System;
namespace Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.UIControl
{
    public interface ITextInput : IControl
    {
        String Label { get; set; }
        String Text { get; set; }
        Int32 Row { get; set; }
        Int32 Col { get; set; }
        String SubmitVariable { get; set; }
        Boolean Password { get; set; }
    }
}
