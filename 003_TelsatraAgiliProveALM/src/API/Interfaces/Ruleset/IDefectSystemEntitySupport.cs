/*
 * Adds defect operations to IALMSystemEntitySupport and, through ISystemEntitySupportLockable, to
 * checkout and locking. They cover OTA setup, attachment file locations, counts and lists under
 * optional filters, row definitions, schemas, UI actions, field reads, defect links, copying
 * linked entities between defects, and stashing and recovering state. Defect ids arrive both as
 * ints and as strings.
 */
using Telsatra.AgiliProve.ALM.Data;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Models;
using System.Collections.Generic;

namespace Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset
{
    public interface IDefectSystemEntitySupport : IALMSystemEntitySupport, ISystemEntitySupportLockable
    {
        IAlmDefectData AlmDefectData { get; }
        void AlmOtaDefectSetup(string defectId, bool doRefresh = false);
        void AlmOtaSetup(string defectId, bool doRefresh = false);
        string GetAttachmentFileLocation(int defectId, string attachmentName);
        /// <summary>
        /// filterDefinitions defaults to null, so it may be left out.
        /// </summary>
        int GetDefectCount(Dictionary<string, string> filterDefinitions = null);
        IDefectEntity GetDefectEntity(string almId);
        List<IConfigurableRowDefinition> GetDefectRowDefinitions();
        /// <summary>
        /// This overload pages by page number and page size and takes a field list; the next one
        /// takes a long recordLimit instead.
        /// </summary>
        List<IDefectListItem> GetDefects(List<string> fields, int perPage, int pageNumber, Dictionary<string, string> filterDefinitions = null);
        List<IDefectListItem> GetDefects(long recordLimit, Dictionary<string, string> filterDefinitions = null);
        void VerifyFilter(Dictionary<string, string> filter);
        List<List<IALMSchemaField>> GetDefectSchemas();
        List<IALMSchemaField> GetSchema(string entityType);
        List<IUIAction> GetUIActions(string entityType, long? almId);
        Dictionary<string, string> GetDefectFields(int defectId, List<string> fieldNames);
        void AddDefectLink(string linkDefectId);
        /// <summary>
        /// doPost has no default, so every caller must choose it.
        /// </summary>
        void CopyLinkedEntities(string sourceDefectId, string targetDefectId, bool doPost);
        void StashState();
        void RecoverStash();
        void EnterModule();
        void ExitModule();
        void ClearFieldReqd(string fldName, bool ignoreError = true);
        void SetFieldReqd(string fldName, bool ignoreError = true);
    }
}
