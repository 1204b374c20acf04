using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;

namespace Telsatra.AgiliProve.Ruleset.Editor
{
    /// <summary>
    /// Tree building and marking shared by the editor panels. Each node's Tag is the model object
    /// or list it shows, which is how the panels find what to edit.
    /// </summary>
    public static class UIHelper
    {
        /// <summary>
        /// Diff state of the item last selected in a panel; empty for grouping nodes.
        /// </summary>
        public static string DiffStatus { get; private set; } = "";

        public static void SetDiffStatus(string status)
        {
            DiffStatus = status;
        }

        public static void SetDiffStatus(IDiff diff)
        {
            DiffStatus = RulesetEditorConstants.IsDiffEnabled ? diff.GetDiffType().ToString() : "";
        }

        public static Image GetDiffImage(DiffType diffType)
        {
            return RulesetEditorConstants.DiffImages.Images[(int)diffType];
        }

        public static void SetNodeImage(TreeNode node, DiffType diffType)
        {
            node.ImageIndex = node.SelectedImageIndex = (int)diffType;
        }

        /// <summary>
        /// Grouping nodes ([Rules], [Conditions]…) have no diff state of their own.
        /// </summary>
        public static void SetArtificialNode(TreeNode node)
        {
            node.ImageIndex = node.SelectedImageIndex = RulesetEditorConstants.DiffImages.Images.Count - 1;
        }

        public static void addRules(List<IRule> rules, TreeNode parent)
        {
            foreach (IRule rule in rules)
                addRule(rule, parent);
        }

        public static TreeNode addRule(IRule rule, TreeNode parent)
        {
            TreeNode node = addNode(parent, (rule.Allow ? "ALLOW " : "DENY ") + rule.Name, rule);
            addRuleChildren(rule, node);
            return node;
        }

        /// <summary>
        /// A rule node holds one [Conditions] node whose Tag is the rule's condition list.
        /// </summary>
        public static void addRuleChildren(IRule rule, TreeNode ruleNode)
        {
            TreeNode conditions = new TreeNode("[Conditions]");
            conditions.Tag = rule.Conditions;
            ruleNode.Nodes.Add(conditions);
            addConditionList(rule.Conditions, conditions);
            SetArtificialNode(conditions);
        }

        public static void addConditionList(List<ICondition> conditions, TreeNode parent)
        {
            foreach (ICondition condition in conditions)
                addCondition(condition, parent);
        }

        public static void addCondition(ICondition condition, TreeNode parent)
        {
            addNode(parent, condition.ToString(), condition);
        }

        public static void addConsequenceList(List<IConsequence> consequences, TreeNode parent)
        {
            foreach (IConsequence consequence in consequences)
                addConsequence(consequence, parent);
        }

        public static void addConsequence(IConsequence consequence, TreeNode parent)
        {
            addNode(parent, consequence.ToString(), consequence);
        }

        public static void addVerificationList(List<IVerification> verifications, TreeNode parent)
        {
            foreach (IVerification verification in verifications)
                addVerification(verification, parent);
        }

        public static void addVerification(IVerification verification, TreeNode parent)
        {
            addNode(parent, verification.ToString(), verification);
        }

        private static TreeNode addNode(TreeNode parent, string text, IDiff item)
        {
            TreeNode node = new TreeNode(text);
            node.Tag = item;
            parent.Nodes.Add(node);
            SetNodeImage(node, item.GetDiffType());
            return node;
        }

        public static TreeNode selectNodeByPath(TreeNodeCollection nodes, string path)
        {
            foreach (TreeNode node in nodes)
            {
                if (node.FullPath == path) return node;
                TreeNode found = selectNodeByPath(node.Nodes, path);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>
        /// Selects the next node, in display order after the given one, whose back color is the
        /// highlight; false when there is none.
        /// </summary>
        public static bool treeSelectNextHighlighted(TreeView tree, TreeNode from, Color highlight)
        {
            return selectHighlighted(tree, from, highlight, 1);
        }

        public static bool treeSelectPrevHighlighted(TreeView tree, TreeNode from, Color highlight)
        {
            return selectHighlighted(tree, from, highlight, -1);
        }

        private static bool selectHighlighted(TreeView tree, TreeNode from, Color highlight, int step)
        {
            List<TreeNode> all = new List<TreeNode>();
            flatten(tree.Nodes, all);
            int start = from == null ? (step > 0 ? -1 : all.Count) : all.IndexOf(from);
            for (int i = start + step; i >= 0 && i < all.Count; i += step)
            {
                if (all[i].BackColor.ToArgb() == highlight.ToArgb())
                {
                    tree.SelectedNode = all[i];
                    return true;
                }
            }
            return false;
        }

        private static void flatten(TreeNodeCollection nodes, List<TreeNode> all)
        {
            foreach (TreeNode node in nodes)
            {
                all.Add(node);
                flatten(node.Nodes, all);
            }
        }

        /// <summary>
        /// The source-line item is offered only for items read from the ruleset file.
        /// </summary>
        public static void ShowLineMenu(ToolStripMenuItem item, object tag)
        {
            item.Enabled = tag is IPersist;
            item.Text = tag is IPersist ? "Source Line: " + ((IPersist)tag).FileLine : "Source Line";
        }

        public static void ShowLineNumber(IPersist item, string text)
        {
            MessageBox.Show(text + "\r\nLine : Position  " + item.FileLine, "Source Line");
        }
    }
}
