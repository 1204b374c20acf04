/*
 * A WinForms user control that edits the approver views of one ruleset entity as a tree, with a
 * per-node editor on the right. Each approver view node has a "[Rules]" child tagged with the
 * view's rule list, and rule, condition-list and condition nodes sit below it. Every node's Tag
 * holds the model object it shows. Handlers choose what to do from the Tag's runtime type and
 * change those model lists directly. setup must run before any interaction, because it binds the
 * entity and its list and builds the tree. Editing in a child editor fires TextChanged, which
 * refreshes the node's label, its diff state and the images of its ancestors. Copy and paste go
 * through the clipboard as XML under the formats "GLX.ApproverView", "GLX.Rule" and
 * "GLX.Condition".
 */
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Ruleset.Editor.UIControl;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Telsatra.AgiliProve.Core.Ruleset;
using Telsatra.AgiliProve.Ruleset.Editor;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.UI
{
   
	#region IRulesetEntity CTL
    
	/// <summary>
	/// The tree sits in Panel1 of splitContainer1. Panel2 is emptied and refilled with the editor
	/// that matches the selected node on every selection change.
	/// </summary>
	public class CtlApproverViewsEditor : UserControl
    {
        private SplitContainer splitContainer1;
        private Button btnRmv;
        private Button btnAdd;
        private System.Windows.Forms.TreeView tvItems;
        private Button btnRmvRule;
        private Button btnAddRule;
        private Button btnDown;
        private Button btnUp;
        private ContextMenuStrip mnupopCopyPaste;
        private ToolStripMenuItem mnuCopy;
        private ToolStripMenuItem mnuPaste;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem mnuRemove;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem mnuExpandAll;
        private ToolStripMenuItem mnuCollapseAll;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripMenuItem mnuFindCsq;
        private ToolStripMenuItem mnuFindCond;
        private ToolStripMenuItem mnuFindVerification;
        private ToolStripMenuItem mnuFindText;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItem mnuNextHighlighted;
        private ToolStripMenuItem mnuPreviousHighlighted;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripMenuItem mnuResetColors;
        /// <summary>
        /// Set by setup. It owns new views and rules, and items created by paste.
        /// </summary>
        private IRulesetEntity RulesetEntity = null;
        /// <summary>
        /// The entity's own approverViews list object, so reset reads the live collection. Views
        /// are added and removed through the entity's AddApproverView and RemoveApproverView.
        /// </summary>
        private List<IApproverView> ApproverViews = null;
        /// <summary>
        /// Copied from RulesetEditorConstants.IsEditable in setup. Every enabling of an edit button
        /// or of paste is combined with it.
        /// </summary>
        private bool isEditable = true;
		/// <summary>
		/// Passed in through setup. Some handlers read this field and others read
		/// RulesetEditorConstants.IsDiffEnabled directly, so both affect diff behaviour.
		/// </summary>
		private bool diffEnabled = false;
		private ToolStripSeparator toolStripSeparator6;
		private ToolStripMenuItem mnuSrcLineNo;
		private System.ComponentModel.IContainer components = null;

		public CtlApproverViewsEditor()
        {
            InitializeComponent();
        }

		/// <summary>
		/// rulesetEntity must be an AbstractALMRulesetEntity, or the cast throws. Until this runs,
		/// ApproverViews is null and reset would throw.
		/// </summary>
		public void setup(IRulesetEntity rulesetEntity, bool diffEnabled)
		{
			this.RulesetEntity = rulesetEntity;
			this.diffEnabled = diffEnabled;
            tvItems.ImageList = diffEnabled ? RulesetEditorConstants.DiffImages : null;
			isEditable = RulesetEditorConstants.IsEditable;
            ApproverViews = ((AbstractALMRulesetEntity)rulesetEntity).approverViews;
			reset();

			// In read-only mode the buttons are disabled here. RefreshTreeSelected ANDs each
			// button with isEditable, so they stay off after later selections.
			if(!isEditable)
			{
				btnUp.Enabled = false;
				btnDown.Enabled = false;
				btnAdd.Enabled = false;
				btnRmv.Enabled = false;
				btnAddRule.Enabled = false;
				btnRmvRule.Enabled = false;
			}
		}

		//Data Functions
		private void reset()
		{
			tvItems.Nodes.Clear();
			// The sort key is OverrideDisplay when it is non-empty and ApprovalSelection
			// otherwise, the same prefix AddApproverView puts in the label. For example, a view
			// with OverrideDisplay "A" sorts before one with an empty OverrideDisplay and
			// ApprovalSelection "B".
			IOrderedEnumerable<IApproverView> list = ApproverViews.OrderBy(m => string.IsNullOrEmpty(m.OverrideDisplay) ? m.ApprovalSelection : m.OverrideDisplay);
			foreach (IApproverView approverView in list)
			{
				AddApproverView(approverView);
			}
		}

		private void AddApproverView(IApproverView approverView)
		{
			// Label format is "display :: ActionName". ApprovalSelection "Lead" with ActionName
			// "Approve" and no override gives "Lead :: Approve".
			TreeNode nd = new TreeNode((string.IsNullOrEmpty(approverView.OverrideDisplay) ? approverView.ApprovalSelection : approverView.OverrideDisplay) + " :: " + approverView.ActionName);
			nd.Tag = approverView;
			// The "[Rules]" node is tagged with the VisibleSupport.Rules list itself, so adding to
			// or removing from this tag later changes the model.
			TreeNode ndRules = new TreeNode("[Rules]");
			ndRules.Tag = approverView.VisibleSupport.Rules;
			UIHelper.addRules(approverView.VisibleSupport.Rules, ndRules);
			nd.Nodes.Add(ndRules);
			// The list tag is not a diff object, so it is marked artificial, just as UpdateParents
			// does for non-IDiff nodes.
			UIHelper.SetArtificialNode(ndRules);
			tvItems.Nodes.Add(nd);
            UIHelper.SetNodeImage(nd, approverView.GetDiffType());
		}

		/// <summary>
		/// A new view gets placeholder names and is appended at the end of the tree without
		/// re-sorting. It takes its sorted place on the next reset.
		/// </summary>
		private void btnAdd_Click(object sender, EventArgs e)
		{
			IApproverView approverView = new ApproverView(RulesetEntity);
			approverView.ActionName = "[ActionName]";
			approverView.ApprovalSelection = "[ApprovalSelection]";
			AddApproverView(approverView);
			((AbstractALMRulesetEntity)RulesetEntity).AddApproverView(approverView);
		}

		/// <summary>
		/// This handler relies on an approver view node being selected. RefreshTreeSelected enables
		/// btnRmv only for an ApproverView tag.
		/// </summary>
		private void btnRmv_Click(object sender, EventArgs e)
		{
			TreeNode nd = tvItems.SelectedNode;
			IApproverView approverView = (IApproverView)nd.Tag;
			((AbstractALMRulesetEntity)RulesetEntity).RemoveApproverView(approverView);
			tvItems.Nodes.Remove(nd);
		}

		private void tvItems_AfterSelect(object sender, TreeViewEventArgs e)
		{
			RefreshTreeSelected();
		}

		private void RefreshTreeSelected()
		{
			// The old editor is removed and every action button is disabled first. Each branch
			// then turns on only what fits the new node, so no button stays enabled from an
			// earlier selection.
			splitContainer1.Panel2.Controls.Clear();
			btnRmv.Enabled = false;
			btnAddRule.Enabled = false;
			btnRmvRule.Enabled = false;
			btnUp.Enabled = false;
			btnDown.Enabled = false;
			TreeNode nd = tvItems.SelectedNode;
			if (nd.Tag is ApproverView)
			{
				UIHelper.SetDiffStatus((ApproverView)nd.Tag);
				IApproverView approverView = (IApproverView)nd.Tag;
				btnRmv.Enabled = isEditable;
				CtlApproverViewEditor ave = new CtlApproverViewEditor();
                ave.setup(RulesetEntity,  approverView, RulesetEditorConstants.IsDiffEnabled);
				// The editor is sized to Panel2 and anchored on all sides so it follows the
				// splitter and control resizes.
				ave.Bounds = new System.Drawing.Rectangle(0, 0, splitContainer1.Panel2.Width, splitContainer1.Panel2.Height);
                ave.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
				// TextChanged is the child editor's edit notification. The handlers act on
				// tvItems.SelectedNode, which is still the node that built this editor, because
				// any change of selection rebuilds the panel.
				ave.TextChanged += new EventHandler(ave_TextChanged);
				splitContainer1.Panel2.Controls.Add(ave);
			}
			else if (nd.Tag is List<IRule>)
			{
                UIHelper.SetDiffStatus("");
				btnAddRule.Enabled = isEditable;
			}
			else if (nd.Tag is IRule)
			{
				UIHelper.SetDiffStatus((IRule)nd.Tag);
				// Up and Down are enabled only when a sibling exists on that side. This keeps the
				// index ±1 used by btnUp_Click and btnDown_Click in range.
				if (nd.PrevNode != null)
					btnUp.Enabled = isEditable;
				if (nd.NextNode != null)
					btnDown.Enabled = isEditable;
				btnRmvRule.Enabled = isEditable;
				CtlRuleEditor ruleEd = new CtlRuleEditor();
				ruleEd.Bounds = new System.Drawing.Rectangle(0, 0, splitContainer1.Panel2.Width, splitContainer1.Panel2.Height);
                ruleEd.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
				ruleEd.Setup((IRule)nd.Tag, RulesetEntity, RulesetEditorConstants.IsDiffEnabled);
				ruleEd.TextChanged += new EventHandler(ruleEd_TextChanged);
				splitContainer1.Panel2.Controls.Add(ruleEd);
			}
			else if (nd.Tag is List<ICondition>)
			{
				UIHelper.SetDiffStatus("");
				CtlConditionListEditor condleEd = new CtlConditionListEditor(RulesetEditorConstants.IsDiffEnabled);
				condleEd.Bounds = new System.Drawing.Rectangle(0, 0, splitContainer1.Panel2.Width, splitContainer1.Panel2.Height);
                condleEd.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
				condleEd.Setup((List<ICondition>)nd.Tag, RulesetEntity);
				condleEd.TextChanged += new EventHandler(condleEd_TextChanged);                
				splitContainer1.Panel2.Controls.Add(condleEd);
			}
			else if (nd.Tag is ICondition)
			{
				UIHelper.SetDiffStatus((ICondition)nd.Tag);
				if (nd.PrevNode != null)
					btnUp.Enabled = isEditable;
				if (nd.NextNode != null)
					btnDown.Enabled = isEditable;
				CtlConditionEditor condEd = new CtlConditionEditor();
				condEd.Bounds = new System.Drawing.Rectangle(0, 0, splitContainer1.Panel2.Width, splitContainer1.Panel2.Height);
                condEd.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
				condEd.Setup((ICondition)nd.Tag, diffEnabled);
				condEd.TextChanged += new EventHandler(condEd_TextChanged);
				splitContainer1.Panel2.Controls.Add(condEd);
			}
		}

		private void ave_TextChanged(object sender, EventArgs e)
		{
			TreeNode nd = tvItems.SelectedNode;
			IApproverView approView = (IApproverView)nd.Tag;
			// The label is rebuilt as in AddApproverView, but the tree is not re-sorted after a
			// display change.
			nd.Text = (string.IsNullOrEmpty(approView.OverrideDisplay) ? approView.ApprovalSelection : approView.OverrideDisplay) + " :: " + approView.ActionName;
            // The diff hash is regenerated before comparing with CompareObject, so the image
            // reflects the edited state.
            approView.GenerateDiffHash(true);
            approView.DoCompare(approView.CompareObject, true);
            UIHelper.SetNodeImage(nd, approView.GetDiffType());
        }

		private void ruleEd_TextChanged(object sender, EventArgs e)
		{
			TreeNode nd = tvItems.SelectedNode;
			Rule rule = (Rule)nd.Tag;
			// The rule label is "ALLOW " or "DENY " followed by the name. For example, Allow false
			// with Name "X" gives "DENY X".
			nd.Text = (rule.Allow ? "ALLOW " : "DENY ") + rule.Name;
			if (diffEnabled)
			{
				// Path upward is rule node, then "[Rules]" node, then approver view node.
				IApproverView approverView = (IApproverView)nd.Parent.Parent.Tag; //avs->aV->ent
                approverView.GenerateDiffHash(true);
                approverView.DoCompare(approverView.CompareObject, true);
            }
			// The children are rebuilt from the rule because the rule editor may have changed its
			// conditions.
			nd.Nodes.Clear();
			UIHelper.addRuleChildren(rule, nd);

			if (RulesetEditorConstants.IsDiffEnabled)
			{
                UIHelper.SetNodeImage(nd, rule.GetDiffType());
                UpdateParents(nd.Parent);
            }
		}

		private void condEd_TextChanged(object sender, EventArgs e)
		{
			TreeNode nd = tvItems.SelectedNode;
			nd.Text = ((ICondition)nd.Tag).ToString();
			if (diffEnabled)
			{
				// Path upward is condition node, then condition-list node, then rule node. This
				// relies on conditions sitting exactly two levels below their rule.
				IRule rule = (IRule)nd.Parent.Parent.Tag;
                rule.GenerateDiffHash(false);
                rule.DoCompare(null, false);
                ICondition cond = (ICondition)nd.Tag;
                 UIHelper.SetNodeImage(nd, cond.GetDiffType());
                UpdateParents(nd.Parent);
            }
		}

		private void condleEd_TextChanged(object sender, EventArgs e)
		{
			TreeNode nd = tvItems.SelectedNode;
			List<ICondition> cl = (List<ICondition>)nd.Tag;
			if (RulesetEditorConstants.IsDiffEnabled)
			{
                // A condition-list node sits directly under its rule node.
                IRule rule = (IRule)nd.Parent.Tag;
                rule.GenerateDiffHash(true);
                rule.DoCompare(null, true);
            }
			// The children are rebuilt from the list, the list node is marked artificial again,
			// and then the ancestors are refreshed. UpdateParents does nothing when diff is off.
			nd.Nodes.Clear();
			UIHelper.addConditionList((List<ICondition>)nd.Tag, nd);
			UIHelper.SetArtificialNode(nd);
			UpdateParents(nd.Parent);
		}

		/// <summary>
		/// The rule is added straight to the list tag. Selecting its new node fires AfterSelect,
		/// which opens the rule editor.
		/// </summary>
		private void btnAddRule_Click(object sender, EventArgs e)
		{
			TreeNode nd = tvItems.SelectedNode;
			if (nd.Tag is List<IRule>)
			{
				IRule rule = new Rule(RulesetEntity);
				rule.Name = "[NEW RULE]";
				((List<IRule>)nd.Tag).Add(rule);
				TreeNode ruleNd = UIHelper.addRule(rule, nd);
				tvItems.SelectedNode = ruleNd;
				if (diffEnabled)
					UpdateParents(nd);
			}
		}

		private void btnRmvRule_Click(object sender, EventArgs e)
		{
			TreeNode nd = tvItems.SelectedNode;
			Rule rule = (Rule)nd.Tag;
			TreeNode ndPar = nd.Parent;
			// The grandparent is captured before the node is removed, because a removed TreeNode
			// no longer has a Parent.
			TreeNode ndAvPar = nd.Parent.Parent;
			// The model list and the tree are changed together, so the order of the "[Rules]"
			// children stays equal to the list.
			if (ndPar.Tag is List<IRule>)
			{
				List<IRule> rules = (List<IRule>)ndPar.Tag;
				rules.Remove(rule);
				ndPar.Nodes.Remove(nd);
                if (diffEnabled)
                {
                    IApproverView approverView = (IApproverView)ndAvPar.Tag;
                    approverView.GenerateDiffHash(true);
                    approverView.DoCompare(approverView.CompareObject, true);
                    UpdateParents(ndPar);
                }
            }
		}

		/// <summary>
		/// All three items are turned off on each opening, then enabled from the selected node's
		/// Tag. mnuSrcLineNo gets the Tag, or null when nothing is selected.
		/// </summary>
		private void mnupopCopyPaste_Opening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			mnuCopy.Enabled = false;
			mnuPaste.Enabled = false;
			mnuRemove.Enabled = false;
			TreeNode nd = tvItems.SelectedNode;
			if (nd == null)
			{
				UIHelper.ShowLineMenu(mnuSrcLineNo, null);
			}
			else
			{
				UIHelper.ShowLineMenu(mnuSrcLineNo, nd.Tag);
				// This is a separate if, not part of the chain below. Copy on rules and lists is
				// enabled even when read-only, because copying changes nothing. Paste needs
				// isEditable and a clipboard entry in the matching format.
				if (nd.Tag is IApproverView)
				{
					mnuCopy.Enabled = isEditable;
					if (System.Windows.Forms.Clipboard.ContainsData("GLX.ApproverView"))
						mnuPaste.Enabled = isEditable;
				}

				if (nd.Tag is Rule)
				{
					mnuCopy.Enabled = true;
					mnuRemove.Enabled = isEditable;
				}
				else if (nd.Tag is List<IRule>)
				{
					mnuCopy.Enabled = true;
					if (System.Windows.Forms.Clipboard.ContainsData("GLX.Rule"))
						mnuPaste.Enabled = isEditable;
				}
				else if (nd.Tag is List<ICondition>)
				{
					mnuCopy.Enabled = true;
					if (System.Windows.Forms.Clipboard.ContainsData("GLX.Condition"))
						mnuPaste.Enabled = isEditable;
				}
				else if (nd.Tag is ICondition)
					mnuCopy.Enabled = isEditable;
			}
		}

		private void mnuCopy_Click(object sender, EventArgs e)
		{
			TreeNode nd = tvItems.SelectedNode;
			// noCond defaults to true. Holding both Shift and Ctrl while choosing Copy passes
			// false instead.
			bool noCond = true;
			if ((System.Windows.Forms.Control.ModifierKeys & Keys.Shift) == Keys.Shift && (System.Windows.Forms.Control.ModifierKeys & Keys.Control) == Keys.Control)
			{
				noCond = false;
			}
			if (nd.Tag is IApproverView)
			{
				// Approver views are copied under an explicit format. All other nodes go through
				// the node-based overload.
				RulesetEditorConstants.CopyToClipboard("GLX.ApproverView", nd.Tag as IPersist, noCond);
			}
			else
			{
				RulesetEditorConstants.CopyToClipboard(nd, noCond);
			}
		}

		private void mnuPaste_Click(object sender, EventArgs e)
		{
			// The flag is raised while clipboard XML is loaded and lowered at the end, so only the
			// objects built during this paste see it.
			Telsatra.AgiliProve.Core.API.Helpers.DiffHelper.ResetUID = true;//Setup Vew UID for Copy Paste

			TreeNode nd = tvItems.SelectedNode;
			if (nd.Tag is IApproverView)
			{
				if (System.Windows.Forms.Clipboard.ContainsData("GLX.ApproverView"))
				{
					// The payload is XML text, and each child of its root becomes one new view
					// owned by RulesetEntity.
					string cbd = (string)(System.Windows.Forms.Clipboard.GetData("GLX.ApproverView"));
					System.Xml.Linq.XDocument doc = System.Xml.Linq.XDocument.Parse(cbd);
					foreach (System.Xml.Linq.XElement av in doc.Root.Elements())
					{
						ApproverView avNew = new ApproverView(RulesetEntity);
						avNew.DoLoadXML(av);
						((AbstractALMRulesetEntity)RulesetEntity).AddApproverView(avNew);
					}
					// The whole tree is rebuilt, so pasted views appear in sorted position and
					// collapse state is lost.
					reset();
				}
			}
			else if (nd.Tag is List<IRule>)
			{
				if (System.Windows.Forms.Clipboard.ContainsData("GLX.Rule"))
				{
					List<IRule> rules = (List<IRule>)nd.Tag;
					string cbd = (string)(System.Windows.Forms.Clipboard.GetData("GLX.Rule"));
					System.Xml.Linq.XDocument doc = System.Xml.Linq.XDocument.Parse(cbd);
					foreach (System.Xml.Linq.XElement ruleEle in doc.Root.Elements())
					{
						Rule rule = new Rule(RulesetEntity);
						rule.RulesetEntity = RulesetEntity;
						rule.DoLoadXML(ruleEle);
						// Each pasted rule gets a node and a list entry. RefreshTreeSelected then
						// reruns the button logic for the list node.
						UIHelper.addRule(rule, nd);
						rules.Add(rule);
					}
					RefreshTreeSelected();
				}
			}
			else if (nd.Tag is List<ICondition>)
			{
				if (System.Windows.Forms.Clipboard.ContainsData("GLX.Condition"))
				{
					List<ICondition> conds = (List<ICondition>)nd.Tag;
					string cbd = (string)(System.Windows.Forms.Clipboard.GetData("GLX.Condition"));
					System.Xml.Linq.XDocument doc = System.Xml.Linq.XDocument.Parse(cbd);
					foreach (System.Xml.Linq.XElement condEle in doc.Root.Elements())
					{
						// The condition type is chosen by the element's "impl" attribute through
						// ConditionUtil, and the condition then loads its own settings.
						ICondition cond = RulesetEntity.RulesetContext.ConditionUtil.GetConditionByName(condEle.GetAttributeString("impl"));
						cond.RulesetEntity = RulesetEntity;
						cond.DoLoadXML(condEle);
						UIHelper.addCondition(cond, nd);
						conds.Add(cond);
					}
					RefreshTreeSelected();
				}
			}

			Telsatra.AgiliProve.Core.API.Helpers.DiffHelper.ResetUID = false;//Reset Vew UID for Off
		}

		/// <summary>
		/// A previous sibling exists, because Up is enabled only then, so ndx-1 is at least 0. The
		/// model list is moved by the same step so list order keeps matching node order.
		/// Re-selecting fires AfterSelect, which rebuilds the editor and buttons for the new
		/// position.
		/// </summary>
		private void btnUp_Click(object sender, EventArgs e)
		{
			TreeNode nd = tvItems.SelectedNode;
			TreeNode ndPar = nd.Parent;

			int ndx = ndPar.Nodes.IndexOf(nd);
			ndPar.Nodes.Remove(nd);
			ndPar.Nodes.Insert(ndx - 1, nd);
			tvItems.SelectedNode = nd;
			if (nd.Tag is Rule)
			{
				IRule rule = (IRule)nd.Tag;
				List<IRule> rules = (List<IRule>)ndPar.Tag;
				int ruleNdx = rules.IndexOf(rule);
				rules.Remove(rule);
				rules.Insert(ruleNdx - 1, rule);
			}
			else if (nd.Tag is ICondition)
			{
				ICondition cond = (ICondition)nd.Tag;
				List<ICondition> conds = (List<ICondition>)ndPar.Tag;
				int condNdx = conds.IndexOf(cond);
				conds.Remove(cond);
				conds.Insert(condNdx - 1, cond);
			}
		}

		/// <summary>
		/// After removing at ndx, inserting at ndx+1 stays in range because a next sibling existed.
		/// For example, [a,b,c] moving a: remove gives [b,c], insert at 1 gives [b,a,c].
		/// </summary>
		private void btnDown_Click(object sender, EventArgs e)
		{
			TreeNode nd = tvItems.SelectedNode;
			TreeNode ndPar = nd.Parent;

			int ndx = ndPar.Nodes.IndexOf(nd);
			ndPar.Nodes.Remove(nd);
			ndPar.Nodes.Insert(ndx + 1, nd);
			tvItems.SelectedNode = nd;
			if (nd.Tag is Rule)
			{
				IRule rule = (IRule)nd.Tag;
				List<IRule> rules = (List<IRule>)ndPar.Tag;
				int ruleNdx = rules.IndexOf(rule);
				rules.Remove(rule);
				rules.Insert(ruleNdx + 1, rule);
			}
			else if (nd.Tag is ICondition)
			{
				ICondition cond = (ICondition)nd.Tag;
				List<ICondition> conds = (List<ICondition>)ndPar.Tag;
				int condNdx = conds.IndexOf(cond);
				conds.Remove(cond);
				conds.Insert(condNdx + 1, cond);
			}
		}

		/// <summary>
		/// Old highlights are cleared only when the dialog is confirmed. Each top-level node is
		/// expanded and searched, and a cancel leaves the tree untouched.
		/// </summary>
		private void mnuFindText_Click(object sender, EventArgs e)
		{
			DlgInputBox dib = new Telsatra.AgiliProve.Ruleset.Editor.UIControl.DlgInputBox();
			dib.Setup("Search for Text", "Enter the Text to Search For", "");
			dib.ShowDialog();
			if (dib.Ok)
			{
				ResetTreeBackColors(this.tvItems.Nodes);
				foreach (TreeNode nd in tvItems.Nodes)
				{
					nd.Expand();
					string text = dib.Data;
					CheckText(nd, text);
				}
			}
		}

		private void ResetTreeBackColors(TreeNodeCollection tnc)
		{
			foreach (TreeNode tn in tnc)
			{
				tn.BackColor = tvItems.BackColor;
				ResetTreeBackColors(tn.Nodes);
			}
		}

		/// <summary>
		/// Top-level nodes are tested only when they hold an IApproverView. Every descendant is
		/// reset to the tree colour, then tested if its Tag implements ISearchable, and the search
		/// recurses into any node with children.
		/// </summary>
		private void CheckText(TreeNode ndRoot, string text)
		{
			if (ndRoot.Tag is IApproverView)
			{
				IApproverView avRoot = (IApproverView)ndRoot.Tag;
				if (((Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.ISearchable)avRoot).search(Telsatra.AgiliProve.Core.API.Enums.SearchType.TEXT, text) == true)
				{
					//set the back color of the node in the treeView to highlight the search hit :)
					ndRoot.BackColor = RulesetEditorConstants.clrTreeHighlight;
				}
			}
			foreach (TreeNode nd in ndRoot.Nodes)
			{
				nd.BackColor = tvItems.BackColor;
				// The interface is found by full name through reflection instead of an is-check.
				if (nd.Tag.GetType().GetInterface(typeof(Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.ISearchable).FullName) != null)
				{
					if (((Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.ISearchable)nd.Tag).search(Telsatra.AgiliProve.Core.API.Enums.SearchType.TEXT, text) == true)
						//set the back color of the node in the treeView to highlight the search hit :)
						nd.BackColor = RulesetEditorConstants.clrTreeHighlight;
				}
				if (nd.Nodes.Count > 0)
					CheckText(nd, text);//if our node actually has children, keep digging :)
			}
		}

		private void mnuNextHighlighted_Click(object sender, EventArgs e)
		{
			bool found = UIHelper.treeSelectNextHighlighted(this.tvItems, tvItems.SelectedNode, RulesetEditorConstants.clrTreeHighlight);
			// Focus goes back to the tree so the newly selected highlighted node is visible.
			this.tvItems.Focus();
		}

		private void mnuPreviousHighlighted_Click(object sender, EventArgs e)
		{
			UIHelper.treeSelectPrevHighlighted(this.tvItems, tvItems.SelectedNode, RulesetEditorConstants.clrTreeHighlight);
			this.tvItems.Focus();
		}

		private void mnuResetColors_Click(object sender, EventArgs e)
		{
			ResetTreeBackColors(this.tvItems.Nodes);
		}

		private void mnuExpandAll_Click(object sender, EventArgs e)
		{
			// With a selection, only that subtree expands. Otherwise the whole tree expands.
			if (this.tvItems.SelectedNode != null)
				this.tvItems.SelectedNode.ExpandAll();
			else
				this.tvItems.ExpandAll();
		}

		private void mnuCollapseAll_Click(object sender, EventArgs e)
		{
			this.tvItems.CollapseAll();
		}

		/// <summary>
		/// Walks from the given node up to the root. An IDiff tag gets its diff image, and any
		/// other tag is marked artificial. Nothing happens when
		/// RulesetEditorConstants.IsDiffEnabled is false.
		/// </summary>
		private void UpdateParents(TreeNode nd)
		{
			if (RulesetEditorConstants.IsDiffEnabled)
			{
				if (nd != null)
				{
					//set imageindex of node
					if (nd.Tag is IDiff)
					{
                        UIHelper.SetNodeImage(nd, ((IDiff)nd.Tag).GetDiffType());
                    }
                    else
					{
						UIHelper.SetArtificialNode(nd);
					}
					UpdateParents(nd.Parent);
				}
			}
		}

		private void mnuSrcLineNo_Click(object sender, EventArgs e)
		{
			TreeNode nd = tvItems.SelectedNode;
			// Only persisted model objects can report a source line. List tags are skipped.
			if (nd.Tag is IPersist)
			{
				UIHelper.ShowLineNumber((IPersist)nd.Tag, (string)nd.Text);
			}
		}

		protected override void Dispose(bool disposing)
		{
			// components owns the context menu, which is created with it as container.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Lays out the control: the tree and all buttons go in Panel1. Panel2 is left empty for
		/// RefreshTreeSelected to fill, and Up, Down and the Remove menu start disabled or unwired.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.splitContainer1 = new SplitContainer();
			this.btnDown = new Button();
			this.btnUp = new Button();
			this.btnRmvRule = new Button();
			this.btnAddRule = new Button();
			this.tvItems = new System.Windows.Forms.TreeView();
			this.mnupopCopyPaste = new ContextMenuStrip(this.components);
			this.mnuCopy = new ToolStripMenuItem();
			this.mnuPaste = new ToolStripMenuItem();
			this.toolStripSeparator1 = new ToolStripSeparator();
			this.mnuRemove = new ToolStripMenuItem();
			this.toolStripSeparator2 = new ToolStripSeparator();
			this.mnuExpandAll = new ToolStripMenuItem();
			this.mnuCollapseAll = new ToolStripMenuItem();
			this.toolStripSeparator5 = new ToolStripSeparator();
			this.mnuFindCsq = new ToolStripMenuItem();
			this.mnuFindCond = new ToolStripMenuItem();
			this.mnuFindVerification = new ToolStripMenuItem();
			this.mnuFindText = new ToolStripMenuItem();
			this.toolStripSeparator3 = new ToolStripSeparator();
			this.mnuNextHighlighted = new ToolStripMenuItem();
			this.mnuPreviousHighlighted = new ToolStripMenuItem();
			this.toolStripSeparator4 = new ToolStripSeparator();
			this.mnuResetColors = new ToolStripMenuItem();
			this.btnRmv = new Button();
			this.btnAdd = new Button();
			this.toolStripSeparator6 = new ToolStripSeparator();
			this.mnuSrcLineNo = new ToolStripMenuItem();
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.mnupopCopyPaste.SuspendLayout();
			this.SuspendLayout();
			// 
			// splitContainer1
			// 
			this.splitContainer1.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			this.splitContainer1.BorderStyle = BorderStyle.Fixed3D;
			this.splitContainer1.Location = new System.Drawing.Point(3, 3);
			this.splitContainer1.MinimumSize = new System.Drawing.Size(350, 200);
			this.splitContainer1.Name = "splitContainer1";
			this.splitContainer1.Panel1.Controls.Add(this.btnDown);
			this.splitContainer1.Panel1.Controls.Add(this.btnUp);
			this.splitContainer1.Panel1.Controls.Add(this.btnRmvRule);
			this.splitContainer1.Panel1.Controls.Add(this.btnAddRule);
			this.splitContainer1.Panel1.Controls.Add(this.tvItems);
			this.splitContainer1.Panel1.Controls.Add(this.btnRmv);
			this.splitContainer1.Panel1.Controls.Add(this.btnAdd);
			this.splitContainer1.Panel1MinSize = 150;
			this.splitContainer1.Panel2MinSize = 150;
			this.splitContainer1.Size = new System.Drawing.Size(871, 501);
			this.splitContainer1.SplitterDistance = 203;
			this.splitContainer1.TabIndex = 11;
			// 
			// btnDown
			// 
			this.btnDown.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.btnDown.Enabled = false;
			this.btnDown.Location = new System.Drawing.Point(138, 394);
			this.btnDown.Name = "btnDown";
			this.btnDown.Size = new System.Drawing.Size(58, 23);
			this.btnDown.TabIndex = 9;
			this.btnDown.Text = "Down";
			this.btnDown.UseVisualStyleBackColor = true;
			this.btnDown.Click += new EventHandler(this.btnDown_Click);
			// 
			// btnUp
			// 
			this.btnUp.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
			this.btnUp.Enabled = false;
			this.btnUp.Location = new System.Drawing.Point(7, 394);
			this.btnUp.Name = "btnUp";
			this.btnUp.Size = new System.Drawing.Size(58, 23);
			this.btnUp.TabIndex = 8;
			this.btnUp.Text = "Up";
			this.btnUp.UseVisualStyleBackColor = true;
			this.btnUp.Click += new EventHandler(this.btnUp_Click);
			// 
			// btnRmvRule
			// 
			this.btnRmvRule.AllowDrop = true;
			this.btnRmvRule.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.btnRmvRule.Location = new System.Drawing.Point(123, 471);
			this.btnRmvRule.Name = "btnRmvRule";
			this.btnRmvRule.Size = new System.Drawing.Size(73, 23);
			this.btnRmvRule.TabIndex = 7;
			this.btnRmvRule.Text = "Remove";
			this.btnRmvRule.UseVisualStyleBackColor = true;
			this.btnRmvRule.Click += new EventHandler(this.btnRmvRule_Click);
			// 
			// btnAddRule
			// 
			this.btnAddRule.AllowDrop = true;
			this.btnAddRule.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			this.btnAddRule.Location = new System.Drawing.Point(7, 471);
			this.btnAddRule.Name = "btnAddRule";
			this.btnAddRule.Size = new System.Drawing.Size(100, 23);
			this.btnAddRule.TabIndex = 6;
			this.btnAddRule.Text = "Add Rule";
			this.btnAddRule.UseVisualStyleBackColor = true;
			this.btnAddRule.Click += new EventHandler(this.btnAddRule_Click);
			// 
			// tvItems
			// 
			this.tvItems.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			this.tvItems.ContextMenuStrip = this.mnupopCopyPaste;
			this.tvItems.HideSelection = false;
			this.tvItems.Location = new System.Drawing.Point(7, 6);
			this.tvItems.Name = "tvItems";
			this.tvItems.Size = new System.Drawing.Size(189, 382);
			this.tvItems.TabIndex = 5;
			this.tvItems.AfterSelect += new TreeViewEventHandler(this.tvItems_AfterSelect);
			// 
			// mnupopCopyPaste
			// 
			this.mnupopCopyPaste.Items.AddRange(new ToolStripItem[] {
				this.mnuCopy,
				this.mnuPaste,
				this.toolStripSeparator1,
				this.mnuRemove,
				this.toolStripSeparator2,
				this.mnuExpandAll,
				this.mnuCollapseAll,
				this.toolStripSeparator5,
				this.mnuFindCsq,
				this.mnuFindCond,
				this.mnuFindVerification,
				this.mnuFindText,
				this.toolStripSeparator3,
				this.mnuNextHighlighted,
				this.mnuPreviousHighlighted,
				this.toolStripSeparator4,
				this.mnuResetColors,
				this.toolStripSeparator6,
				this.mnuSrcLineNo});
			this.mnupopCopyPaste.Name = "contextMenuStrip1";
			this.mnupopCopyPaste.Size = new System.Drawing.Size(259, 348);
			this.mnupopCopyPaste.Opening += new System.ComponentModel.CancelEventHandler(this.mnupopCopyPaste_Opening);
			// 
			// mnuCopy
			// 
			this.mnuCopy.Name = "mnuCopy";
			this.mnuCopy.Size = new System.Drawing.Size(258, 22);
			this.mnuCopy.Text = "Copy";
			this.mnuCopy.Click += new EventHandler(this.mnuCopy_Click);
			// 
			// mnuPaste
			// 
			this.mnuPaste.Name = "mnuPaste";
			this.mnuPaste.Size = new System.Drawing.Size(258, 22);
			this.mnuPaste.Text = "Paste";
			this.mnuPaste.Click += new EventHandler(this.mnuPaste_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(255, 6);
			// 
			// mnuRemove
			// 
			this.mnuRemove.Name = "mnuRemove";
			this.mnuRemove.Size = new System.Drawing.Size(258, 22);
			this.mnuRemove.Text = "Remove";
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(255, 6);
			// 
			// mnuExpandAll
			// 
			this.mnuExpandAll.Name = "mnuExpandAll";
			this.mnuExpandAll.Size = new System.Drawing.Size(258, 22);
			this.mnuExpandAll.Text = "Expand All";
			this.mnuExpandAll.Click += new EventHandler(this.mnuExpandAll_Click);
			// 
			// mnuCollapseAll
			// 
			this.mnuCollapseAll.Name = "mnuCollapseAll";
			this.mnuCollapseAll.Size = new System.Drawing.Size(258, 22);
			this.mnuCollapseAll.Text = "Collapse All";
			this.mnuCollapseAll.Click += new EventHandler(this.mnuCollapseAll_Click);
			// 
			// toolStripSeparator5
			// 
			this.toolStripSeparator5.Name = "toolStripSeparator5";
			this.toolStripSeparator5.Size = new System.Drawing.Size(255, 6);
			// 
			// mnuFindCsq
			// 
			this.mnuFindCsq.Name = "mnuFindCsq";
			this.mnuFindCsq.Size = new System.Drawing.Size(258, 22);
			this.mnuFindCsq.Text = "Find Consequence...";
			// 
			// mnuFindCond
			// 
			this.mnuFindCond.Name = "mnuFindCond";
			this.mnuFindCond.Size = new System.Drawing.Size(258, 22);
			this.mnuFindCond.Text = "Find Condition...";
			// 
			// mnuFindVerification
			// 
			this.mnuFindVerification.Name = "mnuFindVerification";
			this.mnuFindVerification.Size = new System.Drawing.Size(258, 22);
			this.mnuFindVerification.Text = "Find Verification...";
			// 
			// mnuFindText
			// 
			this.mnuFindText.Name = "mnuFindText";
			this.mnuFindText.Size = new System.Drawing.Size(258, 22);
			this.mnuFindText.Text = "Find Text...";
			this.mnuFindText.Click += new EventHandler(this.mnuFindText_Click);
			// 
			// toolStripSeparator3
			// 
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			this.toolStripSeparator3.Size = new System.Drawing.Size(255, 6);
			// 
			// mnuNextHighlighted
			// 
			this.mnuNextHighlighted.Name = "mnuNextHighlighted";
			this.mnuNextHighlighted.ShortcutKeys = (Keys.N | Keys.Shift | Keys.Control);
			this.mnuNextHighlighted.Size = new System.Drawing.Size(258, 22);
			this.mnuNextHighlighted.Text = "Next Highlighted";
			this.mnuNextHighlighted.Click += new EventHandler(this.mnuNextHighlighted_Click);
			// 
			// mnuPreviousHighlighted
			// 
			this.mnuPreviousHighlighted.Name = "mnuPreviousHighlighted";
			this.mnuPreviousHighlighted.ShortcutKeys = (Keys.P | Keys.Shift | Keys.Control);
			this.mnuPreviousHighlighted.Size = new System.Drawing.Size(258, 22);
			this.mnuPreviousHighlighted.Text = "Previous Highlighted";
			this.mnuPreviousHighlighted.Click += new EventHandler(this.mnuPreviousHighlighted_Click);
			// 
			// toolStripSeparator4
			// 
			this.toolStripSeparator4.Name = "toolStripSeparator4";
			this.toolStripSeparator4.Size = new System.Drawing.Size(255, 6);
			// 
			// mnuResetColors
			// 
			this.mnuResetColors.Name = "mnuResetColors";
			this.mnuResetColors.Size = new System.Drawing.Size(258, 22);
			this.mnuResetColors.Text = "Reset Colors";
			this.mnuResetColors.Click += new EventHandler(this.mnuResetColors_Click);
			// 
			// btnRmv
			// 
			this.btnRmv.AllowDrop = true;
			this.btnRmv.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.btnRmv.Location = new System.Drawing.Point(123, 432);
			this.btnRmv.Name = "btnRmv";
			this.btnRmv.Size = new System.Drawing.Size(73, 23);
			this.btnRmv.TabIndex = 4;
			this.btnRmv.Text = "Remove";
			this.btnRmv.UseVisualStyleBackColor = true;
			this.btnRmv.Click += new EventHandler(this.btnRmv_Click);
			// 
			// btnAdd
			// 
			this.btnAdd.AllowDrop = true;
			this.btnAdd.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			this.btnAdd.Location = new System.Drawing.Point(7, 432);
			this.btnAdd.Name = "btnAdd";
			this.btnAdd.Size = new System.Drawing.Size(100, 23);
			this.btnAdd.TabIndex = 3;
			this.btnAdd.Text = "Add";
			this.btnAdd.UseVisualStyleBackColor = true;
			this.btnAdd.Click += new EventHandler(this.btnAdd_Click);
			// 
			// toolStripSeparator6
			// 
			this.toolStripSeparator6.Name = "toolStripSeparator6";
			this.toolStripSeparator6.Size = new System.Drawing.Size(255, 6);
			// 
			// mnuSrcLineNo
			// 
			this.mnuSrcLineNo.Name = "mnuSrcLineNo";
			this.mnuSrcLineNo.Size = new System.Drawing.Size(258, 22);
			this.mnuSrcLineNo.Text = "Source Line #";
			this.mnuSrcLineNo.Click += new EventHandler(this.mnuSrcLineNo_Click);
			// 
			// CtlApproverViewsEditor
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.splitContainer1);
			this.Name = "CtlApproverViewsEditor";
			this.Size = new System.Drawing.Size(878, 507);
			this.splitContainer1.Panel1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
			this.splitContainer1.ResumeLayout(false);
			this.mnupopCopyPaste.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
	#endregion
}
