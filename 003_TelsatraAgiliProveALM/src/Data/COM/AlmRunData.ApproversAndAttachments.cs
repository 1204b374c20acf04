/*
 * Reads approver-view rows and attachment details for an ALM run through the OTA COM objects,
 * using state kept elsewhere in this partial class (otaRun, otaStep, _almHelper, _logger,
 * GetTDFilter). GetApproverList builds an OTA list from a field-value filter and pages through it,
 * and it can keep only runs whose pending field holds a given value. GetApproverListCount counts
 * that same filtered list. The attachment methods read a count, a list or a downloaded file path
 * from the attachment factory of the current run or step, so otaRun or otaStep must be set before
 * they are called.
 */
using System;
using System.Collections.Generic;
using Mercury.TD.Client.Ota.QC9;
using System.Linq;
using System.Windows.Forms;
using log4net;
using static Telsatra.Analyzer.Log.Log4NetExtensions;
using Telsatra.Analyzer.Log;

using Telsatra.AgiliProve.Core.API;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.ALM.API.Exceptions;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Models.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.Data.COM;
using Telsatra.AgiliProve.Core.API.Enums;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmRunData : IAlmRunData, ISystemEntitySupportLockable
    {
        #region Data loading
        #region ApproverList
        /// <summary>
        /// Returns Run's Approver List 
        /// </summary>
        public List<IApproverViewEntityItem> GetApproverList(
            List<string> fields,
            string approvalPendingFieldName,
            string approvalStatusFieldName,
            Dictionary<string, string> FieldValues,
            int perPage,
            int pageNumber,
            string uiActionName)
        {
            _logger.Trace($"GetApproverList" +
                $"::fields({LogParam(fields)})" +
                $"  approvalPendingFieldName({LogParam(approvalPendingFieldName)})" +
                $"  approvalStatusFieldName({LogParam(approvalStatusFieldName)})" +
                $"  FieldValues({LogParam(FieldValues)})" +
                $"  perPage({LogParam(perPage)})" +
                $"  pageNumber({LogParam(pageNumber)})" +
                $"  uiActionName({LogParam(uiActionName)})");

            List<IApproverViewEntityItem> unsortedTransactions = new List<IApproverViewEntityItem>();

            List list = null;

            try
            {
                // Any failure while building the filter or its list is rethrown as
                // AlmFilterException, which carries only the original message.
                TDFilter ots = GetTDFilter(FieldValues);
                list = ots.NewList();
            }
            catch (Exception ex)
            {
                throw new AlmFilterException(ex.Message);
            }

            string approvalPendingFieldValue = "";
            // When FieldValues has no pending-field entry, approvalPendingFieldValue stays empty
            // and no per-row check is done. Otherwise the text between '*' markers in the filter
            // value becomes the value that each run's pending field must contain.
            if (FieldValues.ContainsKey(approvalPendingFieldName))
            {
                approvalPendingFieldValue = FieldValues[approvalPendingFieldName].GetTextBetween("*", "*");
            }

            // OTA lists are 1-based. Paging offsets into the unfiltered list, so with perPage 10
            // and pageNumber 3 reading starts at item 21. With a pending-value check, reading starts
            // at item 1 and the matching rows of earlier pages are skipped instead.
            int recordCount = approvalPendingFieldValue.Length > 0 ? 0 : perPage * (pageNumber - 1);
            // Earlier pages are skipped by counting matches only when filtering here. For example,
            // perPage 10 and pageNumber 3 skip the first 20 matching runs, and rows 21 to 30 of
            // the matches are collected.
            int matchesToSkip = approvalPendingFieldValue.Length > 0 ? perPage * (pageNumber - 1) : 0;

            int value = 0;
            // The loop ends when the page is full or the list runs out. recordCount is incremented
            // before indexing, so the check against list.Count keeps the 1-based index within
            // 1..Count.
            while (value < perPage && recordCount < list.Count)
            {
                recordCount++;
                Run otaRun = (Run)list[recordCount];

                if (approvalPendingFieldValue.Length > 0)
                {
                    string fieldValue = _almHelper.GetFieldStringRepresentation(otaRun[approvalPendingFieldName]);
                    // The pending field is split on commas, and empty entries are dropped. Entries
                    // are compared exactly and are not trimmed, so "a, b" yields " b", which does
                    // not match "b".
                    string[] approvalPendingValues = fieldValue.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    if (!approvalPendingValues.Contains(approvalPendingFieldValue))
                    {
                        continue;
                    }
                }

                // Only runs that passed the pending-value check count toward the skipped earlier
                // pages.
                if (matchesToSkip > 0)
                {
                    matchesToSkip--;
                    continue;
                }

                value++;

                IApproverViewEntityItem viewTransaction = new ApproverViewEntityItem();
                List<string> Elements = new List<string>();
                // Elements holds one string per requested field, in the order of fields, so
                // callers can line the values up with their columns.
                foreach (string f in fields)
                {
                    Elements.Add(_almHelper.GetFieldStringRepresentation(otaRun[f]));
                }

                viewTransaction.AlmId = otaRun.ID.ToString();
                viewTransaction.Name = otaRun.Name;
                viewTransaction.Elements = Elements.ToArray();
                viewTransaction.UIActionName = uiActionName;

                unsortedTransactions.Add(viewTransaction);
            }

            return unsortedTransactions.ToList();
        }

        /// <summary>
        /// Counts every run the filter returns. It applies no pending-value check, and
        /// approvalPendingFieldName and approvalStatusFieldName are only logged. When a pending
        /// value is in FieldValues, this count can therefore exceed the number of rows
        /// GetApproverList yields across all pages. Filter errors are not wrapped in
        /// AlmFilterException here.
        /// </summary>
        public int GetApproverListCount(
            string approvalPendingFieldName,
            string approvalStatusFieldName,
            Dictionary<string, string> FieldValues)
        {
            _logger.Trace($"GetApproverListCount" +
                $"::approvalPendingFieldName({LogParam(approvalPendingFieldName)})" +
                $"  approvalStatusFieldName({LogParam(approvalStatusFieldName)})" +
                $"  FieldValues({LogParam(FieldValues)})");

            TDFilter ots = GetTDFilter(FieldValues);
            List list = ots.NewList();
            return list.Count;
        }
        #endregion ApproverList

        #region Attachments
        /// <summary>
        /// Returns -1 for an entity type other than "Run" or "Step", and also when the matching
        /// otaRun or otaStep field is null. An empty filter string lists all of the entity's
        /// attachments.
        /// </summary>
        public int GetAttachmentCount(string entityType)
        {
            _logger.Trace($"GetAttachmentCount" +
                $"::entityType({LogParam(entityType)})");

            switch (entityType)
            {
                case "Run" when !Object.ReferenceEquals(null, otaRun):
                    AttachmentFactory otaAttachmentFactory = (AttachmentFactory)otaRun.Attachments;
                    List runAttachments= otaAttachmentFactory.NewList("");
                    return runAttachments.Count;
                case "Step" when !Object.ReferenceEquals(null, otaStep):
                    AttachmentFactory otaStepAttFactory = (AttachmentFactory)otaStep.Attachments;
                    List stepAttachments = otaStepAttFactory.NewList("");
                    return stepAttachments.Count;
            }

            return -1;
        }

        /// <summary>
        /// Searches the attachments of the current otaRun, and runId is used only to build the
        /// prefixed name. For example, runId 42 and "log.txt" match either "log.txt" or
        /// "RUN_42_log.txt".
        /// </summary>
        public string GetAttachmentFileLocation(int runId, string attachmentName)
        {
            _logger.Trace($"GetAttachmentFileLocation" +
                $"::runId({LogParam(runId)})" +
                $"  attachmentName({LogParam(attachmentName)})");

            string fileLocation = "";

            AttachmentFactory otaAttachmentFactory = (AttachmentFactory)otaRun.Attachments;
            List list = otaAttachmentFactory.NewList("[force_refresh]");

            for (int count = 1; count <= list.Count; count++)
            {
                Attachment otaAttachment = (Attachment)list[count];
                // The value at index 0 is compared with the requested name. Load(true, ref
                // fileLocation) fills in the download directory, and the matching stored name is
                // then appended after a backslash.
                if (otaAttachment[0].Equals(attachmentName))
                {
                    otaAttachment.Load(true, ref fileLocation);
                    return fileLocation + @"\" + attachmentName;
                }
                else if (otaAttachment[0].Equals(string.Format("RUN_{0}_{1}", runId, attachmentName)))
                {
                    otaAttachment.Load(true, ref fileLocation);
                    return fileLocation + string.Format(@"\RUN_{0}_{1}", runId, attachmentName);
                }
            }

            // When no attachment matches, Load never runs and the empty string is returned.
            return fileLocation;
        }

        /// <summary>
        /// Returns file location for Step Attachement.
        /// 
        /// If it is a generated file, it will be returned in the form of
        /// "STEP_{Run Step Id}_{Attachment Name}".
        /// </summary>
        public string GetAttachmentFileLocation(int runId, int runStepId, string attachmentName)
        {
            _logger.Trace($"GetAttachmentFileLocation" +
                $"::runId({LogParam(runId)})" +
                $"  runStepId({LogParam(runStepId)})" +
                $"  attachmentName({LogParam(attachmentName)})");

            string fileLocation = "";

            // The step is looked up by runStepId in the current run's StepFactory. This local
            // otaStep shadows the otaStep field, so the field used by GetAttachmentCount and
            // GetAttachmentList is left unchanged.
            StepFactory otaStepFactory = (StepFactory)otaRun.StepFactory;
            Step otaStep = (Step)otaStepFactory[runStepId];
            AttachmentFactory otaAttachmentFactory = (AttachmentFactory)otaStep.Attachments;
            List list = otaAttachmentFactory.NewList("[force_refresh]");

            for (int count = 1; count <= list.Count; count++)
            {
                Attachment otaAttachment = (Attachment)list[count];
                if (otaAttachment[0].Equals(attachmentName))
                {
                    otaAttachment.Load(true, ref fileLocation);
                    return fileLocation + @"\" + attachmentName;
                }
                else if (otaAttachment[0].Equals(string.Format("STEP_{0}_{1}", runStepId, attachmentName)))
                {
                    otaAttachment.Load(true, ref fileLocation);
                    return fileLocation + string.Format(@"\STEP_{0}_{1}", runStepId, attachmentName);
                }
            }

            // Returns the empty string when neither name form matches any attachment of the step.
            return fileLocation;
        }

        /// <summary>
        /// Returns list of Attachements assocaited with the
        /// specified entity. Entity types of Run and Step are
        /// currently supported.
        /// </summary>
        public string GetAttachmentList(string entityType)
        {
            _logger.Trace($"GetAttachmentList" +
                $"::entityType({LogParam(entityType)})");

            // Formatting of the list is left to _almHelper. An unsupported entity type or a null
            // run or step yields the empty string here, unlike the -1 returned by
            // GetAttachmentCount.
            switch (entityType)
            {
                case "Run" when !Object.ReferenceEquals(null, otaRun):
                    AttachmentFactory otaAttachmentFactory = (AttachmentFactory)otaRun.Attachments;
                    return _almHelper.GetAttachmentList(otaAttachmentFactory);
                case "Step" when !Object.ReferenceEquals(null, otaStep):
                    AttachmentFactory otaStepAttFactory = (AttachmentFactory)otaStep.Attachments;
                    return _almHelper.GetAttachmentList(otaStepAttFactory);
            }
            
            return "";
        }
        #endregion Attachments
        #endregion Data loading
    }
}
