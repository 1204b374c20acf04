/*
 * Declares how signature records are created, fetched, stored, listed, searched and deactivated
 * for an entity named by a type string and an id string. Lists come in full ISignature and lighter
 * ISignatureSimple forms. The paged searches take a SignatureFilterField dictionary and hand back
 * a total through an out parameter.
 */
using System.Collections.Generic;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
using Telsatra.AgiliProve.Core.API.Interfaces.Models;
using Telsatra.AgiliProve.Core.API.Models;

namespace Telsatra.AgiliProve.ALM.API.Interfaces.DBService.Project
{
    public interface ISignatureService
    {
        ISignature New();
        ISignature Get(string id);

        void Insert(ISignature signature);
        void Update(ISignature signature);

        List<ISignature> GetSignaturesForEntity(string entityType, string entityId, bool activeOnly = false);
        List<ISignatureSimple> GetSignatureSimplesForEntity(string entityType, string entityId, bool activeOnly = false);

        List<ISignature> GetLegacySignatures();
        /// <summary>
        /// Because totalRecords is an out parameter, every implementation must assign it before
        /// returning normally, whatever page it returns.
        /// </summary>
        List<ISignature> GetFilteredSignatureRecords(PagedSearchDefinition pagedSearch, Dictionary<SignatureFilterField, object> filterFields, out int totalRecords);
        List<ISignatureSimple> GetFilteredSignatureSimpleRecords(PagedSearchDefinition pagedSearch, Dictionary<SignatureFilterField, object> filterFields, out int totalRecords);

        List<string> GetEntityIdsWithActiveSignatures(string entityType, Dictionary<SignatureFilterField, object> filterFields);

        bool UserHasSignature(string entityType, string entityId, string userId, bool activeOnly = false, string ignoreMeaning = "");
        /// <summary>
        /// A call with three strings binds to this overload and not to the four-argument one that
        /// adds includeMeaning.
        /// </summary>
        void DeactivateSignatures(string entityType, string entityId, string ignoreMeaning);
        void DeactivateSignatures(string entityType, string entityId, string includeMeaning, string ignoreMeaning);

        void DeactivateSignature(string sigId);


        List<string> EntityIdsWithActiveSignatures(string entityType);
    }
}
