/*
 * Lets the user pick requirement IDs from one of two sources: the project's whole requirement
 * tree, or the requirements covered by the test behind the given run. The constructor fills the
 * "From Test" list right away from that test's cover list. It seeds the tree with only the root
 * requirement; each deeper level is fetched from the requirement factory the first time its node
 * is about to expand. Append and Replace record which button was pressed, collect the checked IDs
 * from the active tab into a comma-separated string, and close the form. Cancel only closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Mercury.TD.Client.Ota.QC9;
using Telerik.WinControls;
using Telerik.WinControls.UI;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.ExploratoryTesting
{
    public class DlgReqSelection : Form
    {
        private TDConnection       _otaTDConn = null;
        private Run                 _otaRun = null;
        /// <summary>
        /// Kept after construction because LoadChildren queries it each time a tree level is first
        /// expanded.
        /// </summary>
        private ReqFactory         _otaReqFactory = null;
        /// <summary>
        /// Holds a copy of every cover-list entry shown in the list view, in the same order.
        /// </summary>
        private List<ReqInfo>     _testReqInfos = new List<ReqInfo>();

        /// <summary>
        /// Defaults to true, so closing through Cancel leaves Append true.
        /// </summary>
        public bool Append
        {
            get;
            set;
        } = true;

        /// <summary>
        /// IDs joined with commas, for example "12,40" when the items with IDs 12 and 40 are
        /// checked. It stays "" after Cancel or when nothing is checked.
        /// </summary>
        public string SelectedReqs
        {
            get;
            set;
        } = "";

        public DlgReqSelection(TDConnection otaTDConn, Run otaRun)
        {
            InitializeComponent();

            _otaTDConn = otaTDConn;
            _otaRun = otaRun;

            // Resolves the run's test instance to its test-set entry, then to the underlying test,
            // whose cover list supplies the "From Test" tab.
            TSTestFactory   tsTestFactory = (TSTestFactory)otaTDConn.TSTestFactory;
            TSTest          tsTest = (TSTest)tsTestFactory[otaRun.TestInstanceID];
            Test            test = (Test)tsTest.Test;

            List    otaReqs = test.GetCoverList();
            // The OTA lists are indexed from 1, so the loop runs from 1 through Count inclusive.
            for (int i = 1; i <= otaReqs.Count; i++ )
            {
                Req     otaReq = (Req)otaReqs[i];
                ReqInfo reqInfo = new ReqInfo()
                {
                    Name = otaReq.Name,
                    ID = otaReq.ID.ToString(),
                    TypeId = otaReq.TypeId,
                };

                _testReqInfos.Add(reqInfo);

                // The item text holds the ID, which CollectCheckedItems reads back. The sub-items
                // follow the Id, Name, Type column order.
                ListViewItem    item = lvTestReqs.Items.Add(reqInfo.ID);
                item.SubItems.Add(reqInfo.Name);
                item.SubItems.Add(reqInfo.TypeId);
                item.Checked = false;
            }

            _otaReqFactory = (ReqFactory)_otaTDConn.ReqFactory;
            // The requirement at index 0 of the factory becomes the single top node of the tree.
            Req             otaParentReq = (Req)_otaReqFactory[0];
            RadTreeNode     rootNode = tvData.Nodes.Add(string.Format("{0} : [{1}] - [{2}]", otaParentReq.Name, otaParentReq.ID, otaParentReq.TypeId));
            NodeInfo        rootData = new NodeInfo()
            {
                AlmId = otaParentReq.ID,
                Count = otaParentReq.Count,
                Loaded = false,
            };

            // The placeholder child makes the node show an expand glyph without fetching anything.
            // LoadChildren clears it before adding the real children.
            if (rootData.Count > 0)
                rootNode.Nodes.Add("~Temp~");

            rootNode.Tag = rootData;
        }

        /// <summary>
        /// Replaces the parent's children with its direct children from the factory. With
        /// expandChildren, no placeholders are added. Instead, each child that has children is
        /// expanded, which goes through tvData_NodeExpandedChanging and loads that next level too.
        /// </summary>
        private void LoadChildren(RadTreeNode parent, bool expandChildren = false)
        {
            NodeInfo        parentData = (NodeInfo)parent.Tag;

            // Removes the "~Temp~" placeholder so it never appears next to the real children.
            parent.Nodes.Clear();

            List            otaChildren = _otaReqFactory.GetChildrenList(parentData.AlmId);

            for (int i = 1; i <= otaChildren.Count; i++)
            {
                Req             otaChild = (Req)otaChildren[i];
                RadTreeNode     childNode = new RadTreeNode(string.Format("{0} : [{1}] - [{2}]", otaChild.Name, otaChild.ID, otaChild.TypeId));
                NodeInfo        childData = new NodeInfo()
                {
                    AlmId = otaChild.ID,
                    Count = otaChild.Count,
                    Loaded = false,
                };

                // Only nodes added here get checkboxes. Each one carries a NodeInfo tag, because
                // CollectCheckedItems reads AlmId from the tag of every checked node.
                childNode.CheckType = CheckType.CheckBox;

                if (! expandChildren)
                {
                    if (childData.Count > 0)
                    {
                        childNode.Nodes.Add("~Temp~");
                    }
                }

                childNode.Tag = childData;

                parent.Nodes.Add(childNode);
            }

            // Once Loaded is set, later expansions skip reloading, so children are not fetched
            // again.
            parentData.Loaded = true;

            if (expandChildren)
            {
                foreach (RadTreeNode child in parent.Nodes)
                {
                    NodeInfo    childData = (NodeInfo)child.Tag;

                    if (childData.Count > 0)
                    {
                        child.Expand();
                    }
                }
            }
        }
       
        /// <summary>
        /// Fires on both expand and collapse. The load happens only on the first expansion of a
        /// node that has children; after that Loaded is true and the handler does nothing.
        /// </summary>
        private void tvData_NodeExpandedChanging(object sender, RadTreeViewCancelEventArgs e)
        {
            NodeInfo        parentData = (NodeInfo)e.Node.Tag;

            if (parentData.Loaded == false && parentData.Count > 0)
            {
                LoadChildren(e.Node);
            }
        }

        private void tvData_SelectedNodeChanged(object sender, RadTreeViewEventArgs e)
        {
        }

        private void btnAppend_Click(object sender, EventArgs e)
        {
            Append = true;
            CollectCheckedItems();

            Close();
        }

        private void btnReplace_Click(object sender, EventArgs e)
        {
            Append = false;
            CollectCheckedItems();

            Close();
        }

        /// <summary>
        /// Only the checks on the currently selected tab count: index 0 reads the tree and index 1
        /// reads the list. Because delim starts empty, AlmIds 5 and 9 become "5,9" with no leading
        /// comma.
        /// </summary>
        private void CollectCheckedItems()
        {
            if (tbTabs.SelectedIndex == 0)
            {
                StringBuilder   allReqIds = new StringBuilder();
                string          delim = "";

                foreach (RadTreeNode node in tvData.CheckedNodes)
                {
                    NodeInfo    nodeData = (NodeInfo)node.Tag;

                    allReqIds.Append(string.Format("{0}{1}", delim, nodeData.AlmId));
                    delim = ",";
                }

                SelectedReqs = allReqIds.ToString();
            }
            else if (tbTabs.SelectedIndex == 1)
            {
                StringBuilder   allReqIds = new StringBuilder();
                string          delim = "";

                foreach (ListViewItem item in lvTestReqs.CheckedItems)
                {
                    allReqIds.Append(delim + item.Text);
                    delim = ",";
                }

                SelectedReqs = allReqIds.ToString();
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Remains null unless something assigns it, in which case Dispose releases it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnAppend = new System.Windows.Forms.Button();
            this.btnReplace = new System.Windows.Forms.Button();
            this.tbTabs = new System.Windows.Forms.TabControl();
            this.tpAllReqs = new System.Windows.Forms.TabPage();
            this.tvData = new Telerik.WinControls.UI.RadTreeView();
            this.tpFromTest = new System.Windows.Forms.TabPage();
            this.lvTestReqs = new System.Windows.Forms.ListView();
            this.chId = new System.Windows.Forms.ColumnHeader();
            this.chName = new System.Windows.Forms.ColumnHeader();
            this.chType = new System.Windows.Forms.ColumnHeader();
            this.tbTabs.SuspendLayout();
            this.tpAllReqs.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tvData)).BeginInit();
            this.tpFromTest.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.Location = new System.Drawing.Point(713, 415);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 0;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnAppend
            // 
            this.btnAppend.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnAppend.Location = new System.Drawing.Point(632, 415);
            this.btnAppend.Name = "btnAppend";
            this.btnAppend.Size = new System.Drawing.Size(75, 23);
            this.btnAppend.TabIndex = 1;
            this.btnAppend.Text = "Append";
            this.btnAppend.UseVisualStyleBackColor = true;
            this.btnAppend.Click += new System.EventHandler(this.btnAppend_Click);
            // 
            // btnReplace
            // 
            this.btnReplace.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnReplace.Location = new System.Drawing.Point(551, 415);
            this.btnReplace.Name = "btnReplace";
            this.btnReplace.Size = new System.Drawing.Size(75, 23);
            this.btnReplace.TabIndex = 2;
            this.btnReplace.Text = "Replace";
            this.btnReplace.UseVisualStyleBackColor = true;
            this.btnReplace.Click += new System.EventHandler(this.btnReplace_Click);
            // 
            // tbTabs
            // 
            this.tbTabs.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.tbTabs.Controls.Add(this.tpAllReqs);
            this.tbTabs.Controls.Add(this.tpFromTest);
            this.tbTabs.Location = new System.Drawing.Point(6, 9);
            this.tbTabs.Name = "tbTabs";
            this.tbTabs.SelectedIndex = 0;
            this.tbTabs.Size = new System.Drawing.Size(782, 400);
            this.tbTabs.TabIndex = 3;
            // 
            // tpAllReqs
            // 
            this.tpAllReqs.Controls.Add(this.tvData);
            this.tpAllReqs.Location = new System.Drawing.Point(4, 22);
            this.tpAllReqs.Name = "tpAllReqs";
            this.tpAllReqs.Padding = new System.Windows.Forms.Padding(3);
            this.tpAllReqs.Size = new System.Drawing.Size(774, 374);
            this.tpAllReqs.TabIndex = 0;
            this.tpAllReqs.Text = "All Requirements";
            this.tpAllReqs.UseVisualStyleBackColor = true;
            // 
            // tvData
            // 
            this.tvData.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.tvData.Location = new System.Drawing.Point(6, 6);
            this.tvData.Name = "tvData";
            this.tvData.SpacingBetweenNodes = -1;
            this.tvData.Size = new System.Drawing.Size(762, 362);
            this.tvData.TabIndex = 9;
            this.tvData.SelectedNodeChanged += new Telerik.WinControls.UI.RadTreeView.RadTreeViewEventHandler(this.tvData_SelectedNodeChanged);
            this.tvData.NodeExpandedChanging += new Telerik.WinControls.UI.RadTreeView.RadTreeViewCancelEventHandler(this.tvData_NodeExpandedChanging);
            // 
            // tpFromTest
            // 
            this.tpFromTest.Controls.Add(this.lvTestReqs);
            this.tpFromTest.Location = new System.Drawing.Point(4, 22);
            this.tpFromTest.Name = "tpFromTest";
            this.tpFromTest.Padding = new System.Windows.Forms.Padding(3);
            this.tpFromTest.Size = new System.Drawing.Size(774, 374);
            this.tpFromTest.TabIndex = 1;
            this.tpFromTest.Text = "From Test";
            this.tpFromTest.UseVisualStyleBackColor = true;
            // 
            // lvTestReqs
            // 
            this.lvTestReqs.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lvTestReqs.CheckBoxes = true;
            this.lvTestReqs.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.chId,
            this.chName,
            this.chType});
            this.lvTestReqs.HideSelection = false;
            this.lvTestReqs.Location = new System.Drawing.Point(6, 6);
            this.lvTestReqs.Name = "lvTestReqs";
            this.lvTestReqs.Size = new System.Drawing.Size(765, 362);
            this.lvTestReqs.TabIndex = 0;
            this.lvTestReqs.UseCompatibleStateImageBehavior = false;
            this.lvTestReqs.View = System.Windows.Forms.View.Details;
            // 
            // chId
            // 
            this.chId.Text = "Req Id";
            // 
            // chName
            // 
            this.chName.Text = "Name";
            this.chName.Width = 219;
            // 
            // chType
            // 
            this.chType.Text = "Type";
            this.chType.Width = 135;
            // 
            // DlgReqSelection
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Controls.Add(this.tbTabs);
            this.Controls.Add(this.btnReplace);
            this.Controls.Add(this.btnAppend);
            this.Controls.Add(this.btnCancel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DlgReqSelection";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Requirement Selection";            
            this.tbTabs.ResumeLayout(false);
            this.tpAllReqs.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.tvData)).EndInit();
            this.tpFromTest.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnAppend;
        private System.Windows.Forms.Button btnReplace;
        private System.Windows.Forms.TabControl tbTabs;
        private System.Windows.Forms.TabPage tpAllReqs;
        private System.Windows.Forms.TabPage tpFromTest;
        private Telerik.WinControls.UI.RadTreeView tvData;
        private System.Windows.Forms.ListView lvTestReqs;
        private System.Windows.Forms.ColumnHeader chId;
        private System.Windows.Forms.ColumnHeader chName;
        private System.Windows.Forms.ColumnHeader chType;
        /// <summary>
        /// Per-node state kept in the tree node's Tag. Count is the requirement's child count and
        /// decides whether a placeholder is added. Loaded guards against loading a level twice.
        /// </summary>
        private class NodeInfo
        {
            public int          AlmId { get; set; }
            public int          Count { get; set; }
            public bool         Loaded { get; set; } = false;
            public string       Error { get; set; } = "";
        }

        /// <summary>
        /// A snapshot of one covered requirement, with the ID stored as text to match the list item
        /// text.
        /// </summary>
        private class ReqInfo
        {
            public string       ID { get; set; }
            public string       Name { get; set; }
            public string       TypeId { get; set; }
        }

        #endregion
    }
}
