/*
 * Adds run operations to IALMSystemEntitySupport and, through ISystemEntitySupportLockable, to
 * checkout and locking. They cover OTA setup for runs and steps, attachment locations for runs and
 * steps, counts and lists under optional filters, row definitions, and schemas. They also cover UI
 * actions, field maps for linked defects, steps and covered requirements, creating a re-execution
 * from a DesStepInfo start step, and stashing and recovering state.
 */
using System.Collections.Generic;
using Telsatra.AgiliProve.ALM.Data;
using Telsatra.AgiliProve.ALM.Data.Model;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Models;

namespace Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset
{
    public interface IRunSystemEntitySupport : IALMSystemEntitySupport, ISystemEntitySupportLockable
    {
        IAlmRunData AlmRunData { get; }
        void AlmOtaRunSetup(string runId, string stepId, bool doRefresh = false);
        void AlmOtaSetup(string runId, bool doRefresh = false);
        /// <summary>
        /// This overload adds an int runStepId; the next one addresses the run alone.
        /// </summary>
        string GetAttachmentFileLocation(int runId, int runStepId, string attachmentName);
        string GetAttachmentFileLocation(int runId, string attachmentName);
        int GetRunCount(Dictionary<string, string> filterDefinitions = null);
        IRunEntity GetRunEntity(string almId);
        List<IConfigurableRowDefinition> GetRunRowDefinitions();
        /// <summary>
        /// This overload pages by page number and page size and takes a field list; the next one
        /// takes a long recordLimit instead.
        /// </summary>
        List<IRunListItem> GetRuns(List<string> fields, int perPage, int pageNumber, Dictionary<string, string> filterDefinitions = null);
        List<IRunListItem> GetRuns(long recordLimit, Dictionary<string, string> filterDefinitions = null);
        void VerifyFilter(Dictionary<string, string> filter);
        List<List<IALMSchemaField>> GetRunSchemas();
        List<IALMSchemaField> GetSchema(string entityType);
        string GetStepAttachment(int runId, int stepId, string attachmentName);
        List<IUIAction> GetUIActions(string entityType, long? almId);
        /// <summary>
        /// includeStepDefects has no default, so every caller must choose it.
        /// </summary>
        Dictionary<string, Dictionary<string, string>> GetLinkedDefectFields(List<string> fieldNames, bool includeStepDefects);
        /// <summary>
        /// Returns a flat list of strings, one per entry the implementation gathers, with no keys.
        /// </summary>
        List<string> GetRunStepsFieldValue(string fieldName);
        Dictionary<string, Dictionary<string, string>> GetStepFields(List<string> fieldNames);
        Dictionary<string, Dictionary<string, string>> GetCoveredRequirementFields(List<string> fieldNames);
        Dictionary<string, string> GetRunFields(int runId, List<string> fieldNames);
        /// <summary>
        /// Takes the DesStepInfo start step and an approval status field name and value, and
        /// returns a bool.
        /// </summary>
        bool RunReExecutionCreate(DesStepInfo startStep, string appStatusField, string appStatusValue);
        void StashState();
        void RecoverStash();
        void EnterModule();
        void ExitModule();
        void ClearFieldReqd(string fldName, bool ignoreError = true);
        void SetFieldReqd(string fldName, bool ignoreError = true);
    }
}
