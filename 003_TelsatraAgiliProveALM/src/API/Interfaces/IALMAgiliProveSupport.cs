using System.Collections.Generic;
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
using Telsatra.AgiliProve.Core.API.Interfaces.Models;

namespace Telsatra.AgiliProve.ALM.API.Interfaces
{
    /// <summary>
    /// Contract for the AgiliProve container in ALM: connection check, e-signatures, and the named
    /// folder-structure templates.
    /// </summary>
    public interface IALMAgiliProveSupport
    {
        /// <summary>
        /// Returns the client type
        /// </summary>
        /// <returns></returns>
        Telsatra.AgiliProve.ALM.Data.Enums.ALMClientType ClientType { get; }

        /// <summary>
        /// Check that the ALM container for AP exists and create it if it doesn't.  There is an option to force this
        /// check regardless of how long it has been since the last time the check was made.  Note that this is called
        /// frequently so it needs to do its own timing for how often the check should be made.  Generally it is better
        /// to just call this method most everytime rather than create your own timing as it returns immediately when
        /// it doesn't actually need to do the check.
        /// </summary>
        void VerifyAgiliProveConnection(bool force = false);

        bool HasSignature(string entityType, string entityId, string signingUser, bool active, string ignoreMeaning);

        /// <summary>
        /// Takes entityId before entityType, the reverse of HasSignature and DeactivateSignatures,
        /// so check argument order when calling.
        /// </summary>
        bool VerifyEntitySigHashAgainstALM(string entityId, string entityType, bool lastSigOnly, string excludeMeanings, string excludeFields, ISignatureEntity compareEntity);

        List<ISignatureSimple> DeactivateSignatures(string entityType, string entityId, string userId, string ignoreMeaning);

        /// <summary>
        /// Same as the overload above, but also narrows the signatures by a meaning to include.
        /// </summary>
        List<ISignatureSimple> DeactivateSignatures(string entityType, string entityId, string userId, string includeMeaning, string ignoreMeaning);

        /// <summary>
        /// Targets one signature by id, yet still returns a list like the other overloads.
        /// </summary>
        List<ISignatureSimple> DeactivateSignature(string sigId);

        void FailedSignatureAttempt(string entityType, string entityId, string userId);

        List<string> GetFolderStructureNames();

        IFolderStructure GetFolderStructure(string name);
    }
}
