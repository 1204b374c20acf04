/*
 * Repairs the document-info fields of a requirement tree in the ALM project, walking each list
 * item and then recursing into that item's children through the requirement factory. For each
 * requirement whose type is a valid child type of the document type, four fields are compared with
 * expected values and overwritten when they differ, with a post-processing message added to the
 * ruleset context for each change. When version control is on, the item is checked out before its
 * first change, posted once after all changes, and checked back in. An item held by another user
 * is reported and left unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mercury.TD.Client.Ota.QC9;
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Models;
using Telsatra.AgiliProve.Core.API.Models.Ruleset;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmReqData : IAlmReqData, ISystemEntitySupportLockable
    {
        #region Methods

        /// <summary>
        /// Recursive worker behind the repair: otaReqList holds the items of one tree level, and
        /// each item's children are fetched and passed back into this method with the same field
        /// names and expected values. The result is the AND of every child call's result. Repairs
        /// are reported through RulesetContext messages, not through the return value.
        /// </summary>
        private bool DoRepair(ReqDocumentType reqDocType,
            ReqFactory reqFactory,
            List otaReqList,

            string docTypeField, string docTypeValue,
            string docIdField, string docIdValue,
            string docAlmIdField, string docAlmIdValue,
            string approvalStatusField, List<string> approvalStatusValidValues,
            string approvalStatusDefaultValue)
        {
            // Logs every argument at trace level so that each recursion level can be told apart in
            // the log.
            _logger.Trace("DoRepair::" + nameof(reqDocType) + "(" + reqDocType.LogParam() + ") " + 
                " " + nameof(reqFactory) + "(" + reqFactory.LogParam() + ") " +
                " " + nameof(otaReqList) + "(" + otaReqList.LogParam() + ") " +

                " " + nameof(docTypeField) + "(" + docTypeField.LogParam() + ") " +
                " " + nameof(docTypeValue) + "(" + docTypeValue.LogParam() + ") " +
                " " + nameof(docIdField) + "(" + docIdField.LogParam() + ") " +
                " " + nameof(docIdValue) + "(" + docIdValue.LogParam() + ") " +
                " " + nameof(docAlmIdField) + "(" + docAlmIdField.LogParam() + ") " +
                " " + nameof(docAlmIdValue) + "(" + docAlmIdValue.LogParam() + ") " +
                " " + nameof(approvalStatusField) + "(" + approvalStatusField.LogParam() + ") " +
                " " + nameof(approvalStatusValidValues) + "(" + approvalStatusValidValues.LogParam() + ") " +
                " " + nameof(approvalStatusDefaultValue) + "(" + approvalStatusDefaultValue.LogParam() + ")");

            // Starts true and is only ever ANDed with the children's results below.
            bool ret = true;

            // Reads positions 1 through Count, the indexing this list uses. An empty list skips
            // the loop, so the method returns true and the recursion stops.
            for (int i = 1; i <= otaReqList.Count; i++)
            {
                var reqItem = (Req)otaReqList[i];
                // Reloads the item from the server so the comparisons below use current field
                // values rather than cached ones.
                reqItem.Refresh();

                bool changeMade = false;
                bool checkoutErr = false;

                var childReqType = _almHelper.GetFieldStringRepresentation(reqItem["RQ_TYPE_ID"]);
                // Requires exactly one matching child type, so a type that appears twice in
                // ChildTypes is rejected just like an unknown one. A rejected item is only
                // reported; its children are still visited below.
                if (reqDocType.ChildTypes.Count(o => o.Name.Equals(childReqType)) != 1)
                {
                    RulesetContext.AddPostProcessingMessage(new PostProcessMessage(
                        $"Requirement type was invalid : '{childReqType}'",
                        string.Empty,
                        $"Req ID: {reqItem.ID.ToString()}"));
                }
                else
                {
                    // Stays default unless a checkout branch assigns it. It is shared by all four
                    // field blocks, so whichever block makes the first change supplies the handle
                    // used for the check-in.
                    var vc = default(VersionControl);

                    string curApprovalStatusVal =
                        _almHelper.GetFieldStringRepresentation(reqItem[approvalStatusField]);
                    // Approval status only needs to be one of the valid values; any other value,
                    // including one missing from the list, is replaced by the default.
                    if (!approvalStatusValidValues.Contains(curApprovalStatusVal))
                    {
                        // The checkout logic runs at most once per item: after the first change,
                        // changeMade skips it, and after a checkout error, checkoutErr skips it.
                        // Example: with an invalid approval status and a wrong doc id, the
                        // checkout happens in this block, and the doc id block writes its field
                        // without checking out again.
                        if (!changeMade && !checkoutErr && IsVersionControl())
                        {
                            var versionedEntity = (IVersionedEntity)reqItem;
                            var vers = (IVersionData)versionedEntity.VersionData;
                            // Checked out by someone else: the item is reported, and checkoutErr
                            // then blocks this field and every later field on this item, as well
                            // as the post and the check-in.
                            if (vers.IsCheckedOut && !vers.CheckedOutBy.Equals(_almHelper.UserId))
                                {
                                    RulesetContext.AddPostProcessingMessage(new PostProcessMessage(
                                        $"Document Info needs changed, is checked out by {vers.CheckedOutBy}",
                                        string.Empty,
                                        $" Err Req ID: {reqItem.ID.ToString()}"));
                                    checkoutErr = true;
                                }
                            else if (vers.IsCheckedOut && vers.CheckedOutBy.Equals(_almHelper.UserId))
                                {
                                    // Already checked out by the current user, so the existing
                                    // checkout is reused. It is still checked in after the post
                                    // below.
                                    vc = (VersionControl) versionedEntity.VC;
                                }
                            else
                                {
                                    // Not checked out at all, so the item is checked out before
                                    // any field is written.
                                    vc = (VersionControl) versionedEntity.VC;
                                    vc.CheckOut("Repair Document");
                                }
                        }
                        // Without version control, checkoutErr stays false and the field is
                        // written directly.
                        if (!checkoutErr)
                        {
                            changeMade = true;
                            reqItem[approvalStatusField] = approvalStatusDefaultValue;
                            RulesetContext.AddPostProcessingMessage(new PostProcessMessage(
                                $"Approval Status was changed from '{curApprovalStatusVal}' to '{approvalStatusDefaultValue}'",
                                string.Empty,
                                $"Req ID: {reqItem.ID.ToString()}"));
                        }
                    }

                    string curDocTypeVal =
                        _almHelper.GetFieldStringRepresentation(reqItem[docTypeField]);
                    // Doc type must match the expected value exactly, with a case-sensitive string
                    // comparison.
                    if (!curDocTypeVal.Equals(docTypeValue))
                    {
                        // Same checkout sequence as the approval status block, reached only when
                        // no earlier field on this item has changed.
                        if (!changeMade && !checkoutErr && IsVersionControl())
                        {
                            var versionedEntity = (IVersionedEntity)reqItem;
                            var vers = (IVersionData)versionedEntity.VersionData;
                            if (vers.IsCheckedOut && !vers.CheckedOutBy.Equals(_almHelper.UserId))
                            {
                                RulesetContext.AddPostProcessingMessage(new PostProcessMessage(
                                    $"Document Info needs changed, is checked out by {vers.CheckedOutBy}",
                                    string.Empty,
                                    $" Err Req ID: {reqItem.ID.ToString()}"));
                                checkoutErr = true;
                            }
                            else if (vers.IsCheckedOut && vers.CheckedOutBy.Equals(_almHelper.UserId))
                            {
                                vc = (VersionControl) versionedEntity.VC;
                            }
                            else
                            {
                                vc = (VersionControl) versionedEntity.VC;
                                vc.CheckOut("Repair Document");
                            }
                        }
                        if (!checkoutErr)
                        {
                            changeMade = true;
                            reqItem[docTypeField] = docTypeValue;
                            RulesetContext.AddPostProcessingMessage(new PostProcessMessage(
                                $"Doc Type was changed from '{curDocTypeVal}' to '{docTypeValue}'",
                                string.Empty,
                                $"Req ID: {reqItem.ID.ToString()}"));
                        }
                    }


                    string curDocIdVal =
                        _almHelper.GetFieldStringRepresentation(reqItem[docIdField]);
                    // Same compare-then-write pattern for the doc id field, using an exact string
                    // comparison.
                    if (!curDocIdVal.Equals(docIdValue))
                    {
                        if (!changeMade && !checkoutErr && IsVersionControl())
                        {
                            var versionedEntity = (IVersionedEntity)reqItem;
                            var vers = (IVersionData)versionedEntity.VersionData;
                            if (vers.IsCheckedOut && !vers.CheckedOutBy.Equals(_almHelper.UserId))
                            {
                                RulesetContext.AddPostProcessingMessage(new PostProcessMessage(
                                    $"Document Info needs changed, is checked out by {vers.CheckedOutBy}",
                                    string.Empty,
                                    $" Err Req ID: {reqItem.ID.ToString()}"));
                                checkoutErr = true;
                            }
                            else if (vers.IsCheckedOut && vers.CheckedOutBy.Equals(_almHelper.UserId))
                            {
                                vc = (VersionControl) versionedEntity.VC;
                            }
                            else
                            {
                                vc = (VersionControl) versionedEntity.VC;
                                vc.CheckOut("Repair Document");
                            }
                        }
                        if (!checkoutErr)
                        {
                            changeMade = true;
                            reqItem[docIdField] = docIdValue;
                            RulesetContext.AddPostProcessingMessage(new PostProcessMessage(
                                $"Doc Type was changed from '{curDocIdVal}' to '{docIdValue}'",
                                string.Empty,
                                $"Req ID: {reqItem.ID.ToString()}"));
                        }
                    }

                    string curDocAlmIdVal =
                        _almHelper.GetFieldStringRepresentation(reqItem[docAlmIdField]);
                    // Same pattern for the ALM id field, the last of the four fields checked
                    // before the item is saved.
                    if (!curDocAlmIdVal.Equals(docAlmIdValue))
                    {
                        if (!changeMade && !checkoutErr && IsVersionControl())
                        {
                            var versionedEntity = (IVersionedEntity)reqItem;
                            var vers = (IVersionData)versionedEntity.VersionData;
                            if (vers.IsCheckedOut && !vers.CheckedOutBy.Equals(_almHelper.UserId))
                            {
                                RulesetContext.AddPostProcessingMessage(new PostProcessMessage(
                                    $"Approval Status needs changed, is checked out by {vers.CheckedOutBy}",
                                    string.Empty,
                                    $" Err Req ID: {reqItem.ID.ToString()}"));
                                checkoutErr = true;
                            }
                            else if (vers.IsCheckedOut && vers.CheckedOutBy.Equals(_almHelper.UserId))
                            {
                                vc = (VersionControl) versionedEntity.VC;
                            }
                            else
                            {
                                vc = (VersionControl) versionedEntity.VC;
                                vc.CheckOut("Repair Document");
                            }
                        }
                        if (!checkoutErr)
                        {
                            changeMade = true;
                            reqItem[docAlmIdField] = docAlmIdValue;
                            RulesetContext.AddPostProcessingMessage(new PostProcessMessage(
                                $"Doc Alm Id was changed from '{curDocAlmIdVal}' to '{docAlmIdValue}'",
                                string.Empty,
                                $"Req ID: {reqItem.ID.ToString()}"));
                        }
                    }

                    // All writes to the item are saved with one Post after the four fields are
                    // checked, so a single check-in covers them all. An item with no differences
                    // is neither posted nor checked in.
                    if (changeMade && !checkoutErr)
                    {
                        reqItem.Post();
                        if (IsVersionControl())
                        {
                            // vc was set by the block that made the first change, since that block
                            // ran the checkout logic under version control.
                            vc.CheckIn("Repair Document");
                        }
                    }
                }


                // Children are fetched by the parent's ID for every item, whether or not it was
                // repaired or had a valid type, so the whole subtree is always walked.
                var childReqList = reqFactory.GetChildrenList(reqItem.ID);
                var childRet = DoRepair(reqDocType, reqFactory, childReqList,
                    docTypeField, docTypeValue,
                    docIdField, docIdValue,
                    docAlmIdField, docAlmIdValue,
                    approvalStatusField, approvalStatusValidValues,
                    approvalStatusDefaultValue);
                // A false result from any child level makes this level return false as well.
                ret = ret && childRet;
            }

            return ret;
        }
        #endregion Methods
    }
}
