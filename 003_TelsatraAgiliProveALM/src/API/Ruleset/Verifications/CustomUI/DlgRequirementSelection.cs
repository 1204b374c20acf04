/*
 * Shows a requirement tree rooted at one start requirement and lets the user tick requirements
 * whose IDs are written back to a ruleset variable. Setup must run before the dialog is shown,
 * because it reads the filter parameters and builds the root node. Children are fetched from the
 * requirement factory only when a node is expanded or Toggle All reaches it; a "~Temp~"
 * placeholder gives unloaded nodes an expand glyph until LoadChildren replaces it. Each
 * requirement is checked against the type, approval-status and applied filters; only those that
 * pass get a checkbox, and the others carry error text shown when selected.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Telerik.WinControls.UI;

using Mercury.TD.Client.Ota.QC9;

using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.UI;
using Telsatra.AgiliProve.ALM.Data.Interfaces;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.CustomUI
{
    public partial class DlgRequirementSelection : System.Windows.Forms.Form, ICustomUI
    {
        #region Private Members

        /// <summary>
        /// Per-node state kept in each tree node's Tag; every handler casts Tag back to this type.
        /// </summary>
        private class NodeInfo
        {
            public int AlmId { get; set; }
            public int Count { get; set; }
            /// <summary>
            /// Set once children have been fetched, so expanding a node again does not reload it.
            /// </summary>
            public bool Loaded { get; set; } = false;
            /// <summary>
            /// Collects one "::"-terminated reason per failed check; an empty string marks the
            /// requirement as selectable.
            /// </summary>
            public String Error { get; set; } = "";
        }

        private IRulesetContext _rulesetContext = null;
        private TDConnection _otaTDConn = null;
        private ReqFactory _otaReqFactory = null;
        private String _almModule = null;
        private IAlmRulesetEntity _rulesetEntity = null;
        private Dictionary<String, String> _parameters = null;

        /// <summary>
        /// An empty list disables type filtering; with _reqTypesInvalid true, the list names types
        /// to reject rather than accept.
        /// </summary>
        private List<String> _reqTypes = new List<string>();
        private Boolean _reqTypesInvalid = false;
        private List<String> _apprStatus = new List<string>();
        private Boolean _apprStatusInvalid = false;
        private String _apprAppliedField = "";
        private Boolean _appliedMustBeBlank = false;
        private String _apprStatusField = "";
        private String _reqIdListVariable = "";

        private Boolean _autoExpand = false;

        #endregion



        #region Constructors

        public DlgRequirementSelection()
        {
            InitializeComponent();
        }

        #endregion



        #region Public Methods

        /// <summary>
        /// Each parameter key is read with the dictionary indexer, so a missing key throws
        /// KeyNotFoundException, and the Boolean.Parse values must be "true" or "false" in any
        /// case.
        /// </summary>
        public void Setup(object otaTDConn, IRulesetContext rulesetContext, String almModule, Dictionary<String, String> parameters)
        {
            _otaTDConn = (TDConnection)otaTDConn;
            _rulesetContext = rulesetContext;
            _almModule = almModule;
            _rulesetEntity = (IAlmRulesetEntity)_rulesetContext.GetRulesetEntity(_almModule);
            _parameters = parameters;
            _autoExpand = Boolean.Parse(parameters["autoExpand"]);

            // Load up the req types to include
            String reqTypes = _parameters["reqTypes"];
            // "*" leaves the list empty, which CheckReqType treats as accepting every type; "A,,B"
            // yields [A, B] because empty entries are dropped.
            if (!reqTypes.Equals("*"))
            {
                this._reqTypes.AddRange(reqTypes.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
            }
            this._reqTypesInvalid = Boolean.Parse(_parameters["reqTypesInvalid"]);

            // Load up the approval status to include
            String apprStatus = _parameters["reqApprStatus"];
            if (!apprStatus.Equals("*"))
            {
                this._apprStatus.AddRange(apprStatus.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
            }
            this._apprStatusInvalid = Boolean.Parse(_parameters["reqApprStatusInvalid"]);
            this._apprStatusField = _parameters["reqApprovalStatusField"];

            _reqIdListVariable = _parameters["reqIdList"];

            String startingReqId = _parameters["startingReqId"];
            this._otaReqFactory = (ReqFactory)_otaTDConn.ReqFactory;

            // The starting requirement is looked up by the raw parameter string through the
            // factory indexer.
            Req otaReq = (Req)this._otaReqFactory[startingReqId];
            var node = this.tvData.Nodes.Add(otaReq.Name);
            var info = new NodeInfo
            {
                AlmId = otaReq.ID,
                Count = otaReq.Count,
                Loaded = false
            };

            if (!CheckReqType(otaReq))
            {
                info.Error += "Invalid Requirement Type <" + otaReq.TypeId + "> :: ";
            }
            if (!CheckApprStatus(otaReq))
            {
                info.Error += "Invalid Approval Status <" + otaReq[this._apprStatusField].ToString() + "> :: ";
            }
            if (!CheckApplied(otaReq))
            {
                info.Error += "Approval Applied is not blank :: ";
            }

            // A node without a checkbox can never appear in CheckedNodes, so a failing requirement
            // is never written to the ID list.
            if (info.Error.Length == 0)
            {
                node.CheckType = CheckType.CheckBox;
            }

            // The placeholder only makes the node expandable; LoadChildren clears it before adding
            // the real children.
            if (info.Count > 0)
                node.Nodes.Add("~Temp~");

            node.Tag = info;


            if(_autoExpand)
            {
                LoadChildren(node, true);
                info.Loaded = true;
            }

        }

        #endregion

        #region ICustomUI Implementation

        /// <summary>
        /// Only btnOK_Click sets DialogResult.OK; Cancel or closing the window maps to Failure.
        /// </summary>
        CustomDialogResult ICustomUI.ShowDialog()
        {
            DialogResult result = this.ShowDialog();
            switch (result)
            {
                case System.Windows.Forms.DialogResult.OK:
                    return CustomDialogResult.Success;
                default:
                    return CustomDialogResult.Failure;
            }
        }

        #endregion

        #region Event Methods

        /// <summary>
        /// Rebuilds a node's children from the factory's child list, applying the same three checks
        /// as Setup and colouring failures red with image 0.
        /// </summary>
        private void LoadChildren(RadTreeNode parent, Boolean expandChildren = false)
        {
            var info = (NodeInfo)parent.Tag;

            parent.Nodes.Clear();
            List list = this._otaReqFactory.GetChildrenList(info.AlmId);
            List visibleList = ((IReqFactory6)this._otaReqFactory).GetFilteredChildrenList(info.AlmId, null);
            int part_count = list.Count;
            int visible_count = visibleList.Count;

            // The child list is indexed from 1 here, so the loop runs 1..Count inclusive.
            for (int i = 1; i <= list.Count; i++)
            {
                var item = (Req)list[i];
                var childNode = new RadTreeNode(item.Name);
                var childInfo = new NodeInfo
                {
                    AlmId = item.ID,
                    Count = item.Count,
                    Loaded = false
                };

                if (!CheckReqType(item))
                {
                    childInfo.Error += "Invalid Requirement Type <" + item.TypeId + "> :: ";
                }
                if (!CheckApprStatus(item))
                {
                    childInfo.Error += "Invalid Approval Status <" + item[this._apprStatusField].ToString() + "> :: ";
                }
                if (!CheckApplied(item))
                {
                    childInfo.Error += "Approval Applied is not blank :: ";
                }

                if (childInfo.Error.Length == 0)
                {
                    childNode.CheckType = CheckType.CheckBox;
                }
                else
                {
                    childNode.ForeColor = Color.Red;
                    childNode.ImageIndex = 0;
                }

                // With expandChildren true no placeholder is added; children with Count > 0 are
                // instead expanded below, and expansion goes through tvData_NodeExpandedChanging,
                // which loads them in turn with the same flag, so the whole subtree under the node
                // is loaded.
                if (!expandChildren)
                {
                    if (childInfo.Count > 0)
                    {
                        childNode.Nodes.Add("~Temp~");
                    }
                }

                childNode.Tag = childInfo;
                parent.Nodes.Add(childNode);
            }

            info.Loaded = true;

            if (expandChildren)
            {
                foreach (RadTreeNode childNode in parent.Nodes)
                {
                    var childInfo = (NodeInfo)childNode.Tag;
                    if (childInfo.Count > 0)
                    {
                        childNode.Expand();
                    }
                }
            }
        }

        /// <summary>
        /// Passes when membership matches the mode: list [A] with _reqTypesInvalid false accepts A
        /// and rejects B; with it true, A is rejected and B accepted.
        /// </summary>
        private Boolean CheckReqType(Req otaReq)
        {
            if (this._reqTypes.Count == 0) return true;

            var reqType = otaReq.TypeId;

            var isIncluded = this._reqTypes.Contains(reqType);
            return isIncluded == !this._reqTypesInvalid;
        }

        /// <summary>
        /// Same include/exclude rule as CheckReqType, applied to the value of the field named by
        /// _apprStatusField.
        /// </summary>
        private Boolean CheckApprStatus(Req otaReq)
        {
            if (this._apprStatus.Count == 0) return true;

            var approvalStatus = otaReq[this._apprStatusField].ToString();

            var isIncluded = this._apprStatus.Contains(approvalStatus);
            return isIncluded == !this._apprStatusInvalid;
        }

        /// <summary>
        /// Passes unless _appliedMustBeBlank is set; then the applied field must be null, empty or
        /// whitespace.
        /// </summary>
        private Boolean CheckApplied(Req otaReq)
        {
            if (!this._appliedMustBeBlank) return true;

            var approvalApplied = otaReq[this._apprAppliedField].ToString();

            var isBlank = String.IsNullOrWhiteSpace(approvalApplied);
            return isBlank;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // IDs follow the order of CheckedNodes; with nothing checked the variable is set to an
            // empty string, and [12, 40] becomes "12,40".
            List<int> idArray = new List<int>();
            foreach (RadTreeNode node in this.tvData.CheckedNodes)
            {
                NodeInfo info = (NodeInfo)node.Tag;
                idArray.Add(info.AlmId);
            }

            // Stored as a Local ruleset variable under the name given by the "reqIdList"
            // parameter.
            this._rulesetContext.SetVariable(this._reqIdListVariable, String.Join(",", idArray), RulesetVarType.Local);
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void tvData_NodeExpandedChanging(object sender, RadTreeViewCancelEventArgs e)
        {
            var info = (NodeInfo)e.Node.Tag;
            // Count > 0 skips leaf requirements, and Loaded stops a second fetch that would clear
            // and rebuild the children, dropping their checked state.
            if (!info.Loaded && info.Count > 0)
            {
                LoadChildren(e.Node, this._autoExpand);
            }
        }

        private void tvData_SelectedNodeChanged(object sender, RadTreeViewEventArgs e)
        {
            var info = (NodeInfo)e.Node.Tag;

            // Shows why the selected requirement has no checkbox; empty for selectable ones.
            this.txtSelectError.Text = info.Error;
        }

        /// <summary>
        /// Acts as a toggle: if anything is checked it clears all checks, otherwise it checks every
        /// selectable node in the tree.
        /// </summary>
        private void btnToggleAll_Click(object sender, EventArgs e)
        {
            if(this.tvData.CheckedNodes.Count > 0)
            {
                foreach(var node in this.tvData.CheckedNodes)
                {
                    node.Checked = false;
                }
            }
            else
            {
                CheckAllNodes(this.tvData.Nodes);
            }
        }

        /// <summary>
        /// Depth-first walk that loads unloaded branches before recursing, so placeholder nodes are
        /// replaced by real children and every selectable requirement under the root gets checked.
        /// </summary>
        private void CheckAllNodes(RadTreeNodeCollection Nodes)
        {
            foreach (RadTreeNode node in Nodes)
            {
                if (node.CheckType == CheckType.CheckBox)
                {
                    node.Checked = true;
                }

                var childInfo = (NodeInfo)node.Tag;
                if(!childInfo.Loaded && childInfo.Count > 0)
                {
                    LoadChildren(node, this._autoExpand);
                }
                CheckAllNodes(node.Nodes);
            }
        }

        #endregion
    }
}
