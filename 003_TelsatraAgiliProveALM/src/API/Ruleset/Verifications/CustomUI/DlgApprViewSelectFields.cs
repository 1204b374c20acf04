/*
 * Modal picker that lets the user choose and order a subset of schema fields. The left list shows
 * labels of fields that are neither excluded nor already chosen, and the right list shows the
 * chosen ones in order. The lists hold user labels while _selectedFields holds the matching field
 * names, so every add, remove and move updates both, keeping index i of lstSelected paired with
 * index i of _selectedFields. The static ShowDialog is the entry point and hands back the chosen
 * names when Apply is pressed.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.CustomUI
{
    public partial class DlgApprViewSelectFields : Form
    {
        private DlgApprViewSelectFields(List<IALMSchemaField> schemaFields, List<string> selectedFields, List<string> excludeFields)
        {
            InitializeComponent();
            // The names are copied into a new list, so the caller's list stays unchanged.
            _selectedFields = new List<string>();
            _selectedFields.AddRange(selectedFields);
            _excludeFields = excludeFields;

            _schemaFields = schemaFields;
            // prepare labels

            foreach (string fld in _selectedFields)
            {
                // Each preselected name must exist in schemaFields, otherwise First throws
                // InvalidOperationException.
                lstSelected.Items.Add(_schemaFields.First(o => o.ALMFldName.Equals(fld)).ALMUserLabel);
            }

            // Excluded and already chosen fields are left out of the available list, which is
            // sorted, so its labels show alphabetically.
            foreach (IALMSchemaField alf in _schemaFields)
            {
                if (_excludeFields.Contains(alf.ALMFldName))
                {
                    continue;
                }
                if (_selectedFields.Contains(alf.ALMFldName))
                {
                    continue;
                }
                lstAvailable.Items.Add(alf.ALMUserLabel);
            }
        }

        private List<string> _selectedFields;
        private List<string> _excludeFields;
        private List<IALMSchemaField> _schemaFields;

        /// <summary>
        /// Returns the chosen field names in display order when Apply closes the dialog with OK, or
        /// null when it is closed any other way.
        /// </summary>
        public static List<string> ShowDialog(List<IALMSchemaField> schemaFields, List<string> selectedFields,
            List<string> excludeFields)
        {
            DlgApprViewSelectFields dlg = new DlgApprViewSelectFields(schemaFields, selectedFields, excludeFields);

            var res = dlg.ShowDialog();
            if (res == DialogResult.OK)
            {
                return dlg._selectedFields;
            }
            return null;
        }

        private void btnAddSelected_Click(object sender, EventArgs e)
        {
            AddSelected();
        }

        /// <summary>
        /// Labels are mapped back to fields by ALMUserLabel, so two fields sharing a label resolve
        /// to the first one. New entries go to the end of both lstSelected and _selectedFields.
        /// </summary>
        private void AddSelected()
        {
            if (lstAvailable.SelectedItems.Count > 0)
            {
                foreach (object listObj in lstAvailable.SelectedItems)
                {
                    IALMSchemaField fld = _schemaFields.First(o => o.ALMUserLabel.Equals(listObj.ToString()));

                    lstSelected.Items.Add(fld.ALMUserLabel);
                    _selectedFields.Add(fld.ALMFldName);
                }
                // Items are removed only after the foreach, because removing them inside it would
                // change the collection being enumerated. Removing index 0 of SelectedIndices
                // repeatedly works because each removal shifts the remaining ones.
                while (lstAvailable.SelectedIndices.Count > 0)
                {
                    lstAvailable.Items.RemoveAt(lstAvailable.SelectedIndices[0]);
                }
            }
        }

        private void RemoveSelected()
        {
            if (lstSelected.SelectedItems.Count > 0)
            {
                foreach (object listObj in lstSelected.SelectedItems)
                {
                    IALMSchemaField fld = _schemaFields.First(o => o.ALMUserLabel.Equals(listObj.ToString()));

                    lstAvailable.Items.Add(fld.ALMUserLabel);
                    // Remove drops the first matching name, and the label goes back into the
                    // sorted available list.
                    _selectedFields.Remove(fld.ALMFldName);

                }
                while (lstSelected.SelectedIndices.Count > 0)
                {
                    lstSelected.Items.RemoveAt(lstSelected.SelectedIndices[0]);
                }
            }
        }

        private void btnRemoveSelected_Click(object sender, EventArgs e)
        {
            RemoveSelected();
        }

        private void lstSelected_DoubleClick(object sender, EventArgs e)
        {
            RemoveSelected();
        }

        private void lstAvailable_DoubleClick(object sender, EventArgs e)
        {
            AddSelected();
        }

        private void btnApply_Click(object sender, EventArgs e)
        {
            // Setting OK here is what makes ShowDialog return the list; Close then ends the modal
            // loop.
            this.DialogResult = DialogResult.OK;
            Close();
        }

        private void btnUp_Click(object sender, EventArgs e)
        {
            moveUp(lstSelected.SelectedIndex);
        }

        /// <summary>
        /// index is -1 when nothing is selected, and the guard ignores that as well as the top row.
        /// Example: index 2 swaps with row 1 in both lists, and the selection follows to row 1.
        /// </summary>
        private void moveUp(int index)
        {
            if (index > 0)
            {
                object item = lstSelected.Items[index];
                lstSelected.Items.RemoveAt(index);
                lstSelected.Items.Insert(index - 1, item);

                lstSelected.SelectedIndex = index - 1;

                string fld = _selectedFields[index];
                _selectedFields.RemoveAt(index);
                _selectedFields.Insert(index - 1, fld);
            }
        }

        private void moveDown(int index)
        {
            // The upper bound Count - 1 keeps the last row from moving down, and -1 (no selection)
            // is ignored.
            if (index >= 0 && index < lstSelected.Items.Count - 1)
            {
                object item = lstSelected.Items[index];
                lstSelected.Items.RemoveAt(index);
                lstSelected.Items.Insert(index + 1, item);

                lstSelected.SelectedIndex = index + 1;

                string fld = _selectedFields[index];
                _selectedFields.RemoveAt(index);
                _selectedFields.Insert(index + 1, fld);
            }
        }

        private void btnDown_Click(object sender, EventArgs e)
        {
            moveDown(lstSelected.SelectedIndex);
        }
    }
}
