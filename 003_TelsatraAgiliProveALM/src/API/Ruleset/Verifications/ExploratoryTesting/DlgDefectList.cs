/*
 * Shows a modal dialog listing the defects linked through a given OTA link factory. It can link an
 * existing defect by ID, create and link a new defect, or remove links. The constructor is
 * private, so ShowDefectList is the only entry point. Every change goes to the link factory and is
 * followed by RefreshDefectList, which rebuilds the whole view from the factory instead of editing
 * rows. The connection, ruleset context, default description and field list are kept only to pass
 * on to DlgAddDefect.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Telsatra.AgiliProve.Ruleset.Editor.UIControl;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.ExploratoryTesting
{
    /// <summary>
    /// The defect list dlg - shows all defect links and allows working with them
    /// </summary>
    public partial class DlgDefectList : Form
    {
        private Mercury.TD.Client.Ota.QC9.TDConnection _otaTDConn = null;
        private Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.IRulesetContext _rulesetContext = null;
        private Mercury.TD.Client.Ota.QC9.LinkFactory _otaLinkFactory = null;
        private readonly string _defaultDescription = "";
        /// <summary>
        /// Field names handed unchanged to DlgAddDefect.NewDefect.
        /// </summary>
        List<string> _defectFields = new List<string>();

        private DlgDefectList(Mercury.TD.Client.Ota.QC9.TDConnection otaTDConn, Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.IRulesetContext rulesetContext, Mercury.TD.Client.Ota.QC9.LinkFactory otaLinkFactory, string defaultDescription, List<string> defectFields)
        {
            InitializeComponent();

            _otaTDConn = otaTDConn;
            _rulesetContext = rulesetContext;

            _otaLinkFactory = otaLinkFactory;
            _defaultDescription = defaultDescription;
            _defectFields = defectFields;

            RefreshDefectList();
        }

        /// <summary>
        /// Show the defect list dlg
        /// </summary>
        /// <param name="otaTDConn">Connection to ALM</param>
        /// <param name="otaLinkFactory">Current Link Factory</param>
        public static void ShowDefectList(Mercury.TD.Client.Ota.QC9.TDConnection otaTDConn, Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.IRulesetContext rulesetContext, Mercury.TD.Client.Ota.QC9.LinkFactory otaLinkFactory, string defaultDescription, List<string> defectFields)
        {
            DlgDefectList dlg = new DlgDefectList(otaTDConn, rulesetContext, otaLinkFactory, defaultDescription, defectFields);

            dlg.ShowDialog();
        }

        private void btnAddById_Click(object sender, EventArgs e)
        {
            DlgInputBox dlg = new DlgInputBox();
            dlg.Setup("Link to Defect by Defect Id", "What is the defect ID?", "");
            DialogResult result = dlg.ShowDialog();
            // Only an accepted, non-empty entry is used, and the text goes to AddItem as typed.
            // Any exception from the link factory or the refresh is shown in a message box instead
            // of propagating.
            if (dlg.Ok && dlg.Data.Length > 0)
            {
                try
                {
                    _otaLinkFactory.AddItem(dlg.Data);
                    RefreshDefectList();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Operation Failed");
                }
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Clears and refills the view from a forced fresh link list, read with indexes 1..Count.
        /// Each row shows the target defect's ID and summary but stores the link's ID in Tag,
        /// because removal works on links, not defects. Clearing drops the selection, so the Remove
        /// button ends disabled.
        /// </summary>
        private void RefreshDefectList()
        {
            lvDefects.Items.Clear();

            var listThe = _otaLinkFactory.NewList("[force_refresh]");
            
            for (int i = 1; i <= listThe.Count; i++)
            {
                Mercury.TD.Client.Ota.QC9.Link link = listThe[i];
                Mercury.TD.Client.Ota.QC9.Bug bug = link.TargetEntity;

                var lvi = lvDefects.Items.Add(bug.ID.ToString());
                lvi.Tag = link.ID;
                lvi.SubItems.Add(bug.Summary);
            }

            if (lvDefects.SelectedItems.Count > 0)
                btnRemoveSelected.Enabled = true;
            else
                btnRemoveSelected.Enabled = false;
        }

        private void btnClose_Click_1(object sender, EventArgs e)
        {
            Close();
        }

        private void btnAddDefect_Click(object sender, EventArgs e)
        {
            string bugId = "";

            // NewDefect returns the new defect's ID, or an empty string when nothing was created,
            // in which case no link is added.
            bugId = DlgAddDefect.NewDefect(_otaTDConn, _rulesetContext, _defaultDescription, _defectFields, true);

            if (bugId.Length > 0)
            {
                _otaLinkFactory.AddItem(bugId);
                RefreshDefectList();
            }
        }

        private void lvDefects_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lvDefects.SelectedItems.Count > 0)
                btnRemoveSelected.Enabled = true;
            else
                btnRemoveSelected.Enabled = false;
        }

        private void btnRemoveSelected_Click(object sender, EventArgs e)
        {
            // Removes every selected link by its Tag. The refresh runs once after the loop,
            // because refreshing inside it would clear the items being enumerated.
            foreach (ListViewItem lvi in lvDefects.SelectedItems)
            {
                _otaLinkFactory.RemoveItem(lvi.Tag);
            }

            RefreshDefectList();
        }
    }

}
