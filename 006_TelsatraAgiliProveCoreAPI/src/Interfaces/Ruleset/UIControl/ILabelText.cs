/*
 * Plain text label placed by row and column.
 */
using System;
namespace Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.UIControl
{
    public interface ILabelText : IControl
    {
        String Text { get; set; }
        Int32 Row { get; set; }
        Int32 Col { get; set; }
    }
}
