/*
 * Host-side view of the entity a ruleset works on. It covers the current user, the ruleset
 * context, entity type, id and name, field access and change checks, record operations, UI
 * actions, audit records and signatures. Record operations take an optional subEntityType that
 * defaults to null. Pairs such as CanPost and Post, or CanDelete and DeleteCurrentEntity, let a
 * caller test a step before taking it.
 */
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces.Models;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using System.Collections.Generic;

namespace Telsatra.AgiliProve.Core.API.Interfaces.System
{
    public interface ISystemEntitySupport
    {
        string UserId { get; }
        string UserFullName { get; }

        IRulesetContext RulesetContext { get; }
        string EntityType { get; }

        bool IsInGroup(string groupName);
        bool HasPermission(string permissionName);
        bool HasSignature(string signingUser, bool active, string ignoreMeaning);
        void AddCustomAuditRecord(bool doSystemAudit, string userId, CustomAuditAction action, object auditData);
        string Id { get; }
        string Name { get; }
        bool IsFieldVisible(string fieldName);
        void SetFieldValue(string fieldName, string value);
        string GetFieldValue(string fieldName);
        bool IsLocked();
        void PreFieldModifyHook(string fieldName);
        void Refresh();
        bool IsEntitySelected();
        bool IsEntitySelected(string subEntityType);
        /// <summary>
        /// FieldCanChange takes the proposed value, while FieldChange takes only the field name.
        /// </summary>
        bool FieldCanChange(string fieldName, string newValue);
        void FieldChange(string fieldName);
        void New(string subEntityType = null);
        void MoveTo(string subEntityType = null);
        bool CanPost(string subEntityType = null);
        /// <summary>
        /// keepLocked defaults to false, like subEntityType defaults to null.
        /// </summary>
        void Post(string subEntityType = null, bool keepLocked = false);
        void AfterPost(string subEntityType = null);
        bool CanDelete(string subEntityType = null);
        void DeleteCurrentEntity(string subEntityType = null);
        bool CanAddComment(string subEntityType = null);
        IUIActionResponse DoUIAction(string UIActionName);

        List<ISignatureSimple> DoSignature(string meaning);
        List<ISignatureSimple> DeactivateSignatures(string ignoreMeaning);
        /// <summary>
        /// The plural overloads select signatures by meaning, while DeactivateSignature takes a
        /// single signature id.
        /// </summary>
        List<ISignatureSimple> DeactivateSignatures(string includeMeaning, string ignoreMeaning);
        List<ISignatureSimple> DeactivateSignature(string sigId);

        /// <summary>
        /// Builds one string from the given signatures, using the separator and dateTimeFormat
        /// passed in.
        /// </summary>
        string BuildSignatureRepresentation(List<ISignatureSimple> signatureSimples, string separator, string dateTimeFormat);

        bool VerifyEntitySignature(bool lastSigOnly, string excludeMeanings);
        void FailedSignatureAttempt();
    }
}
