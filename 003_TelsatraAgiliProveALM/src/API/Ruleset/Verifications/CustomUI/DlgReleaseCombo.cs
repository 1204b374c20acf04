using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.CustomUI
{
    /// <summary>
    /// Release picker over the release tree. The global variable named by "releaseCycleFieldValuesSV"
    /// holds the value in and out, as release field values are written: "[id]Name" joined by ";".
    /// "Multi" allows several, "Folder" lets folders be picked too.
    /// </summary>
    public class DlgReleaseCombo : DlgOkCancel
    {
        protected TreeView tvReleases = new TreeView { HideSelection = false };
        protected bool _cycles = false;
        private bool _multi = false;
        private bool _folder = false;
        private string _variable = "";

        public DlgReleaseCombo() : this("Select Release") { }

        protected DlgReleaseCombo(string title) : base(title)
        {
            AddContent(tvReleases);
        }

        public override void Setup(object otaTDConn, IRulesetContext rulesetContext, string almModule, Dictionary<string, string> parameters)
        {
            base.Setup(otaTDConn, rulesetContext, almModule, parameters);
            _variable = parameters["releaseCycleFieldValuesSV"];
            _multi = bool.Parse(parameters["Multi"]);
            _folder = parameters.ContainsKey("Folder") && bool.Parse(parameters["Folder"]);
            if (parameters.TryGetValue("ShowWindowChrome", out string chrome) && !bool.Parse(chrome))
                FormBorderStyle = FormBorderStyle.None;
            tvReleases.CheckBoxes = _multi;

            List<string> current = rulesetContext.GetVariable(_variable, RulesetVarType.Global)
                .Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).Select(v => v.GetTextBetween("[", "]")).ToList();
            IReleaseFolderItem root = AlmHelper.AlmReleaseData.GetReleaseChildren(-1).ReleaseFolderItems[0];
            tvReleases.Nodes.Add(AddFolder(root.Id, root.Name, current));
            tvReleases.ExpandAll();
        }

        private TreeNode AddFolder(int folderId, string name, List<string> current)
        {
            TreeNode node = NewNode(folderId, name, _folder, current);
            IReleaseTreeItems children = AlmHelper.AlmReleaseData.GetReleaseChildren(folderId);
            foreach (IReleaseFolderItem folder in children.ReleaseFolderItems)
                node.Nodes.Add(AddFolder(folder.Id, folder.Name, current));
            foreach (IReleaseItem release in children.ReleaseItems)
            {
                TreeNode releaseNode = NewNode(release.Id, release.Name, !_cycles, current);
                if (_cycles)
                    foreach (ICycleItem cycle in AlmHelper.AlmReleaseData.GetReleaseCycles(release.Id))
                        releaseNode.Nodes.Add(NewNode(cycle.Id, cycle.Name, true, current));
                node.Nodes.Add(releaseNode);
            }
            return node;
        }

        /// <summary>A node that can be picked carries its value "[id]Name" in Tag.</summary>
        private TreeNode NewNode(int id, string name, bool selectable, List<string> current)
        {
            TreeNode node = new TreeNode(name) { Tag = selectable ? $"[{id}]{name}" : null };
            if (selectable && current.Contains(id.ToString()))
            {
                node.Checked = true;
                tvReleases.SelectedNode = node;
            }
            return node;
        }

        private IEnumerable<TreeNode> AllNodes(TreeNodeCollection nodes) =>
            nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(AllNodes(n.Nodes)));

        protected override bool Accept()
        {
            List<string> values = _multi
                ? AllNodes(tvReleases.Nodes).Where(n => n.Checked && n.Tag != null).Select(n => (string)n.Tag).ToList()
                : new List<string> { (string)tvReleases.SelectedNode?.Tag }.Where(v => v != null).ToList();
            _rulesetContext.SetVariable(_variable, string.Join(";", values), RulesetVarType.Global);
            return true;
        }
    }
}
