/*
 * HTML label placed by row and column, with a Height.
 */
using System;
namespace Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.UIControl
{
    public interface ILabelHtml : IControl
    {
        Int32 Row { get; set; }
        Int32 Col { get; set; }
        Int32 Height { get; set; }
    }
}
