using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Newtonsoft.Json;
using Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.OtaExtensions;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.UI;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.CustomUI
{
    /// <summary>
    /// Shows the requirement tree of a document (global variable "rootNode", set by
    /// DocumentVerifyTreeVerification); children left out of the document are greyed.
    /// </summary>
    public class DlgDocumentVerifyTree : Form, ICustomUI
    {
        internal TreeView tvDocument = new TreeView { Dock = DockStyle.Fill };

        public DlgDocumentVerifyTree()
        {
            Text = "Document Verify Tree";
            Width = 600; Height = 500;
            var btnOk = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            Controls.Add(tvDocument);
            Controls.Add(btnOk);
            AcceptButton = btnOk;
        }

        public void Setup(object otaTDConn, IRulesetContext rulesetContext, string almModule, Dictionary<string, string> parameters)
        {
            DocumentVerifyNode root = JsonConvert.DeserializeObject<DocumentVerifyNode>(rulesetContext.GetVariable("rootNode", RulesetVarType.Global));
            if (root != null)
                tvDocument.Nodes.Add(CreateNode(root));
            tvDocument.ExpandAll();
        }

        private static TreeNode CreateNode(DocumentVerifyNode node)
        {
            var treeNode = new TreeNode($"{node.Name} [{node.Type}] {node.AppStatus}") { Tag = node };
            if (!node.Included)
                treeNode.ForeColor = Color.Gray;
            foreach (DocumentVerifyNode child in node.Nodes)
                treeNode.Nodes.Add(CreateNode(child));
            return treeNode;
        }

        CustomDialogResult ICustomUI.ShowDialog()
        {
            return ShowDialog() == DialogResult.OK ? CustomDialogResult.Success : CustomDialogResult.Failure;
        }
    }
}
