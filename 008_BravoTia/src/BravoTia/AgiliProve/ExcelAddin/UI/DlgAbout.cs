using System.Reflection;
using System.Windows.Forms;

namespace BravoTia.AgiliProve.ExcelAddin.UI
{
    /// <summary>
    /// The About box of the import wizard: the add-in's name and version.
    /// </summary>
    public class DlgAbout : Form
    {
        public DlgAbout()
        {
            var name = Assembly.GetExecutingAssembly().GetName();
            var lblAbout = new Label { Text = $"AgiliProve Excel Importer\r\n\r\n{name.Name}\r\nv {name.Version}", Location = new System.Drawing.Point(12, 12), Size = new System.Drawing.Size(300, 70) };
            var btnOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new System.Drawing.Point(237, 90) };
            Controls.Add(lblAbout);
            Controls.Add(btnOk);
            AcceptButton = btnOk;
            ClientSize = new System.Drawing.Size(324, 125);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterParent;
            Text = "About";
        }
    }
}
