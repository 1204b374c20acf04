/*
 * Builds a tree of DocumentVerifyNode objects that mirrors the requirement hierarchy under the
 * requirement currently held by the ALM helper. RunMethod takes four positional parameters: the
 * field names for name, type and approval status, and a comma-separated list of statuses that
 * count as valid. It stores these in fields that populateNode reads, so they must be set before
 * any node is populated. The root is populated and forced to Included, then AddChildren recurses
 * depth-first through the requirement factory's child lists, attaching each child to its parent.
 * The finished root is returned as an object.
 */
using System;
using System.Collections.Generic;
using Telsatra.AgiliProve.ALM.Data;
using Telsatra.AgiliProve.ALM.Data.COM;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.OtaExtensions
{
    internal class DocVerifyTreeOtaExtension : IDataExtension
    {
        public const string SHORT_DESC = "!OtaExtension: DocVerifyTreeOtaExtension";
        public const string LONG_DESC = "Create the Datastructure for the Document";

        Mercury.TD.Client.Ota.QC9.TDConnection otaTDConn;
        Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset.IALMSystemEntitySupport almSystemEntitySupport;

        string fldReqName;
        string fldType;
        string fldAppStatus;

        /// <summary>
        /// Statuses are matched exactly and case-sensitively through List.Contains.
        /// </summary>
        List<string> validStatuses;

        public DocVerifyTreeOtaExtension(Mercury.TD.Client.Ota.QC9.TDConnection otaTDConn, Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset.IALMSystemEntitySupport almSystemEntitySupport)
        {
            this.otaTDConn = otaTDConn;
            this.almSystemEntitySupport = almSystemEntitySupport;
        }

        public object RunMethod(object[] parameters)
        {
            IAlmHelper almHelper = almSystemEntitySupport.ALMSystemSupport.AlmHelper;

            fldReqName = parameters[0].ToString();
            fldType = parameters[1].ToString();
            fldAppStatus = parameters[2].ToString();
            // Example: "Approved,,Reviewed" gives ["Approved", "Reviewed"]. Empty entries are
            // dropped, so a stray comma adds nothing, but spaces are kept, so " Reviewed" would
            // not match "Reviewed".
            validStatuses = new List<string>(parameters[3].ToString().Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
            
            Mercury.TD.Client.Ota.QC9.Req otaRootReq = ((Telsatra.AgiliProve.ALM.Data.COM.AlmReqData)almHelper.AlmReqData).GetOtaReq();

            DocumentVerifyNode node = new DocumentVerifyNode();
            populateNode(node, otaRootReq);
            // This overrides the status check done in populateNode, so the root is included
            // whatever its own status.
            node.Included = true;
            AddChildren(node, otaRootReq, (Mercury.TD.Client.Ota.QC9.ReqFactory)otaTDConn.ReqFactory);
            return node;
        }

        private void populateNode(DocumentVerifyNode node, Mercury.TD.Client.Ota.QC9.Req otaReq) {
            // A missing field becomes an empty string. Because empty entries were removed from
            // validStatuses, a node with no status value is never included.
            node.Name = otaReq[fldReqName] != null ? otaReq[fldReqName].ToString() : "";
            node.Type = otaReq[fldType] != null ? otaReq[fldType].ToString() : "";
            node.AppStatus = otaReq[fldAppStatus] != null ? otaReq[fldAppStatus].ToString() : "";
            node.Included = validStatuses.Contains(node.AppStatus);
        }

        private void AddChildren(DocumentVerifyNode rootNode, Mercury.TD.Client.Ota.QC9.Req otaRootReq, Mercury.TD.Client.Ota.QC9.ReqFactory otaReqFactory) {
            Mercury.TD.Client.Ota.QC9.List childrenReqsList = otaReqFactory.GetChildrenList((int)otaRootReq.ID);
            // OTA collections are 1-based, so the loop runs from 1 to Count inclusive. A
            // requirement with no children skips the loop, which ends the recursion at the leaves.
            for (int cntr = 1; cntr <= childrenReqsList.Count; cntr++) {
                Mercury.TD.Client.Ota.QC9.Req childReq = (Mercury.TD.Client.Ota.QC9.Req)childrenReqsList[cntr];
                DocumentVerifyNode node = new DocumentVerifyNode();
                populateNode(node, childReq);
                rootNode.Nodes.Add(node);
                // Children are attached before their own subtrees are built, so sibling order
                // follows the factory list and recursion depth equals tree depth.
                AddChildren(node, childReq, otaReqFactory);
            }
        }
    }

    /// <summary>
    /// A plain data node. Nodes starts as an empty list, so leaves carry an empty list rather than
    /// null.
    /// </summary>
    public class DocumentVerifyNode {
        public string Name { get; set; }
        public string Type { get; set; }
        public string AppStatus { get; set; }
        public bool Included { get; set; }
        public List<DocumentVerifyNode> Nodes { get; set; } = new List<DocumentVerifyNode>();
    }
}
