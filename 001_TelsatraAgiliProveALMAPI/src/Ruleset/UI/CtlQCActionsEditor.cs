/*
 * Edits an ordered collection of QC action lists as a tree on the left of a split panel, with an
 * editor for the selected item on the right. reset builds the tree from the model: a [DEFAULT]
 * root for the shared verifications and consequences, then one root per action list, each holding
 * the same two list nodes. Each node's Tag holds the model object it shows, so selection, moving,
 * copy/paste, removal and search all work on the Tag and on the TreeNode together. Editor
 * TextChanged events come back here to refresh node text and, when diff display is on, recompute
 * diff state and parent icons. reset must run before any handler, since all of them read the
 * fields it sets.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Ruleset.UI;
using Telsatra.AgiliProve.Core.API;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Helpers;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.UIControl;
using Telsatra.AgiliProve.Ruleset.Editor;
using Telsatra.AgiliProve.Ruleset.Editor.UIControl;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.UI
{
    public partial class CtlQCActionsEditor : UserControl, IRefreshView
    {
        /// <summary>
        /// Model being edited; reordering, adding and removing action lists change its ActionList
        /// directly, so the tree and this list must be kept in the same order.
        /// </summary>
        private IQcActions qcActions;
        /// <summary>
        /// Action names handed to each action-list editor and to the Find Action dialog.
        /// </summary>
        private QcActionNames actionNames;
        /// <summary>
        /// Taken from qcActions in reset; used for new and pasted items, for the consequence and
        /// verification lookups, and as part of the saved-selection key.
        /// </summary>
        private IRulesetEntity rulesetEntity;
        /// <summary>
        /// Controls from here on are created, laid out and given their event handlers in
        /// InitializeComponent.
        /// </summary>
        private ToolStripMenuItem mnuResetColors;
        private ToolStripMenuItem previousHighlightedToolStripMenuItem;
        private ToolStripMenuItem mnuNextHighlighted;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItem mnuFindText;
        private ToolStripMenuItem mnuFindCond;
        private ToolStripMenuItem mnuFindCsq;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripMenuItem mnuCollapseAll;
        private ToolStripMenuItem mnuExpandAll;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem mnuRemove;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem mnuPaste;
        private ToolStripMenuItem mnuCopy;
        private ContextMenuStrip mnupopCopyPaste;
        private ToolStripSeparator toolStripSeparator4;
        private Button btnAddRule;
        private Button btnAddAction;
        private TreeView tvQCActions;
        private SplitContainer splitContainer1;
        private Button btnDown;
        private Button btnUp;
        private Button btnRmvRule;
        private Button btnRmvAction;
        /// <summary>
        /// Copied from RulesetEditorConstants.IsEditable in reset; every edit button and menu item
        /// is enabled only as far as this allows.
        /// </summary>
        private bool isEditable = true;
        private Button btnFind;
        private TextBox txtFind;
        private ContextMenuStrip mnupopFindAction;
        private ToolStripMenuItem mnuFindAction;
        private ToolStripMenuItem mnuFindVerification;
        private ToolStripSeparator toolStripSeparator6;
        private ToolStripMenuItem mnuSrcLineNo;
        /// <summary>
        /// Set by reset; chooses the diff image list and whether the single-item TextChanged
        /// handlers recompute diff state. The list handlers, UpdateParents and some editor setups
        /// read RulesetEditorConstants.IsDiffEnabled instead.
        /// </summary>
        private bool diffEnabled = false;

        public CtlQCActionsEditor()
        {
            // Only builds the controls; the control holds no model until reset is called.
            InitializeComponent();
        }

        /// <summary>
        /// Loads a model into the tree and sets the editable and diff modes. Nodes are added to
        /// whatever the tree already holds; nothing is cleared first.
        /// </summary>
        public void reset(IQcActions qcActions, QcActionNames actionNames, bool diffEnabled)
        {
            this.qcActions = qcActions;
            this.actionNames = actionNames;
            rulesetEntity = qcActions.RulesetEntity;
            this.diffEnabled = diffEnabled;
            // With diff display off the tree gets no image list, so the SetNodeImage calls below
            // have no images to show.
            tvQCActions.ImageList = diffEnabled ? RulesetEditorConstants.DiffImages : null;
            isEditable = RulesetEditorConstants.IsEditable;

            // The [DEFAULT] root has a null Tag. Other handlers treat a null Tag as this root: it
            // opens no editor, it cannot be moved, and in verleEd_TextChanged its null Tag sends
            // control to the per-verification branch.
            TreeNode tvDefaultRoot = new TreeNode("[DEFAULT]");
            TreeNode tvDefaultVerifications = new TreeNode("[Verifications]");
            tvDefaultVerifications.Tag = qcActions.ExecutableSupport.Verifications;
            tvDefaultRoot.Nodes.Add(tvDefaultVerifications);
            UIHelper.addVerificationList(qcActions.ExecutableSupport.Verifications, tvDefaultVerifications);
            UIHelper.SetArtificialNode(tvDefaultVerifications);

            TreeNode tvDefaultConsequences = new TreeNode("[Consequences]");
            tvDefaultConsequences.Tag = qcActions.ExecutableSupport.Consequences;
            tvDefaultRoot.Nodes.Add(tvDefaultConsequences);
            UIHelper.addConsequenceList(qcActions.ExecutableSupport.Consequences, tvDefaultConsequences);
            UIHelper.SetArtificialNode(tvDefaultConsequences);

            tvQCActions.Nodes.Add(tvDefaultRoot);
            UIHelper.SetArtificialNode(tvDefaultRoot);

            // Each action list becomes a top-level node after [DEFAULT], in ActionList order.
            // btnUp and btnDown rely on this order when they move a node in the tree and the model
            // by the same step.
            foreach (IQcActionList actionList in qcActions.ActionList)
            {
                TreeNode tvActionList = new TreeNode(actionList.Name);
                tvActionList.Tag = actionList;
                addActionListChildren(actionList, tvActionList);
                tvQCActions.Nodes.Add(tvActionList);
                // The model object is cast to IDiff to get its diff type for the icon, so every
                // action list is expected to implement IDiff.
                UIHelper.SetNodeImage(tvActionList, ((IDiff)actionList).GetDiffType());
            }
            // Read-only mode turns every edit control off at once. RefreshTreeSelected and the
            // context menu's Opening handler later re-enable controls only when isEditable is
            // true, so they stay off.
            if (!isEditable)
            {
                btnUp.Enabled           = false;
                btnDown.Enabled         = false;
                btnAddAction.Enabled    = false;
                btnRmvAction.Enabled    = false;
                btnAddRule.Enabled      = false;
                btnRmvRule.Enabled      = false;
                mnuCopy.Enabled         = false;
                mnuPaste.Enabled        = false;
            }
        }

        /// <summary>
        /// Gives an action-list node the same two children as [DEFAULT]: a verification list node
        /// and a consequence list node, each tagged with the live list from the model, so edits
        /// through those nodes change the action list itself.
        /// </summary>
        private void addActionListChildren(IQcActionList objQcActionList, TreeNode tnParent)
        {
            TreeNode tvVerification = new TreeNode("[Verificatons]");
            tvVerification.Tag = objQcActionList.ExecutableSupport.Verifications;
            tnParent.Nodes.Add(tvVerification);
            UIHelper.addVerificationList(objQcActionList.ExecutableSupport.Verifications, tvVerification);
            UIHelper.SetArtificialNode(tvVerification);

            TreeNode tvConsequences = new TreeNode("[Consequences]");
            tvConsequences.Tag = objQcActionList.ExecutableSupport.Consequences;
            tnParent.Nodes.Add(tvConsequences);
            UIHelper.addConsequenceList(objQcActionList.ExecutableSupport.Consequences, tvConsequences);
            UIHelper.SetArtificialNode(tvConsequences);
        }

        private void tvActions_AfterSelect(object sender, TreeViewEventArgs e)
        {
            RefreshTreeSelected();
        }

        /// <summary>
        /// Rebuilds the right-hand panel and the button states for the current selection. Every
        /// button starts off, and only the branch matching the Tag's runtime type turns some back
        /// on. The checks run in order and the first match wins, so an object that implements more
        /// than one of these interfaces gets the editor of the earliest check.
        /// </summary>
        private void RefreshTreeSelected()
        {
            btnAddAction.Enabled = isEditable;
            btnRmvAction.Enabled = false;
            btnAddRule.Enabled = false;
            btnRmvRule.Enabled = false;
            btnUp.Enabled = false;
            btnDown.Enabled = false;

            // Drops the previous editor so only one editor is ever in Panel2; its TextChanged
            // handler points at whatever node is selected when the event fires.
            splitContainer1.Panel2.Controls.Clear();
            TreeNode selectedNode = tvQCActions.SelectedNode;
            // A null Tag marks the [DEFAULT] root: the diff status is cleared and no editor is
            // shown.
            if (selectedNode.Tag == null)
            {
                UIHelper.SetDiffStatus("");
            }
            else if (selectedNode.Tag is IQcActionList)
            {
                UIHelper.SetDiffStatus((IDiff)selectedNode.Tag);
                // The extra Tag check stops an action list moving above [DEFAULT], whose Tag is
                // null. For example, the first action list at tree index 1 has [DEFAULT] as
                // PrevNode, so Up stays off.
                if (selectedNode.PrevNode != null && selectedNode.PrevNode.Tag != null) btnUp.Enabled = isEditable;
                if (selectedNode.NextNode != null) btnDown.Enabled = isEditable;
                btnRmvAction.Enabled = isEditable;
                CtlQCActionEditor ed = new CtlQCActionEditor();
                // Each editor fills Panel2 at creation and is anchored on all four sides, so it
                // grows and shrinks with the splitter and the window.
                ed.Bounds = new Rectangle(0, 0, splitContainer1.Panel2.Width, splitContainer1.Panel2.Height);
                ed.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                ed.setup((IQcActionList)selectedNode.Tag, actionNames, diffEnabled);
                ed.TextChanged += actionEd_TextChanged;
                splitContainer1.Panel2.Controls.Add(ed);
            }
            else if (selectedNode.Tag is ICondition)
            {
                UIHelper.SetDiffStatus((IDiff)selectedNode.Tag);
                // For conditions, consequences and verifications, Up and Down depend only on
                // sibling nodes under the same parent list node, so a move never leaves that list.
                if (selectedNode.PrevNode != null) btnUp.Enabled = isEditable;
                if (selectedNode.NextNode != null) btnDown.Enabled = isEditable;
                CtlConditionEditor ed = new CtlConditionEditor();
                ed.Bounds = new Rectangle(0, 0, splitContainer1.Panel2.Width, splitContainer1.Panel2.Height);
                ed.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                ed.Setup((ICondition)selectedNode.Tag, diffEnabled);
                ed.TextChanged += new EventHandler(condEd_TextChanged);
                splitContainer1.Panel2.Controls.Add(ed);
            }
            else if (selectedNode.Tag is IConsequence)
            {
                UIHelper.SetDiffStatus((IDiff)selectedNode.Tag);
                // Copy becomes available for a single consequence or verification; the Opening
                // handler sets the menu's final state when it is shown.
                mnuCopy.Enabled = isEditable;
                if (selectedNode.PrevNode != null) btnUp.Enabled = isEditable;
                if (selectedNode.NextNode != null) btnDown.Enabled = isEditable;
                CtlConsequenceEditor ed = new CtlConsequenceEditor();
                ed.Bounds = new Rectangle(0, 0, splitContainer1.Panel2.Width, splitContainer1.Panel2.Height);
                ed.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                ed.Setup((IConsequence)selectedNode.Tag, rulesetEntity);
                ed.TextChanged += new EventHandler(csqEd_TextChanged);
                splitContainer1.Panel2.Controls.Add(ed);
            }
            else if (selectedNode.Tag is IVerification)
            {
                UIHelper.SetDiffStatus((IDiff)selectedNode.Tag);
                mnuCopy.Enabled = isEditable;
                if (selectedNode.PrevNode != null) btnUp.Enabled = isEditable;
                if (selectedNode.NextNode != null) btnDown.Enabled = isEditable;
                CtlVerificationEditor ed = new CtlVerificationEditor();
                ed.Bounds = new Rectangle(0, 0, splitContainer1.Panel2.Width, splitContainer1.Panel2.Height);
                ed.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                // This editor and the list editors get the global diff flag rather than the one
                // passed to reset.
                ed.Setup((IVerification)selectedNode.Tag, rulesetEntity, RulesetEditorConstants.IsDiffEnabled);
                ed.TextChanged += new EventHandler(verEd_TextChanged);
                splitContainer1.Panel2.Controls.Add(ed);
            }
            else if (selectedNode.Tag is List<IConsequence>)
            {
                UIHelper.SetDiffStatus("");
                // The list node editors edit the whole list held in the Tag; their TextChanged
                // handlers rebuild the child nodes from that list afterwards.
                CtlConsequenceListEditor ed = new CtlConsequenceListEditor();
                ed.Bounds = new Rectangle(0, 0, splitContainer1.Panel2.Width, splitContainer1.Panel2.Height);
                ed.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                ed.Setup((List<IConsequence>)selectedNode.Tag, rulesetEntity, RulesetEditorConstants.IsDiffEnabled);
                ed.TextChanged += new EventHandler(csqleEd_TextChanged);
                splitContainer1.Panel2.Controls.Add(ed);
            }
            else if (selectedNode.Tag is List<IVerification>)
            {
                UIHelper.SetDiffStatus("");
                CtlVerificationListEditor ed = new CtlVerificationListEditor();
                ed.Bounds = new Rectangle(0, 0, splitContainer1.Panel2.Width, splitContainer1.Panel2.Height);
                ed.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                ed.Setup((List<IVerification>)selectedNode.Tag, rulesetEntity, RulesetEditorConstants.IsDiffEnabled);
                ed.TextChanged += new EventHandler(verleEd_TextChanged);
                splitContainer1.Panel2.Controls.Add(ed);
            }
            else if (selectedNode.Tag is List<ICondition>)
            {
                UIHelper.SetDiffStatus("");
                CtlConditionListEditor ed = new CtlConditionListEditor(RulesetEditorConstants.IsDiffEnabled);
                ed.Bounds = new Rectangle(0, 0, splitContainer1.Panel2.Width, splitContainer1.Panel2.Height);
                ed.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                ed.Setup((List<ICondition>)selectedNode.Tag, rulesetEntity);
                ed.TextChanged += new EventHandler(condleEd_TextChanged);
                splitContainer1.Panel2.Controls.Add(ed);
            }
        }

        /// <summary>
        /// Keeps the action-list node's label in step with the name typed in its editor. With diff
        /// display on, it regenerates the list's diff hash, compares it again, updates its icon and
        /// walks up through its parents.
        /// </summary>
        private void actionEd_TextChanged(object sender, EventArgs e)
        {
            TreeNode selectedNode = tvQCActions.SelectedNode;
            IQcActionList actionList = (IQcActionList)selectedNode.Tag;
            selectedNode.Text = actionList.Name;
            if (diffEnabled)
            {
                actionList.GenerateDiffHash(true);
                actionList.DoCompare(null, true);
                UIHelper.SetNodeImage(selectedNode, actionList.GetDiffType());
                UpdateParents(selectedNode.Parent);
            }
        }

        private void ruleEd_TextChanged(object sender, EventArgs e)
        {
            TreeNode selectedNode = tvQCActions.SelectedNode;
            IRule rule = (IRule)selectedNode.Tag;
            selectedNode.Text = (rule.Allow ? "ALLOW " : "DENY ") + rule.Name;
            selectedNode.Nodes.Clear();
            UIHelper.addRuleChildren(rule, selectedNode);
            if (RulesetEditorConstants.IsDiffEnabled)
            {
                rule.GenerateDiffHash(false);
                rule.DoCompare(null, false);
                UIHelper.SetNodeImage(selectedNode, rule.GetDiffType());
                UpdateParents(selectedNode.Parent);
            }
        }

        /// <summary>
        /// Relabels a condition node from the condition's ToString. With diff on, it passes false
        /// where the action-list handler passes true, then refreshes this node's icon and its
        /// ancestors' icons.
        /// </summary>
        private void condEd_TextChanged(object sender, EventArgs e)
        {
            TreeNode selectedNode = tvQCActions.SelectedNode;
            selectedNode.Text = ((ICondition)selectedNode.Tag).ToString();
            if (diffEnabled)
            {
                ICondition condition = (ICondition)tvQCActions.SelectedNode.Tag;
                condition.GenerateDiffHash(false);
                condition.DoCompare(null, false);
                UIHelper.SetNodeImage(selectedNode, condition.GetDiffType());
                UpdateParents(selectedNode.Parent);
            }
        }

        /// <summary>
        /// The consequence list editor may have added, removed or reordered items, so the child
        /// nodes are rebuilt from the list rather than patched. With global diff on, each
        /// consequence is rehashed and compared before the rebuild, so the new nodes get current
        /// diff icons.
        /// </summary>
        private void csqleEd_TextChanged(object sender, EventArgs e)
        {
            TreeNode selectedNode = tvQCActions.SelectedNode;
            List<IConsequence> cons = (List<IConsequence>)selectedNode.Tag;
            if(RulesetEditorConstants.IsDiffEnabled)
            {
                foreach (IConsequence con in cons)
                {
                    con.GenerateDiffHash(true);
                    con.DoCompare(null, true);
                    UpdateParents(selectedNode.Parent);
                }
            }
            // Clearing and re-adding drops the old child nodes, and any selection or highlight on
            // them.
            selectedNode.Nodes.Clear();
            UIHelper.addConsequenceList(cons, selectedNode);
            UIHelper.SetArtificialNode(selectedNode);
            UpdateParents(selectedNode.Parent);
        }

        /// <summary>
        /// Rebuilds a verification list node after its editor changes the list. Under an action
        /// list, the owning action list is rehashed as a whole.
        /// </summary>
        private void verleEd_TextChanged(object sender, EventArgs e)
        {
            TreeNode selectedNode = tvQCActions.SelectedNode;
            selectedNode.Nodes.Clear();
            List<IVerification> vers = (List<IVerification>)selectedNode.Tag;
            // Under [DEFAULT] the parent's Tag is null; casting null succeeds and gives null, so
            // control goes to the else branch, which rehashes each verification one at a time.
            IQcActionList action = (IQcActionList)selectedNode.Parent.Tag;
            if (action != null)
            {
                if (RulesetEditorConstants.IsDiffEnabled)
                {
                    action.GenerateDiffHash(true);
                    action.DoCompare(null, true);
                }
            }
            else
            {
                foreach (IVerification ver in vers)
                {
                    ver.GenerateDiffHash(true);
                    ver.DoCompare(null, true);
                }
            }
            UIHelper.addVerificationList((List<IVerification>)selectedNode.Tag, selectedNode);
            UIHelper.SetArtificialNode(selectedNode);
            UpdateParents(selectedNode.Parent);
        }

        /// <summary>
        /// Rebuilds a condition list node from its list after the list editor changes it, rehashing
        /// every condition first when global diff is on, then refreshing the icons of every
        /// ancestor.
        /// </summary>
        private void condleEd_TextChanged(object sender, EventArgs e)
        {
            TreeNode selectedNode = tvQCActions.SelectedNode;
            List<ICondition> conds = (List<ICondition>)selectedNode.Tag;
            if(RulesetEditorConstants.IsDiffEnabled)
            {
                foreach(ICondition cond in conds)
                {
                    cond.GenerateDiffHash(true);
                    cond.DoCompare(null, true);
                }
            }
            selectedNode.Nodes.Clear();
            UIHelper.addConditionList((List<ICondition>)selectedNode.Tag, selectedNode);
            UIHelper.SetArtificialNode(selectedNode);
            UpdateParents(selectedNode.Parent);
        }

        /// <summary>
        /// Relabels a single consequence node from ToString and, with diff on, refreshes its own
        /// diff icon and then its ancestors'.
        /// </summary>
        private void csqEd_TextChanged(object sender, EventArgs e)
        {
            TreeNode selectedNode = tvQCActions.SelectedNode;
            selectedNode.Text = ((IConsequence)selectedNode.Tag).ToString();
            if (diffEnabled)
            {
                IConsequence condition = (IConsequence)selectedNode.Tag;
                condition.GenerateDiffHash(false);
                condition.DoCompare(null, false);
                UIHelper.SetNodeImage(selectedNode, condition.GetDiffType());
                UpdateParents(selectedNode.Parent);
            }
        }

        /// <summary>
        /// Relabels a single verification node and, with diff on, refreshes its diff icon and its
        /// ancestors', in the same way as the consequence handler.
        /// </summary>
        private void verEd_TextChanged(object sender, EventArgs e)
        {
            TreeNode selectedNode = tvQCActions.SelectedNode;
            selectedNode.Text = ((IVerification)selectedNode.Tag).ToString();
            if (diffEnabled)
            {
                IVerification condition = (IVerification)selectedNode.Tag;
                condition.GenerateDiffHash(false);
                condition.DoCompare(null, false);
                UIHelper.SetNodeImage(selectedNode, condition.GetDiffType());
                UpdateParents(selectedNode.Parent);
            }
        }

        /// <summary>
        /// Moves the selected node one place down and makes the same move in the model list behind
        /// it. The button is enabled only when a NextNode exists, so index + 1 stays in range. For
        /// example, a node at index 2 is removed and reinserted at 3.
        /// </summary>
        private void btnDown_Click(object sender, EventArgs e)
        {
            TreeNode treeNode = tvQCActions.SelectedNode;
            // Removing a node from the tree drops the selection, so it is set again after the
            // insert; this runs AfterSelect and rebuilds the editor.
            if (treeNode.Parent != null)
            {
                TreeNode parentTreeNode = treeNode.Parent;
                int curIndex = parentTreeNode.Nodes.IndexOf(treeNode);
                parentTreeNode.Nodes.Remove(treeNode);
                parentTreeNode.Nodes.Insert(curIndex + 1, treeNode);
                tvQCActions.SelectedNode = treeNode;
            }
            else
            {
                int curIndex = tvQCActions.Nodes.IndexOf(treeNode);
                tvQCActions.Nodes.Remove(treeNode);
                tvQCActions.Nodes.Insert(curIndex + 1, treeNode);
                tvQCActions.SelectedNode = treeNode;
            }
            // The model is moved by looking up the item's own index in its list, not by reusing
            // the tree index. The list is the Tag of the parent node, for example the
            // [Consequences] node.
            if (treeNode.Tag is IConsequence)
            {
                IConsequence consequence = (IConsequence)treeNode.Tag;
                List<IConsequence> lstConsequence = (List<IConsequence>)treeNode.Parent.Tag;
                int curIndex = lstConsequence.IndexOf(consequence);
                lstConsequence.Remove(consequence);
                lstConsequence.Insert(curIndex + 1, consequence);
            }
            else if (treeNode.Tag is IVerification)
            {
                IVerification verification = (IVerification)treeNode.Tag;
                List<IVerification> lstVerification = (List<IVerification>)treeNode.Parent.Tag;
                int curIndex = lstVerification.IndexOf(verification);
                lstVerification.Remove(verification);
                lstVerification.Insert(curIndex + 1, verification);
            }
            else if (treeNode.Tag is ICondition)
            {
                ICondition condition = (ICondition)treeNode.Tag;
                List<ICondition> lstCondition = (List<ICondition>)treeNode.Parent.Tag;
                int curIndex = lstCondition.IndexOf(condition);
                lstCondition.Remove(condition);
                lstCondition.Insert(curIndex + 1, condition);
            }
            else if (treeNode.Tag is IQcActionList)
            {
                // Action lists are top-level nodes, so their list is qcActions.ActionList. Because
                // [DEFAULT] sits before them in the tree, the tree index is one higher than the
                // model index, and both move by one.
                IQcActionList action = (IQcActionList)treeNode.Tag;
                int curIndex = qcActions.ActionList.IndexOf(action);
                qcActions.ActionList.Remove(action);
                qcActions.ActionList.Insert(curIndex + 1, action);
            }
        }

        /// <summary>
        /// Mirror of btnDown_Click, moving one place up. Up is enabled only when a previous node
        /// exists, and for action lists only when that node is not [DEFAULT], so index - 1 never
        /// drops below 0 in the tree or in the model list.
        /// </summary>
        private void btnUp_Click(object sender, EventArgs e)
        {
            TreeNode treeNode = tvQCActions.SelectedNode;
            if (treeNode.Parent != null)
            {
                TreeNode parentTreeNode = treeNode.Parent;
                int curIndex = parentTreeNode.Nodes.IndexOf(treeNode);
                parentTreeNode.Nodes.Remove(treeNode);
                parentTreeNode.Nodes.Insert(curIndex - 1, treeNode);
                tvQCActions.SelectedNode = treeNode;
            }
            else
            {
                int curIndex = tvQCActions.Nodes.IndexOf(treeNode);
                tvQCActions.Nodes.Remove(treeNode);
                tvQCActions.Nodes.Insert(curIndex - 1, treeNode);
                tvQCActions.SelectedNode = treeNode;
            }
            if (treeNode.Tag is IConsequence)
            {
                IConsequence consequence = (IConsequence)treeNode.Tag;
                List<IConsequence> lstConsequence = (List<IConsequence>)treeNode.Parent.Tag;
                int curIndex = lstConsequence.IndexOf(consequence);
                lstConsequence.Remove(consequence);
                lstConsequence.Insert(curIndex - 1, consequence);
            }
            else if (treeNode.Tag is IVerification)
            {
                IVerification verification = (IVerification)treeNode.Tag;
                List<IVerification> lstVerification = (List<IVerification>)treeNode.Parent.Tag;
                int curIndex = lstVerification.IndexOf(verification);
                lstVerification.Remove(verification);
                lstVerification.Insert(curIndex - 1, verification);
            }
            else if (treeNode.Tag is ICondition)
            {
                ICondition condition = (ICondition)treeNode.Tag;
                List<ICondition> lstCondition = (List<ICondition>)treeNode.Parent.Tag;
                int curIndex = lstCondition.IndexOf(condition);
                lstCondition.Remove(condition);
                lstCondition.Insert(curIndex - 1, condition);
            }
            else if (treeNode.Tag is IQcActionList)
            {
                IQcActionList action = (IQcActionList)treeNode.Tag;
                int curIndex = qcActions.ActionList.IndexOf(action);
                qcActions.ActionList.Remove(action);
                qcActions.ActionList.Insert(curIndex - 1, action);
            }
        }

        /// <summary>
        /// Adds an action list named "[REPLACE]" at the end of the model and the tree, with empty
        /// verification and consequence nodes. Selecting it runs AfterSelect, which opens its
        /// editor at once so the name can be changed.
        /// </summary>
        private void btnAddAction_Click(object sender, EventArgs e)
        {
            IQcActionList action = new QcActionList(rulesetEntity);
            action.RulesetEntity = rulesetEntity;
            action.Name = "[REPLACE]";
            qcActions.ActionList.Add(action);
            TreeNode tvActionList = new TreeNode(action.Name);
            tvActionList.Tag = action;
            addActionListChildren(action, tvActionList);
            tvQCActions.Nodes.Add(tvActionList);
            tvQCActions.SelectedNode = tvActionList;
        }

        /// <summary>
        /// Removes the selected action list from the model and from the tree's top level. The cast
        /// is to the concrete QcActionList, so the Tag must be that class.
        /// </summary>
        private void btnRmvAction_Click(object sender, EventArgs e)
        {
            TreeNode treeNode = tvQCActions.SelectedNode;
            QcActionList action = (QcActionList)treeNode.Tag;
            qcActions.ActionList.Remove(action);
            tvQCActions.Nodes.Remove(treeNode);
        }

        /// <summary>
        /// Copies the selected item to the clipboard. Holding Ctrl+Shift while clicking passes
        /// false as the last argument instead of true.
        /// </summary>
        private void mnuCopy_Click(object sender, EventArgs e)
        {
            TreeNode treeNode = tvQCActions.SelectedNode;
            bool doValue = true;
            if ((ModifierKeys & Keys.Shift) == Keys.Shift && (ModifierKeys & Keys.Control) == Keys.Control)
            {
                doValue = false;
            }
            // An action list is copied under the format "GLX.QcActionList", which mnuPaste_Click
            // checks for; every other node goes through the TreeNode overload.
            if (treeNode.Tag is IQcActionList)
            {
                RulesetEditorConstants.CopyToClipboard("GLX.QcActionList", treeNode.Tag as IPersist, doValue);
            }
            else
            {
                RulesetEditorConstants.CopyToClipboard(treeNode, doValue);
            }
        }

        /// <summary>
        /// Pastes clipboard XML into the model and the tree, choosing what to accept by the
        /// selected node's Tag. DiffHelper.ResetUID is true for the whole paste and set back to
        /// false afterwards.
        /// </summary>
        private void mnuPaste_Click(object sender, EventArgs e)
        {
            DiffHelper.ResetUID = true;
            #region Manage Paste

            TreeNode treeNode = tvQCActions.SelectedNode;

            // On [DEFAULT] or on an action list, a pasted action list is added after all the
            // others, not after the selected node.
            if (treeNode.Tag == null || treeNode.Tag is QcActionList)
            {
                if (Clipboard.ContainsData("GLX.QcActionList"))
                {
                    string str = (string)Clipboard.GetData("GLX.QcActionList");

                    XDocument doc = XDocument.Parse(str);

                    QcActionList ql = new QcActionList(rulesetEntity);
                    // Only the first child element of the document root is loaded, so one action
                    // list is pasted per operation.
                    ql.DoLoadXML(doc.Root.Elements().First());

                    qcActions.ActionList.Add(ql);

                    TreeNode newTreeNode = new TreeNode(ql.Name);
                    newTreeNode.Tag = ql;

                    addActionListChildren(ql, newTreeNode);

                    tvQCActions.Nodes.Add(newTreeNode);
                    tvQCActions.SelectedNode = newTreeNode;
                }
            }
            else if (treeNode.Tag is List<IConsequence>)
            {
                if (Clipboard.ContainsData("GLX.Consequence"))
                {
                    List<IConsequence> lstConsequences = (List<IConsequence>)treeNode.Tag;

                    string str = (string)Clipboard.GetData("GLX.Consequence");

                    XDocument doc = XDocument.Parse(str);

                    // Each child element of the root is one consequence. Its "impl" attribute
                    // names the implementation the ruleset context should create. RulesetEntity is
                    // set before DoLoadXML so loading runs against this ruleset.
                    foreach (XElement xelConsequence in doc.Root.Elements())
                    {
                        IConsequence consequence = rulesetEntity.RulesetContext.ConsequenceUtil.GetConsequenceByName(xelConsequence.GetAttributeString("impl"));

                        consequence.RulesetEntity = rulesetEntity;
                        consequence.DoLoadXML(xelConsequence);

                        UIHelper.addConsequence(consequence, treeNode);

                        // The new item goes to the end of both the tree node and the model list,
                        // so their orders stay the same.
                        lstConsequences.Add(consequence);

                    }
                    // Rebuilds the right-hand list editor so it shows the added items.
                    RefreshTreeSelected();
                }
            }
            else if (treeNode.Tag is List<IVerification>)
            {
                if (Clipboard.ContainsData("GLX.Verification"))
                {
                    List<IVerification> lstVerifications = (List<IVerification>)treeNode.Tag;

                    string str = (string)Clipboard.GetData("GLX.Verification");

                    XDocument doc = XDocument.Parse(str);

                    foreach (XElement xelVerification in doc.Root.Elements())
                    {
                        IVerification verification = rulesetEntity.RulesetContext.VerificationUtil.GetVerificationByName(xelVerification.GetAttributeString("impl"));

                        verification.RulesetEntity = rulesetEntity;
                        verification.DoLoadXML(xelVerification);

                        UIHelper.addVerification(verification, treeNode);

                        lstVerifications.Add(verification);
                    }
                }
                // This refresh sits outside the clipboard check, so the editor is rebuilt even
                // when no verification data was pasted.
                RefreshTreeSelected();
            }
            #endregion
            DiffHelper.ResetUID = false;
        }

        /// <summary>
        /// Saves the selected node's FullPath, or "" when nothing is selected, under a key made of
        /// this control's type name and the entity type. Editors of different kinds or for
        /// different entity types therefore keep separate saved selections.
        /// </summary>
        public void saveSelection()
        {
            string prefix = this.GetType().Name + ":" + rulesetEntity.RulesetEntityType; ;
            string path = tvQCActions.SelectedNode != null ? tvQCActions.SelectedNode.FullPath : "";

            RulesetEditorConstants.SaveSelection(prefix, path);
        }

        /// <summary>
        /// Reselects the saved path if one exists and a node with that path is still found. Setting
        /// TopNode scrolls that node to the top of the view.
        /// </summary>
        public void restoreSelection()
        {
            string prefix = this.GetType().Name + ":" + rulesetEntity.RulesetEntityType;
            string path = RulesetEditorConstants.GetSelection(prefix);

            if (path != null)
            {
                TreeNode flowNode = UIHelper.selectNodeByPath(tvQCActions.Nodes, path);
                if (flowNode != null)
                {
                    tvQCActions.SelectedNode = flowNode;
                    tvQCActions.TopNode = flowNode;
                }
            }
        }

        private void mnuExpandAll_Click(object sender, EventArgs e)
        {
            tvQCActions.ExpandAll();
        }

        private void mnuCollapseAll_Click(object sender, EventArgs e)
        {
            tvQCActions.CollapseAll();
        }

        /// <summary>
        /// Only action lists can be removed from the context menu; for any other selection the
        /// click does nothing.
        /// </summary>
        private void mnuRemove_Click(object sender, EventArgs e)
        {
            TreeNode treeNode = tvQCActions.SelectedNode;
            if (treeNode.Tag is QcActionList)
                btnRmvAction_Click(sender, e);
        }

        private void btnRmvRule_Click(object sender, EventArgs e)
        {
            TreeNode treeNode = tvQCActions.SelectedNode;
            TreeNode parentNode = treeNode.Parent;
            string str = parentNode.Text;
            List<IRule> lstRule = (List<IRule>)parentNode.Tag;
            IRule rule = (IRule)treeNode.Tag;
            lstRule.Remove(rule);
            tvQCActions.Nodes.Remove(treeNode);
        }

        /// <summary>
        /// Highlights every action list whose IsInList matches the search text, selects and expands
        /// the first match, and reports when there is none.
        /// </summary>
        private void btnFind_Click(object sender, EventArgs e)
        {
            Boolean blnFlag = false;
            // Collapsing and clearing colours first means only this search's matches are
            // highlighted and expanded.
            tvQCActions.CollapseAll();
            resetTreeBackColors(tvQCActions.Nodes);
            // Only top-level nodes are checked, and [DEFAULT] is skipped because its Tag is not a
            // QcActionList.
            foreach (TreeNode tnAction in tvQCActions.Nodes)
            {
                if (tnAction.Tag is QcActionList)
                {
                    QcActionList objQcActionList = (QcActionList)tnAction.Tag;
                    if (objQcActionList.IsInList(txtFind.Text))
                    {
                        tnAction.BackColor = RulesetEditorConstants.clrTreeHighlight;
                        // blnFlag stays false until the first match. It decides which node gets
                        // the selection and whether the "not found" box is shown.
                        if (!blnFlag)
                        {
                            tvQCActions.SelectedNode = tnAction;
                            tnAction.Expand();
                            blnFlag = true;
                        }
                    }
                }
            }
            if (!blnFlag)
            {
                MessageBox.Show("Couldn't Find Action");
            }
        }

        /// <summary>
        /// Lets the user pick an action name from a dialog and then runs the same search as the
        /// Find button. An empty selection, for example after cancelling, leaves the text box and
        /// highlights as they were.
        /// </summary>
        private void mnuFindAction_Click(object sender, EventArgs e)
        {
            DlgFindAction dlgFind = new DlgFindAction();
            dlgFind.setup(actionNames);
            dlgFind.ShowDialog();
            if (dlgFind._sSelected.Length > 0)
            {
                txtFind.Text = dlgFind._sSelected;
                btnFind_Click(sender, e);
            }
            
        }

        /// <summary>
        /// Asks for text and highlights every node below the top level whose searchable Tag matches
        /// it. Nothing is searched unless the box closes with Ok.
        /// </summary>
        private void mnuFindText_Click(object sender, EventArgs e)
        {
            DlgInputBox inputBox = new DlgInputBox();
            inputBox.Setup("Search for Text", "Enter the Text to Search For", "");
            inputBox.ShowDialog();
            String upText = inputBox.Data;

            if (inputBox.Ok)
            {
                foreach (TreeNode tnNode in tvQCActions.Nodes)
                {
                    tnNode.Expand();
                    checkText(tnNode, upText);
                }
            }
        }

        /// <summary>
        /// Goes through every child of the node, depth first. Each node's colour is reset before it
        /// is tested, so earlier highlights are cleared as it goes. The top-level nodes passed in
        /// are not recoloured here.
        /// </summary>
        private void checkText(TreeNode ndRoot, String text)
        {
            foreach (TreeNode tnNode in ndRoot.Nodes)
            {
                tnNode.BackColor = tvQCActions.BackColor;
                // Only Tags that implement ISearchable are asked; other nodes stay unhighlighted,
                // but their children are still visited.
                if (tnNode.Tag.GetType().GetInterface(typeof(ISearchable).FullName) != null)
                {
                    if (((ISearchable)tnNode.Tag).search(SearchType.TEXT, text)) tnNode.BackColor = RulesetEditorConstants.clrTreeHighlight;
                }
                if (tnNode.Nodes.Count > 0) checkText(tnNode, text);
            }
        }
        /// <summary>
        /// Moves the selection to the next node painted in the highlight colour, then returns focus
        /// to the tree so the selection shows.
        /// </summary>
        private void mnuNextHighlighted_Click(object sender, EventArgs e)
        {
            Boolean res = UIHelper.treeSelectNextHighlighted(tvQCActions, tvQCActions.SelectedNode, RulesetEditorConstants.clrTreeHighlight);
            tvQCActions.Focus();
        }

        private void previousHighlightedToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Boolean res = UIHelper.treeSelectPrevHighlighted(tvQCActions, tvQCActions.SelectedNode, RulesetEditorConstants.clrTreeHighlight);
            tvQCActions.Focus();
        }
        private void mnuResetColors_Click(object sender, EventArgs e)
        {
            resetTreeBackColors(tvQCActions.Nodes);

        }
        /// <summary>
        /// Recursively paints every node, at every depth, with the tree's own back colour, which
        /// removes all search highlights.
        /// </summary>
        private void resetTreeBackColors(TreeNodeCollection tnc)
        {
            foreach (TreeNode tnNode in tnc)
            {
                tnNode.BackColor = tvQCActions.BackColor;
                resetTreeBackColors(tnNode.Nodes);
            }
        }
        /// <summary>
        /// Asks the dialog for a consequence class for ALM and this entity type; when it returns
        /// null, nothing is searched. Otherwise each top-level node is expanded and its subtree is
        /// searched for that type.
        /// </summary>
        private void mnuFindCsq_Click(object sender, EventArgs e)
        {
            DlgFindCsqCondVer dlgFindSearchable = new DlgFindCsqCondVer(rulesetEntity.RulesetContext);
            Type typ = dlgFindSearchable.getConsequenceClass("ALM", rulesetEntity.RulesetEntityType);
            if (typ != null)
            {
                foreach (TreeNode tnNode in tvQCActions.Nodes)
                {
                    tnNode.Expand();
                    checkHighlightType(tnNode, typ, SearchType.CONSEQUENCE);
                }
            }
        }
        /// <summary>
        /// Highlights a node when its Tag is an instance of the type, otherwise resets its colour.
        /// An ISearchable Tag asked about the type's full name can still turn on a highlight the
        /// type test did not. It recurses through all children.
        /// </summary>
        private void checkHighlightType(TreeNode ndRoot, Type typ, SearchType oSearchType)
        {
            foreach (TreeNode tnNode in ndRoot.Nodes)
            {
                if (typ.IsInstanceOfType(tnNode.Tag))
                {
                    tnNode.BackColor = RulesetEditorConstants.clrTreeHighlight;
                }
                else
                {
                    tnNode.BackColor = tvQCActions.BackColor;
                }
                if (tnNode.Tag.GetType().GetInterface(typeof(ISearchable).FullName) != null)
                {
                    if (((ISearchable)tnNode.Tag).search(oSearchType, typ.FullName)) tnNode.BackColor = RulesetEditorConstants.clrTreeHighlight;
                }
                if (tnNode.Nodes.Count > 0) checkHighlightType(tnNode, typ, oSearchType);
            }
        }

        /// <summary>
        /// Same flow as the consequence search, using the condition class the dialog returns and
        /// SearchType.CONDITION.
        /// </summary>
        private void mnuFindCond_Click(object sender, EventArgs e)
        {
            DlgFindCsqCondVer dlgFindSearchable = new DlgFindCsqCondVer(rulesetEntity.RulesetContext);
            Type typ = dlgFindSearchable.getConditionClass("ALM", rulesetEntity.RulesetEntityType);
            if (typ != null)
            {
                foreach (TreeNode tnNode in tvQCActions.Nodes)
                {
                    tnNode.Expand();
                    checkHighlightType(tnNode, typ, SearchType.CONDITION);
                }
            }

        }

        /// <summary>
        /// Same flow as the consequence search, using the verification class the dialog returns and
        /// SearchType.VERIFICATION.
        /// </summary>
        private void mnuFindVerification_Click(object sender, EventArgs e)
        {
            DlgFindCsqCondVer dlgFindSearchable = new DlgFindCsqCondVer(rulesetEntity.RulesetContext);
            Type typ = dlgFindSearchable.getVerificationClass("ALM", rulesetEntity.RulesetEntityType);
            if (typ != null)
            {
                foreach (TreeNode tnNode in tvQCActions.Nodes)
                {
                    tnNode.Expand();
                    checkHighlightType(tnNode, typ, SearchType.VERIFICATION);
                }
            }
        }
        /// <summary>
        /// Sets the context-menu items each time the menu opens. All three start disabled and are
        /// enabled only for the Tag types listed below, so a stale state from an earlier selection
        /// never carries over.
        /// </summary>
        private void mnupopCopyPaste_Opening(object sender, CancelEventArgs e)
        {
            mnuCopy.Enabled = false;
            mnuPaste.Enabled = false;
            mnuRemove.Enabled = false;

            TreeNode treeNode = tvQCActions.SelectedNode;
            if (treeNode == null)
            {
                UIHelper.ShowLineMenu(mnuSrcLineNo, null);
            }
            else
            {
                UIHelper.ShowLineMenu(mnuSrcLineNo, treeNode.Tag);
                // The [DEFAULT] root and action lists share one branch: Remove is enabled for
                // both, but mnuRemove_Click acts only on action lists. Paste is offered only when
                // clipboard data in "GLX.QcActionList" format is present.
                if (treeNode.Tag == null || treeNode.Tag is QcActionList)
                {
                    if (treeNode.Tag is QcActionList)
                    {
                        // Copy of an action list is enabled whatever isEditable is.
                        mnuCopy.Enabled = true;
                    }
                    if (Clipboard.ContainsData("GLX.QcActionList"))
                    {
                        mnuPaste.Enabled = isEditable;
                    }
                    mnuRemove.Enabled = isEditable;
                }
                else if (treeNode.Tag is IConsequence)
                {
                    mnuCopy.Enabled = isEditable;
                }
                else if (treeNode.Tag is IVerification)
                {
                    mnuCopy.Enabled = isEditable;
                }
                else if (treeNode.Tag is List<IConsequence>)
                {
                    // On a list node, Paste depends on clipboard data in the format mnuPaste_Click
                    // reads for that list, so the menu offers no paste the handler would not carry
                    // out.
                    mnuCopy.Enabled = isEditable;
                    if (Clipboard.ContainsData("GLX.Consequence"))
                    {
                        mnuPaste.Enabled = isEditable;
                    }
                }
                else if (treeNode.Tag is List<IVerification>)
                {
                    mnuCopy.Enabled = isEditable;
                    if (Clipboard.ContainsData("GLX.Verification"))
                    {
                        mnuPaste.Enabled = isEditable;
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the diff icons from the given node up to the top of the tree. Nodes whose Tag
        /// implements IDiff get their own diff type. Others, such as list nodes and [DEFAULT], are
        /// passed to SetArtificialNode. Nothing happens when global diff is off.
        /// </summary>
        private void UpdateParents(TreeNode nd)
        {
            if (RulesetEditorConstants.IsDiffEnabled)
            {
                if (nd != null)
                {
                    if (nd.Tag is IDiff)
                    {
                        UIHelper.SetNodeImage(nd, ((IDiff)nd.Tag).GetDiffType());
                    }
                    else
                    {
                        UIHelper.SetArtificialNode(nd);
                    }
                    // The recursion ends at a top-level node, whose Parent is null.
                    UpdateParents(nd.Parent);
                }
            }
        }

        /// <summary>
        /// Shows the source line for the selected item when its Tag implements IPersist, passing
        /// the node text along; other nodes are ignored.
        /// </summary>
        private void mnuSrcLineNo_Click(object sender, EventArgs e)
        {
            TreeNode treeNode = tvQCActions.SelectedNode;
            if (treeNode.Tag is IPersist)
            {
                UIHelper.ShowLineNumber(treeNode.Tag as IPersist, treeNode.Text);
            }
        }
    }
}
