/*
 * Reads test-run data from an ALM project through OTA COM objects reached via _almHelper's
 * connection. It lists runs as rows of field strings, either capped by a record count or a page at
 * a time, returns the Run and Step schemas, reads one step field across the steps of the selected
 * run, and downloads a named step attachment. Every field value passes through
 * GetFieldStringRepresentation, so callers receive strings only. The step-field query relies on
 * otaRun and runRulesetEntity already being set on this instance.
 */
using Mercury.TD.Client.Ota.QC9;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.Analyzer.Log;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmRunData : IAlmRunData, ISystemEntitySupportLockable
    {
        public List<IRunListItem> GetRuns(long recordLimit, Dictionary<string, string> filterDefinitions = null)
        {
            _logger.Trace($"GetRuns::recordLimit({recordLimit.LogParam()})  filterDefinitions({filterDefinitions.LogParam()})");
            List<IRunListItem> runs = new List<IRunListItem>();

            TSTestFactory tsTestFactory = (TSTestFactory)_almHelper.otaTDConn.TSTestFactory;
            RunFactory runFactory = (RunFactory)_almHelper.otaTDConn.RunFactory;


            // Column names come from the RUN_UI_COLUMNS ruleset variable as a comma-separated
            // list, and their order sets the order of each row's elements.
            string[] headerArray = _rulesetContext.GetVariable("RUN_UI_COLUMNS").Split(',');
            // Without filter definitions every run is listed after a forced refresh; otherwise the
            // filter built by GetTDFilter narrows the list.
            var runList = filterDefinitions == null
                ? runFactory.NewList("[force_refresh]")
                : GetTDFilter(filterDefinitions).NewList();

            // OTA lists are indexed from 1, so the loop runs from 1 through Count inclusive,
            // stopping once recordLimit runs have been read.
            for (int i = 1; i <= runList.Count && i <= recordLimit; i++)
            {
                Run currRun = (Run)runList[i];
                // The test instance is looked up for each run, but nothing read from it reaches
                // the returned item.
                TSTest tsTest = (TSTest)tsTestFactory[currRun.TestInstanceID];
                IRunListItem item = new RunListItem();
                // Rows are fixed at ten slots, so columns past the tenth are dropped, and with
                // fewer columns the trailing slots stay null.
                item.Elements = new string[10];
                for (int j = 0; j < headerArray.Length && j < item.Elements.Length; j++)
                {
                    // Only the text before the first "~" of a header entry is used as the run
                    // field name.
                    item.Elements[j] = _almHelper.GetFieldStringRepresentation(currRun[headerArray[j].GetTextBefore("~")]);
                }

                runs.Add(item);
            }
            return runs;
        }        


        public List<IRunListItem> GetRuns(List<string> fields, int perPage, int pageNumber, Dictionary<string, string> filterDefinitions = null)
        {
            _logger.Trace($"GetRuns::fields({fields.LogParam()})  perPage({perPage.LogParam()})  pageNumber({pageNumber.LogParam()})  filterDefinitions({filterDefinitions.LogParam()})");

            List<IRunListItem> runs = new List<IRunListItem>();

            RunFactory runFactory = (RunFactory)_almHelper.otaTDConn.RunFactory;

            var runList = filterDefinitions == null
                ? runFactory.NewList("[force_refresh]")
                : GetTDFilter(filterDefinitions).NewList();

            // Converts a 1-based page number into 1-based list positions; for example, pageNumber
            // 2 with perPage 20 gives positions 21 through 40.
            int first = (pageNumber - 1) * perPage + 1;
            int last = first + perPage - 1;
            // The last page is clipped to the list size, so with 30 runs page 2 covers 21 through
            // 30, and a page starting past the end yields an empty list.
            if (last > runList.Count)
            {
                last = runList.Count;
            }

            for (int i = first; i <= last; i++)
            {
                Run currRun = (Run)runList[i];
                IRunListItem item = new RunListItem();
                // Each row has exactly one element per requested field, in the order of fields.
                item.Elements = new string[fields.Count];
                var j = 0;
                foreach (var field in fields)
                {
                    item.Elements[j] = _almHelper.GetFieldStringRepresentation(currRun[field]);
                    j++;
                }

                runs.Add(item);
            }
            return runs;
        }

        public List<List<IALMSchemaField>> GetRunSchemas()
        {
            _logger.Trace($"GetRunSchemas::");
            List<List<IALMSchemaField>> runSchema = new List<List<IALMSchemaField>>();
            // Callers get two schemas in fixed order: index 0 for runs and index 1 for steps.
            runSchema.Add(GetSchema("Run"));
            runSchema.Add(GetSchema("Step"));
            return runSchema;
        }

        public List<string> GetRunStepsFieldValue(string fieldName)
        {
            _logger.Trace($"GetRunStepsFieldValue::fieldName({fieldName.LogParam()})");

            // otaRun is the currently selected run and must be set before this call.
            if (otaRun == null)
                throw new System.InvalidOperationException($"Selected run is null");

            // The caller's field name is mapped through the run ruleset to the real database
            // column name.
            var rsf = runRulesetEntity.FieldMapping.GetFieldName(fieldName);

            // Only columns with the ST_ prefix are accepted, because the query reads the STEP
            // table.
            if (!rsf.StartsWith("ST_"))
                throw new System.InvalidOperationException($"Field does not appear to be a step field: passedFieldName<{fieldName}>  realFieldName<{rsf}>");

            // Because the column name is formatted straight into the query text, it is limited to
            // letters, digits and underscores.
            if (!rsf.All(ch => char.IsLetterOrDigit(ch) || ch == '_'))
                throw new System.InvalidOperationException($"Field name is not valid: passedFieldName<{fieldName}>  realFieldName<{rsf}>");

            List<string> tdRunStepList = new List<string>();
            Command tdCommand = (Command)_almHelper.otaTDConn.Command;
            // Ordering by ST_STEP_ORDER makes the returned values follow the run's step order.
            tdCommand.CommandText = string.Format("select {0} from STEP where ST_RUN_ID = {1} ORDER BY ST_STEP_ORDER",rsf, otaRun.ID);

            Recordset rs = tdCommand.Execute();
            // Reading stops at end of records, so a run without steps returns an empty list.
            while (!rs.EOR)
            {
                tdRunStepList.Add(_almHelper.GetFieldStringRepresentation(rs.FieldValue[rsf]));
                rs.Next();
            }

            return tdRunStepList;
        }

        public string GetStepAttachment(int runId, int stepId, string attachmentName)
        {
            _logger.Trace($"GetStepAttachment::runId({runId.LogParam()})  stepId({stepId.LogParam()})  attachmentName({attachmentName.LogParam()})");

            if (_almHelper.otaTDConn == null)
                throw new System.InvalidOperationException("No TDConnection for Service");

            if (!_almHelper.otaTDConn.Connected)
                throw new System.InvalidOperationException("Not connected to a project");

            RunFactory tdRunFactory = (RunFactory)_almHelper.otaTDConn.RunFactory;
            Run tdRun = tdRunFactory[runId];

            Step tdStep = tdRun.StepFactory[stepId];

            string outFolderPath = "";

            AttachmentFactory tdAttachment = (AttachmentFactory)tdStep.Attachments;
            List tdAttachmentList = tdAttachment.NewList("[force_refresh]");

            // The exact attachment name is checked first, then the same name with a STEP_{stepId}_
            // prefix, and the first attachment matching either one is loaded.
            for (int a = 1; a <= tdAttachmentList.Count; a++)
            {
                Attachment aCurr = (Attachment)tdAttachmentList[a];
                if (aCurr.FileName.Equals(attachmentName))
                {
                    // Load fills outFolderPath with the folder it saved to, and the file name is
                    // appended to form the full path.
                    aCurr.Load(true, ref outFolderPath);
                    return outFolderPath + @"\" + attachmentName;
                }
                if (aCurr.FileName.Equals($"STEP_{stepId}_{attachmentName}"))
                {
                    aCurr.Load(true, ref outFolderPath);
                    return outFolderPath + $"\\STEP_{stepId}_{attachmentName}";
                }
            }

            // If no attachment matched, Load never ran, so the initial empty string is returned.
            return outFolderPath;
        }
    }
}
