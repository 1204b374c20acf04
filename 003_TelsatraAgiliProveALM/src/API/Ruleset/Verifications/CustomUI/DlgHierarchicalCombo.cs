using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Mercury.TD.Client.Ota.QC9;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.CustomUI
{
    /// <summary>
    /// Picker over a hierarchical customization list ("ListName"); nodes are picked by name, the
    /// current "Value" ("A;B") is preselected. The picks are left in _selectedItems.
    /// </summary>
    public class DlgHierarchicalCombo : DlgOkCancel
    {
        public List<string> _selectedItems = new List<string>();
        private TreeView tvList = new TreeView { HideSelection = false };
        private bool _multi = false;

        public DlgHierarchicalCombo() : base("Select Value")
        {
            AddContent(tvList);
        }

        public override void Setup(object otaTDConn, IRulesetContext rulesetContext, string almModule, Dictionary<string, string> parameters)
        {
            base.Setup(otaTDConn, rulesetContext, almModule, parameters);
            _multi = bool.Parse(parameters["Multi"]);
            tvList.CheckBoxes = _multi;
            List<string> current = parameters["Value"].Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();
            CustomizationList list = (CustomizationList)((CustomizationLists)((Customization)_otaTDConn.Customization).Lists)[parameters["ListName"]];
            AddChildren(tvList.Nodes, (CustomizationListNode)list.RootNode, current);
            tvList.ExpandAll();
        }

        private void AddChildren(TreeNodeCollection nodes, CustomizationListNode listNode, List<string> current)
        {
            List children = listNode.Children;
            for (int i = 1; i <= children.Count; i++)
            {
                CustomizationListNode child = (CustomizationListNode)children[i];
                TreeNode node = nodes.Add(child.Name);
                if (current.Contains(child.Name))
                {
                    node.Checked = true;
                    tvList.SelectedNode = node;
                }
                AddChildren(node.Nodes, child, current);
            }
        }

        private IEnumerable<TreeNode> AllNodes(TreeNodeCollection nodes) =>
            nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(AllNodes(n.Nodes)));

        protected override bool Accept()
        {
            _selectedItems = _multi
                ? AllNodes(tvList.Nodes).Where(n => n.Checked).Select(n => n.Text).ToList()
                : new List<string> { tvList.SelectedNode?.Text }.Where(v => v != null).ToList();
            return true;
        }
    }
}
