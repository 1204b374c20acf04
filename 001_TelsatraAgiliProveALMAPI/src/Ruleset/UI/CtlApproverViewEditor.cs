/*
 * Edits the fields of one approver view of a ruleset entity and, when diffing is on, marks each
 * field as the same as or different from a compared view. setup must be called once after
 * construction. It stores the entity and view, fills the three drop-down lists from the entity,
 * loads the view's values into the controls, locks them when editing is off and draws the diff
 * icons. Each control's change handler then writes its value straight back into the shared
 * approverView and raises this control's TextChanged, so a host can react to any edit.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using System;
using System.Drawing;
using System.Windows.Forms;
using Telsatra.AgiliProve.ALM.API.Ruleset;
using Telsatra.AgiliProve.Core.API;
using Telsatra.AgiliProve.Core.Ruleset;
using Telsatra.AgiliProve.Ruleset.Editor;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.UI
{
    public partial class CtlApproverViewEditor : UserControl 
    {
        /// <summary>
        /// Both stay null until setup runs; the change handlers dereference approverView, so setup
        /// must be called before any control can change.
        /// </summary>
        IRulesetEntity rulesetEntity = null;
        IApproverView approverView = null;
        /// <summary>
        /// Overwritten in setup from the editor-wide RulesetEditorConstants.IsEditable flag, not
        /// from a caller argument.
        /// </summary>
        bool isEditable = true;
        bool diffEnabled = false;

		// constructor
		public CtlApproverViewEditor()
		{
			InitializeComponent();

		} // CtlApproverViewEditor  


        public void setup(IRulesetEntity rulesetEntity, IApproverView approverView, bool diffEnabled)
        {
            // The view is stored before any control is filled because filling the controls below
            // fires the change handlers, which write into approverView.
            this.rulesetEntity = rulesetEntity;
            this.approverView = approverView;
            this.isEditable = RulesetEditorConstants.IsEditable;
            this.diffEnabled = diffEnabled;


            // The cast requires the entity to derive from AbstractRulesetEntity, since ActionList
            // is read from that type; any other implementation throws InvalidCastException here.
            foreach (var action in ((AbstractRulesetEntity)rulesetEntity).ActionList)
            {
                this.cboActionName.Items.Add(action.Name);
            }
            // Changing the selection fires cboActionName_SelectedIndexChanged, which writes the
            // combo's text back into the view as ActionName and raises TextChanged during setup
            // itself.
            this.cboActionName.SelectedItem = approverView.ActionName;
            txtApprovalSelection.Text = approverView.ApprovalSelection;
            txtOverrideDisplay.Text = approverView.OverrideDisplay;
            foreach (string stateMachine in rulesetEntity.GetStateMachineNames())
            {
                this.cboStateMachine.Items.Add(stateMachine);
            }
            this.cboStateMachine.SelectedItem = approverView.StateMachine;
            txtCurrentApprovalStatus.Text = approverView.CurrentStatus;
            txtParallelGroups.Text = approverView.ParallelGroups;
            // The empty entry lets a view whose CurrentPending is an empty string be shown as a
            // selected item; with Sorted on, it sorts to the top of the list.
            this.cboCurrentPendingGroup.Items.Add("");
            // The pending-group choices come from the context's tag list named Groups, not from
            // the view.
            foreach (string str in rulesetEntity.RulesetContext.TagLists.GetTagList("Groups").GetTags())
            {
                this.cboCurrentPendingGroup.Items.Add(str);
            }
            this.cboCurrentPendingGroup.SelectedItem = approverView.CurrentPending;
            txtAddlFieldFilter.Text = approverView.AddlFieldFilter;

            // Controls are disabled only after their values are loaded, so a read-only editor
            // still shows the stored values.
            if (!isEditable)
            {
                this.cboActionName.Enabled = false;
                this.txtApprovalSelection.Enabled = false;
                this.txtOverrideDisplay.Enabled = false;
                this.txtParallelGroups.Enabled = false;
                this.cboStateMachine.Enabled = false;
                this.txtCurrentApprovalStatus.Enabled = false;
                this.cboCurrentPendingGroup.Enabled = false;
                this.txtAddlFieldFilter.Enabled = false;
            }

            // Runs last so the icons compare the values as loaded, including any that the change
            // handlers wrote back above.
            this.UpdateDiffViews();

        }

        private void cboActionName_SelectedIndexChanged(object sender, EventArgs e)
        {
            // For a DropDownList combo, Text is the selected item's string, so the view receives
            // the chosen name. OnTextChanged raises this control's own TextChanged event, which is
            // how every handler here reports an edit.
            approverView.ActionName = cboActionName.Text;
            this.OnTextChanged(e);
        }

        private void txtApprovalSelection_TextChanged(object sender, EventArgs e)
        {
            approverView.ApprovalSelection = txtApprovalSelection.Text;
            this.OnTextChanged(e);
        }

        private void txtParallelGroups_TextChanged(object sender, EventArgs e)
        {
            approverView.ParallelGroups = txtParallelGroups.Text;
            this.OnTextChanged(e);
        }

        private void cboStateMachine_SelectedIndexChanged(object sender, EventArgs e)
        {
            approverView.StateMachine = cboStateMachine.Text;
            this.OnTextChanged(e);
        }

        private void cboCurrentApprovalStatus_SelectedIndexChanged(object sender, EventArgs e)
        {
            approverView.CurrentStatus = txtCurrentApprovalStatus.Text;
            this.OnTextChanged(e);
        }

        private void txtCurrentApprovalStatus_TextChanged(object sender, EventArgs e)
        {
            // Fires on every keystroke, so the view always holds the box's full current text.
            approverView.CurrentStatus = txtCurrentApprovalStatus.Text;
            this.OnTextChanged(e);
        }

        private void txtOverrideDisplay_TextChanged(object sender, EventArgs e)
        {
            approverView.OverrideDisplay = txtOverrideDisplay.Text;
            this.OnTextChanged(e);
        }

        private void txtAddlFieldFilter_TextChanged(object sender, EventArgs e)
        {
            approverView.AddlFieldFilter = txtAddlFieldFilter.Text;
            this.OnTextChanged(e);
        }

        private void cboCurrentPendingGroup_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Choosing the empty first entry stores an empty string as CurrentPending.
            approverView.CurrentPending = cboCurrentPendingGroup.Text;
            this.OnTextChanged(e);
        }

        private void UpdateDiffViews()
        {

            // With diffing off, no icon image is set at all.
            if (this.diffEnabled)
            {
                // When diffing is enabled, the view must implement IDiff; the cast throws
                // InvalidCastException otherwise.
                if (((IDiff)approverView).HasCompareObject())
                {
                    var compareView = (IApproverView)((IDiff)approverView).CompareObject;

                    // Equals is ordinal and case-sensitive. For example, "Approve" against
                    // "approve" is marked DIFFERENT.
                    this.picActionName.Image = UIHelper.GetDiffImage(this.approverView.ActionName.Equals(compareView.ActionName) ? DiffType.SAME : DiffType.DIFFERENT);
                    this.picApprovalSelection.Image = UIHelper.GetDiffImage(this.approverView.ApprovalSelection.Equals(compareView.ApprovalSelection) ? DiffType.SAME : DiffType.DIFFERENT);
                    this.picOverrideDisplay.Image = UIHelper.GetDiffImage(this.approverView.OverrideDisplay.Equals(compareView.OverrideDisplay) ? DiffType.SAME : DiffType.DIFFERENT);
                    this.picParallelGroups.Image = UIHelper.GetDiffImage(this.approverView.ParallelGroups.Equals(compareView.ParallelGroups) ? DiffType.SAME : DiffType.DIFFERENT);
                    this.picCurrentApprovalStatus.Image = UIHelper.GetDiffImage(this.approverView.CurrentStatus.Equals(compareView.CurrentStatus) ? DiffType.SAME : DiffType.DIFFERENT);
                    this.picCurrentPendingGroup.Image = UIHelper.GetDiffImage(this.approverView.CurrentPending.Equals(compareView.CurrentPending) ? DiffType.SAME : DiffType.DIFFERENT);
                    this.picStateMachine.Image = UIHelper.GetDiffImage(this.approverView.StateMachine.Equals(compareView.StateMachine) ? DiffType.SAME : DiffType.DIFFERENT);
                    this.picAddlFieldFilter.Image = UIHelper.GetDiffImage(this.approverView.AddlFieldFilter.Equals(compareView.AddlFieldFilter) ? DiffType.SAME : DiffType.DIFFERENT);
                }
                else
                {
                    // With no object to compare against, every field is marked DIFFERENT, as if
                    // each value were new.
                    this.picActionName.Image = UIHelper.GetDiffImage(DiffType.DIFFERENT);
                    this.picApprovalSelection.Image = UIHelper.GetDiffImage(DiffType.DIFFERENT);
                    this.picOverrideDisplay.Image = UIHelper.GetDiffImage(DiffType.DIFFERENT);
                    this.picParallelGroups.Image = UIHelper.GetDiffImage(DiffType.DIFFERENT);
                    this.picCurrentApprovalStatus.Image = UIHelper.GetDiffImage(DiffType.DIFFERENT);
                    this.picCurrentPendingGroup.Image = UIHelper.GetDiffImage(DiffType.DIFFERENT);
                    this.picStateMachine.Image = UIHelper.GetDiffImage(DiffType.DIFFERENT);
                    this.picAddlFieldFilter.Image = UIHelper.GetDiffImage(DiffType.DIFFERENT);
                }
            }
        }

    }
}
