using Telsatra.AgiliProve.ALM.API;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.AgiliProve.Core.API.Extensions;
using log4net;
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.ALM.API.Exceptions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using static Telsatra.Analyzer.Log.Log4NetExtensions;
using QC = Mercury.TD.Client.Ota.QC9;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    /// <summary>
    /// Class of type IAlmTestSetData
    /// </summary>
    public partial class AlmTestSetData : IAlmTestSetData, ISystemEntitySupportLockable
    {
        /// <summary>
        /// Gets the approver list
        /// </summary>
        /// <param name="fields">   The fields. </param>
        /// <param name="approvalPendingFieldName"> Name of the approval pending field. </param>
        /// <param name="approvalStatusFieldName">  Name of the approval status field. </param>
        /// <param name="FieldValues">              The field values. </param>
        /// <param name="perPage">                  The per page. </param>
        /// <param name="pageNumber">               The page number. </param>
        /// <param name="uiActionName">             Name of the user interface action. </param>
        /// 
        /// <returns>
        /// The approver list.
        /// </returns>
        public List<IApproverViewEntityItem> GetApproverList(List<string> fields, string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues, int perPage, int pageNumber, string uiActionName)
        {
            _logger.Trace("GetApproverList::fields(" + LogParam(fields) + ")  approvalPendingFieldName(" + LogParam(approvalPendingFieldName) + ")  approvalStatusFieldName(" + LogParam(approvalStatusFieldName) + ")  FieldValues(" + LogParam(FieldValues) + ")  perPage(" + LogParam(perPage) + ")  pageNumber(" + LogParam(pageNumber) + ")  uiActionName(" + LogParam(uiActionName) + ")");

            List<IApproverViewEntityItem> retList = new List<IApproverViewEntityItem>();

            QC.List oList = null;
            try
            {
                var filter = GetTDFilter(FieldValues);

                oList = filter.NewList();
            }
            catch (Exception ex)
            {
                throw new AlmFilterException(ex.Message);
            }
            try
            {
                var filter = GetTDFilter(FieldValues);

                oList = filter.NewList();
            }
            catch (Exception ex)
            {
                throw new AlmFilterException(ex.Message);
            }

            string approvalStatusUserName = "";
            if (FieldValues.ContainsKey(approvalPendingFieldName))
            {
                // The filter value for the pending field is expected to hold the user name between
                // asterisks. Only that inner text is matched against each test set's approver
                // list.
                approvalStatusUserName = FieldValues[approvalPendingFieldName].GetTextBetween("*", "*");
            }

            // Skips the items of earlier pages: with perPage 10 and pageNumber 3 the scan starts
            // after item 20. With a pending approver the scan starts at the first item and the
            // first 20 matching items are skipped instead, so rejected items do not shift later
            // pages. A pageNumber of 0 or less gives a negative start, and the loop then reads
            // from the first item on.
            int listCounter = approvalStatusUserName.Length > 0 ? 0 : perPage * (pageNumber - 1);
            int skipCounter = approvalStatusUserName.Length > 0 ? perPage * (pageNumber - 1) : 0;
            int pageCounter = 0;
            while (pageCounter < perPage && listCounter < oList.Count)
            {
                // The counter is raised before indexing because OTA lists are 1-based, so a start
                // of 20 reads item 21 first. The loop ends when perPage items are kept or the list
                // runs out.
                listCounter++;
                QC.TestSet tst = (QC.TestSet)oList[listCounter];

                // The pending-approver filter applies only when a name was found between asterisks
                // in the pending field value. Otherwise every test set in the filtered list is
                // taken up to perPage.
                if (approvalStatusUserName.Length > 0)
                {
                    // The pending field holds a comma-separated list of user names, and empty
                    // entries are dropped. A skipped item still moves listCounter on but not
                    // pageCounter, so a page can cover more than perPage list items.
                    string[] approveListArr = _almHelper.GetFieldStringRepresentation(tst[approvalPendingFieldName]).Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                    if (!approveListArr.Contains(approvalStatusUserName))
                        continue;
                }

                if (skipCounter > 0)
                {
                    skipCounter--;
                    continue;
                }

                pageCounter++;
                IApproverViewEntityItem tesl = new ApproverViewEntityItem();

                var fieldList = new List<string>();
                // Elements keeps the same order as the fields argument, so callers can line up
                // values with their column names by index.
                foreach (string fieldName in fields)
                {
                    fieldList.Add(_almHelper.GetFieldStringRepresentation(tst[fieldName]));
                }

                tesl.AlmId = tst.ID.ToString();
                tesl.Name = tst.Name;
                tesl.Elements = fieldList.ToArray();
                tesl.UIActionName = uiActionName;

                retList.Add(tesl);
            }

            return retList.ToList();
        }

        /// <summary>
        /// Gets approver list count
        /// </summary>
        /// <param name="approvalPendingFieldName"> Name of the approval pending field. </param>
        /// <param name="approvalStatusFieldName">  Name of the approval status field. </param>
        /// <param name="FieldValues">              The field values. </param>
        /// 
        /// <returns>
        /// The number of approver list.
        /// </returns>
        public int GetApproverListCount(string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues)
        {
            // This is the size of the filtered list before the per-approver check in
            // GetApproverList. It can therefore be larger than the number of items that method
            // returns across all pages.
            _logger.Trace("GetApproverListCount::approvalPendingFieldName(" + LogParam(approvalPendingFieldName) + ")  approvalStatusFieldName(" + LogParam(approvalStatusFieldName) + ")  FieldValues(" + LogParam(FieldValues) + ")");

            var filter = GetTDFilter(FieldValues);

            QC.List oList = filter.NewList();
            return oList.Count;
        }

        /// <summary>
        /// Gets attachment count
        /// </summary>
        /// <param name="entityType">   Type of the entity. </param>
        /// 
        /// <returns>
        /// (-1) on error, otherwise the number of attachments.
        /// </returns>
        public int GetAttachmentCount(string entityType)
        {
            _logger.Trace("GetAttachmentCount::entityType(" + LogParam(entityType) + ")");
            // Only "TestSet" and "TSTest" are handled. Any other type, or a type whose OTA object
            // is not loaded, returns -1, so a count of 0 still means the entity was found.
            switch (entityType)
            {
                case "TestSet":
                    if (otaTestSet != null)
                    {

                        QC.AttachmentFactory aFac = otaTestSet.Attachments;
                        // An empty filter string lists every attachment of the entity.
                        QC.List atlist = aFac.NewList("");
                        return atlist.Count;
                    }
                    break;
                case "TSTest":
                    if (otaTSTest != null)
                    {
                        QC.AttachmentFactory aFac = otaTSTest.Attachments;
                        QC.List atlist = aFac.NewList("");
                        return atlist.Count;
                    }
                    break;
            }
            return -1;
        }

        /// <summary>
        /// Gets attachment list
        /// </summary>
        /// <param name="entityType">   Type of the entity. </param>
        /// 
        /// <returns>
        /// The attachment list.
        /// </returns>
        public string GetAttachmentList(string entityType)
        {
            _logger.Trace("GetAttachmentList::entityType(" + LogParam(entityType) + ")");
            // Unknown entity types and unloaded objects give an empty string here rather than -1,
            // so callers cannot tell them apart from an entity without attachments.
            switch (entityType)
            {
                case "TestSet":
                    if (otaTestSet != null)
                    {
                        QC.AttachmentFactory aFac = otaTestSet.Attachments;
                        return _almHelper.GetAttachmentList(aFac);
                    }
                    break;
                case "TSTest":
                    if (otaTSTest != null)
                    {
                        QC.AttachmentFactory aFac = otaTSTest.Attachments;
                        return _almHelper.GetAttachmentList(aFac);
                    }
                    break;
            }
            return "";
        }

        /// <summary>
        /// Gets attachment file location
        /// </summary>
        /// <param name="testSetId">        Identifier for the test set. </param>
        /// <param name="attachmentName">   Name of the attachment. </param>
        /// 
        /// <returns>
        /// The attachment file location.
        /// </returns>
        public string GetAttachmentFileLocation(int testSetId, string attachmentName)
        {
            _logger.Trace("GetAttachmentFileLocation::testSetId(" + LogParam(testSetId) + ")  attachmentName(" + LogParam(attachmentName) + ")");
            // Save the attachment file in the Client temporary folder

            string attachPath = "";
            QC.AttachmentFactory aFac = otaTestSet.Attachments;
            // "[force_refresh]" is passed so the list is read again from the server rather than
            // from the cached factory. Without it, recently added attachments might not be found.
            QC.List atlist = aFac.NewList("[force_refresh]");
            // OTA lists are 1-based, so the loop runs from 1 to Count inclusive.
            for (int i = 1; i <= atlist.Count; i++)
            {
                QC.Attachment att = atlist[i];
                // Attachments can be stored either under their plain name or with a
                // "CYCLE_<testSetId>_" prefix. Both forms are checked, and the returned path uses
                // whichever name matched.
                if (((QC.IAttachment3)att)[0].Equals(attachmentName))
                {
                    // Load(true, ...) downloads the file synchronously and writes the client
                    // folder it was saved to into attachPath. The file name is then appended to
                    // build the full path.
                    att.Load(true, ref attachPath);
                    return attachPath + "\\" + attachmentName;
                }
                if (((QC.IAttachment3)att)[0].Equals(string.Format("CYCLE_{0}_{1}", testSetId, attachmentName)))
                {
                    att.Load(true, ref attachPath);
                    return attachPath + string.Format("\\CYCLE_{0}_{1}", testSetId, attachmentName);
                }
            }

            // Return attachment file location
            return attachPath;
        }

        /// <summary>
        /// Gets attachment file location
        /// </summary>
        /// <param name="testSetId">        Identifier for the test set. </param>
        /// <param name="tsTestId">         Identifier for the ts test. </param>
        /// <param name="attachmentName">   Name of the attachment. </param>
        /// 
        /// <returns>
        /// The attachment file location.
        /// </returns>
        public string GetAttachmentFileLocation(int testSetId, int tsTestId, string attachmentName)
        {
            _logger.Trace("GetAttachmentFileLocation::testSetId(" + LogParam(testSetId) + ")  tsTestId(" + LogParam(tsTestId) + ")  attachmentName(" + LogParam(attachmentName) + ")");
            // Save the attachment file in the Client temporary folder
            QC.TSTestFactory tsTestFactory = otaTestSet.TSTestFactory;
            // The test instance is looked up through the current test set's factory, so tsTestId
            // must belong to otaTestSet.
            QC.TSTest tsTest = tsTestFactory[tsTestId];

            string attachPath = "";
            QC.AttachmentFactory aFac = tsTest.Attachments;
            QC.List atlist = aFac.NewList("[force_refresh]");
            for (int i = 1; i <= atlist.Count; i++)
            {
                QC.Attachment att = atlist[i];

                if (((QC.IAttachment3)att)[0].Equals(attachmentName))
                {
                    att.Load(true, ref attachPath);
                    return attachPath + "\\" + attachmentName;
                }
                // For test instances the stored name carries the prefix "TESTCYCL_<tsTestId>_"
                // instead of the test-set prefix.
                if (((QC.IAttachment3)att)[0].Equals(string.Format("TESTCYCL_{0}_{1}", tsTestId, attachmentName)))
                {
                    att.Load(true, ref attachPath);
                    return attachPath + string.Format("\\TESTCYCL_{0}_{1}", tsTestId, attachmentName);
                }
            }

            // Return attachment file location
            return attachPath;
        }

        /// <summary>
        /// Gets child folder fields
        /// </summary>
        /// 
        /// <exception cref="ArgumentException">    Thrown when one or more arguments have unsupported or illegal values. </exception>
        /// 
        /// <param name="fieldNames">   List of names of the fields. </param>
        /// <param name="depth">        The folder depth (0 equals infinite). </param>
        /// 
        /// <returns>
        /// The child folder fields.
        /// </returns>
        public Dictionary<string, Dictionary<string, string>> GetChildFolderFields(List<string> fieldNames, int depth = 0)
        {
            _logger.Trace("GetChildFolderFields::fieldNames(" + LogParam(fieldNames) + ")  depth(" + LogParam(depth) + ")");
            Dictionary<string, Dictionary<string, string>> valuesList = new Dictionary<string, Dictionary<string, string>>();
            // Child folder fields can only be collected when this item is a test-lab folder;
            // otherwise an ArgumentException is thrown. A depth of 0 means there is no depth
            // limit.
            if (IsFolder())
            {
                CollectChildFolderFieldValues(valuesList, otaTestLabFolder, fieldNames, depth);
                return valuesList;
            }

            throw new ArgumentException("The item used for this was not found to be a folder. Please use a folder to see all the child fields.");
        }

        /// <summary>
        /// Gets child test set fields
        /// </summary>
        /// 
        /// <exception cref="ArgumentException">    Thrown when one or more arguments have unsupported or illegal values. </exception>
        /// 
        /// <param name="fieldNames">   List of names of the fields. </param>
        /// <param name="depth">        The folder depth (0 equals infinite). </param>
        /// 
        /// <returns>
        /// The child test set fields.
        /// </returns>
        public Dictionary<string, Dictionary<string, string>> GetChildTestSetFields(List<string> fieldNames, int depth = 0)
        {
            _logger.Trace("GetChildTestSetFields::fieldNames(" + LogParam(fieldNames) + ")  depth(" + LogParam(depth) + ")");
            Dictionary<string, Dictionary<string, string>> valuesList = new Dictionary<string, Dictionary<string, string>>();
            // Follows the same folder rule as GetChildFolderFields, but collects the fields of the
            // test sets beneath the folder rather than of the subfolders.
            if (IsFolder())
            {
                CollectChildTestSetValues(valuesList, otaTestLabFolder, fieldNames, depth);
                return valuesList;
            }

            throw new ArgumentException("The item used for this was not found to be a folder. Please use a folder to see all the child fields.");
        }

        /// <summary>
        /// Gets defect count
        /// </summary>
        /// <param name="entityType">   Type of the entity. </param>
        /// 
        /// <returns>
        /// (-1) on error, otherwise The defect count.
        /// </returns>
        public int GetDefectCount(string entityType)
        {
            _logger.Trace("GetDefectCount::entityType(" + LogParam(entityType) + ")");
            switch (entityType)
            {
                case "TestSet":
                    if (otaTestSet != null)
                    {
                        // The linked defects are read through the entity's bug-link factory. The
                        // list is refreshed from the server so new links are counted.
                        QC.ILinkable le = (QC.ILinkable)otaTestSet;
                        QC.ILinkFactory lFac = le.BugLinkFactory;
                        QC.List oList = lFac.NewList("[force_refresh]");
                        return oList.Count;
                    }
                    break;
                case "TSTest":
                    if (otaTSTest != null)
                    {
                        QC.ILinkable le = (QC.ILinkable)otaTSTest;
                        QC.ILinkFactory lFac = le.BugLinkFactory;
                        QC.List oList = lFac.NewList("[force_refresh]");
                        return oList.Count;
                    }
                    break;
            }
            // Returns -1 for an unknown type or for an entity that is not loaded, the same
            // convention as GetAttachmentCount.
            return -1;
        }

        /// <summary>
        /// Gets entity identifier
        /// </summary>
        /// 
        /// <exception cref="ArgumentException">    Thrown when one or more arguments have unsupported or illegal values. </exception>
        /// 
        /// <param name="subEntityType">    Type of the sub entity. </param>
        /// 
        /// <returns>
        /// The entity identifier.
        /// </returns>
        public string GetEntityId(string subEntityType)
        {
            _logger.Trace("GetEntityId::subEntityType(" + LogParam(subEntityType) + ")");
            switch (subEntityType)
            {
                case "TestSet":
                    // The test set returns its Id property directly, without checking whether an
                    // OTA test set is loaded.
                    return Id;
                case "TSTest":
                    if (otaTSTest != null)
                    {
                        return otaTSTest.ID.ToString();
                    }
                    break;
                case "TestLabFolder":
                    if (otaTestLabFolder != null)
                    {
                        return otaTestLabFolder.ID.ToString();
                    }
                    break;
                // Unknown sub-entity types throw, unlike the count methods, which return -1.
                default:
                    {
                        // throw an exception
                        var ex = new ArgumentException("Invalid Entity Type : entType<" + subEntityType + ">", "entType");
                        throw ex;
                    }
            }
            // Reached only for a known type whose OTA object is null, so a null result means the
            // object is not loaded rather than that the type is unsupported.
            return null;
        }
    }
}
