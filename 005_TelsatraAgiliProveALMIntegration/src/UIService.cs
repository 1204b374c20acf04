/*
 * Implements ISimpleUIService with standard WinForms dialogs: a save-file prompt and a plain
 * message box.
 */
using System.Windows.Forms;
using Telsatra.AgiliProve.Core.API.Interfaces.UI;

namespace Telsatra.AgiliProve.ALM.Integration.ClientDialog
{
    public enum DetailsMessageBoxStyle
    {
        Info, Error
    }
    public class SimpleUIService : ISimpleUIService
    {
        public string AskUserForSaveFileName(string defaultFileName)
        {
            // Defaults the filter to a single all-files entry.
            return AskUserForSaveFileName(defaultFileName, "All Files (*.*)|*.*");
        }
        public string AskUserForSaveFileName(string defaultFileName, string filter)
        {
            var dlg = new SaveFileDialog();
            dlg.FileName = defaultFileName;
            dlg.Filter = filter;

            var result = dlg.ShowDialog();

            // Returns the chosen path, or null when the user cancels or closes the dialog.
            return result == DialogResult.OK ? dlg.FileName : null;
        }
        public void DisplayNotification(string text, string caption)
        {
            MessageBox.Show(text, caption);
        }
    }
}
