/*
 * Lets a view save its current selection and restore it afterwards.
 */
namespace Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.UIControl
{
    public interface IRefreshView
    {
        void saveSelection();
        void restoreSelection();
    }
}
