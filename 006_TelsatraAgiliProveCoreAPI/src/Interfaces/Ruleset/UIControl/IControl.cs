namespace Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.UIControl
{
    /// <summary>
    /// An input or label of a rule-driven dialog.
    /// </summary>
    public interface IControl
    {
    }
}
