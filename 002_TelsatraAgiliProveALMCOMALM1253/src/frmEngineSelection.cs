using System.Collections.Generic;
using System.Windows.Forms;
using Telsatra.AgiliProve.ALM.COM.Properties;

namespace Telsatra.AgiliProve.ALM.COM.ALM_12_53
{
    /// <summary>
    /// Lets the user pick which engine to run (Shift+Ctrl while the engine is created). The choice is
    /// kept in the user settings OverrideEngine, EngineLocation and TestingEngine that
    /// EngineExtractor reads next; the first entry goes back to the engine of the server project.
    /// </summary>
    public class frmEngineSelection : Form
    {
        private const string DefaultEngineName = "[[ Default (server project) ]]";
        private readonly ListBox lstEngines = new ListBox();

        public frmEngineSelection(List<EngineLocation> engineList)
        {
            Text = "Select AgiliProve Engine";
            StartPosition = FormStartPosition.CenterScreen;
            var btnOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            var btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
            lstEngines.Dock = DockStyle.Fill;
            var locations = new List<EngineLocation> { new EngineLocation { Name = DefaultEngineName } };
            locations.AddRange(engineList);
            foreach (var loc in locations)
                lstEngines.Items.Add(loc.Name);
            lstEngines.SelectedIndex = 0;
            for (int i = 1; i < locations.Count; i++)
                if (Settings.Default.OverrideEngine && locations[i].Location == Settings.Default.EngineLocation)
                    lstEngines.SelectedIndex = i;
            Controls.Add(lstEngines);
            Controls.Add(btnCancel);
            Controls.Add(btnOk);
            AcceptButton = btnOk;
            CancelButton = btnCancel;
            btnOk.Click += (s, e) => SaveSelection(locations[lstEngines.SelectedIndex]);
        }

        private void SaveSelection(EngineLocation loc)
        {
            Settings.Default.OverrideEngine = loc.Name != DefaultEngineName;
            Settings.Default.EngineLocation = loc.Location;
            Settings.Default.TestingEngine = loc.Name == "[[ Testing ]]";
            Settings.Default.Save();
        }
    }
}
