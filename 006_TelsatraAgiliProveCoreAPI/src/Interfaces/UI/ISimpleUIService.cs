/*
 * Asks the user for a save file name, with an optional filter, and shows a notification with a
 * caption.
 */
namespace Telsatra.AgiliProve.Core.API.Interfaces.UI
{
    public interface ISimpleUIService
    {
        string AskUserForSaveFileName(string defaultFileName);
        string AskUserForSaveFileName(string defaultFileName, string filter);

        void DisplayNotification(string text, string caption);
    }
}
