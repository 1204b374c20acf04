/*
 * Borderless modal window that shows a block of help text in a scrolling label and closes from its
 * single button.
 */
using Telerik.WinControls.UI;

using System;
using System.Windows.Forms;


namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.CustomUI
{
    public partial class DlgRiskComments : Form
    {
        public DlgRiskComments()
        {
            InitializeComponent();

       
        }

        /// <summary>
        /// Creates a new window on each call and blocks until the user closes it.
        /// </summary>
        public static void ShowComments(string comments)
        {
            var dlg = new DlgRiskComments();
            dlg.lblComments.Text = comments;
            dlg.ShowDialog();
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
