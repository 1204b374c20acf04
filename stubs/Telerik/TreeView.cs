// Stand-in for Telerik UI for WinForms (RadTreeView and its nodes), built on System.Windows.Forms.TreeView.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace Telerik.WinControls.UI
{
    public enum CheckType { None, CheckBox }

    public class RadTreeViewEventArgs : System.EventArgs
    {
        public RadTreeViewEventArgs(RadTreeNode node) { Node = node; }
        public RadTreeNode Node { get; }
    }

    public class RadTreeViewCancelEventArgs : CancelEventArgs
    {
        public RadTreeViewCancelEventArgs(RadTreeNode node) { Node = node; }
        public RadTreeNode Node { get; }
    }

    /// <summary>A tree whose nodes may carry a check box; only nodes of CheckType.CheckBox can be checked.</summary>
    public class RadTreeView : TreeView, ISupportInitialize
    {
        public delegate void RadTreeViewEventHandler(object sender, RadTreeViewEventArgs e);
        public delegate void RadTreeViewCancelEventHandler(object sender, RadTreeViewCancelEventArgs e);

        public event RadTreeViewEventHandler SelectedNodeChanged;
        public event RadTreeViewCancelEventHandler NodeExpandedChanging;

        private int _spacing;
        internal bool ExpandingByCode;

        public RadTreeView() { CheckBoxes = true; }

        public new RadTreeNodeCollection Nodes => new RadTreeNodeCollection(base.Nodes);

        /// <summary>A fresh list on each call, so callers may uncheck nodes while walking it.</summary>
        public List<RadTreeNode> CheckedNodes => All(Nodes).Where(n => n.Checked).ToList();

        public int SpacingBetweenNodes
        {
            get { return _spacing; }
            set { _spacing = value; ItemHeight = System.Math.Max(1, FontHeight + 3 + value); }
        }

        private static IEnumerable<RadTreeNode> All(RadTreeNodeCollection nodes) => nodes.SelectMany(n => new[] { n }.Concat(All(n.Nodes)));

        /// <summary>Raises NodeExpandedChanging; true when a handler cancelled the expansion.</summary>
        internal bool OnExpanding(RadTreeNode node)
        {
            var args = new RadTreeViewCancelEventArgs(node);
            NodeExpandedChanging?.Invoke(this, args);
            return args.Cancel;
        }

        protected override void OnBeforeExpand(TreeViewCancelEventArgs e)
        {
            if (!ExpandingByCode && e.Node is RadTreeNode node) e.Cancel = OnExpanding(node);
            base.OnBeforeExpand(e);
        }

        protected override void OnBeforeCheck(TreeViewCancelEventArgs e)
        {
            if ((e.Node as RadTreeNode)?.CheckType != CheckType.CheckBox) e.Cancel = true;
            base.OnBeforeCheck(e);
        }

        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            base.OnAfterSelect(e);
            if (e.Node is RadTreeNode node) SelectedNodeChanged?.Invoke(this, new RadTreeViewEventArgs(node));
        }

        public void BeginInit() { }
        public void EndInit() { }
    }

    public class RadTreeNode : TreeNode
    {
        public RadTreeNode() { }
        public RadTreeNode(string text) : base(text) { }

        public CheckType CheckType { get; set; }

        public new RadTreeNodeCollection Nodes => new RadTreeNodeCollection(base.Nodes);

        public new bool Checked
        {
            get { return CheckType == CheckType.CheckBox && base.Checked; }
            set { if (CheckType == CheckType.CheckBox) base.Checked = value; }
        }

        /// <summary>Raises the tree's NodeExpandedChanging (which may load the children), then expands.</summary>
        public new void Expand()
        {
            var tree = TreeView as RadTreeView;
            if (IsExpanded || tree == null || tree.OnExpanding(this)) return;
            tree.ExpandingByCode = true;
            try { base.Expand(); }
            finally { tree.ExpandingByCode = false; }
        }
    }

    public class RadTreeNodeCollection : IEnumerable<RadTreeNode>
    {
        private readonly TreeNodeCollection _nodes;
        internal RadTreeNodeCollection(TreeNodeCollection nodes) { _nodes = nodes; }

        public int Count => _nodes.Count;
        public RadTreeNode Add(string text) => Add(new RadTreeNode(text));
        public RadTreeNode Add(RadTreeNode node) { _nodes.Add(node); return node; }
        public void Clear() => _nodes.Clear();
        public IEnumerator<RadTreeNode> GetEnumerator() => _nodes.Cast<RadTreeNode>().ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
