/*
 * Abstract base for ALM entity support: subclasses supply the entity-specific members (fields,
 * posting, deletion, approvals, attachments), and this class adds shared signature, permission and
 * ruleset helpers on top of them. Almost every concrete member reads the protected
 * almSystemSupport field, so a subclass must assign it before they are called. Signing and
 * verification both fill a fresh SignatureEntity through the subclass's FillDBEntity, then pass it
 * to almSystemSupport with a field-exclusion list. That list comes from a ruleset variable whose
 * name depends on EntityType. Dialog events set ruleset variables around a rule run.
 */
using log4net;
using Telsatra.AgiliProve.ALM.API.Helper;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Models.Signature;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
using Telsatra.AgiliProve.Core.API.Interfaces.Models;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Telsatra.AgiliProve.ALM.API.Ruleset
{
	public abstract class AbstractALMSystemEntitySupport : IALMSystemEntitySupport
	{
		private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);

		/// <summary>
		/// Starts null and is never assigned here; the concrete signature, user and ruleset members
		/// below dereference it, so a subclass must set it first.
		/// </summary>
		protected IALMSystemSupport almSystemSupport = null;
		public IALMSystemSupport ALMSystemSupport
		{
			get { return almSystemSupport; }
		}

		public bool DontRunALMDefaultBehavior { get; set; } = false;
		
		/// <summary>
		/// Optional; UpdateFieldUiInformation skips the call when this is null.
		/// </summary>
		public IVirtualFieldSupport VirtualFieldSupport { get; set; }
		public IFolderStructureSupport FolderStructureSupport { get; set; }

		#region Entity properties
		public abstract string EntityType { get; }
		public abstract string Id { get; }
		public abstract string Name { get; }
		#endregion

		#region Entity Methods
		public abstract void ResetRulesetEntity();
		public abstract bool IsFieldVisible(string fieldName);
		public abstract void SetFieldValue(string fieldName, string value);
		public abstract void SetFieldValue(string fieldName, string value, IALMSchemaField schemaField);
		public abstract string GetFieldValue(string fieldName);
		public abstract string GetFieldValue(string fieldName, IALMSchemaField schemaField);
		public abstract string GetEntityId(string subEntityType);
		public abstract bool IsLocked();
		public abstract void PreFieldModifyHook(string fieldName);
		public abstract void Refresh();
		public abstract bool IsEntitySelected();
		public abstract bool IsEntitySelected(string subEntityType);
		public abstract bool FieldCanChange(string fieldName, string newValue);
		public abstract void FieldChange(string fieldName);
		public abstract void New(string subEntityType = null);
		public abstract void MoveTo(string subEntityType = null);
		public abstract bool CanPost(string subEntityType = null);
		public abstract void Post(string subEntityType = null, bool keepLocked = false);
		public abstract void AfterPost(string subEntityType = null);
		public abstract bool CanDelete(string subEntityType = null);
		public abstract void DeleteCurrentEntity(string subEntityType = null);
		public abstract bool CanAddComment(string subEntityType = null);
		public abstract IUIActionResponse DoUIAction(string UIActionName);
		public abstract void DialogBox(string name, bool isOpen);
		public abstract void FillDBEntity(ISignatureEntity entity);
		public abstract string Clone(string entType);
		public abstract void CreateFolderStructure(IFolderStructure folderStructure);
		public abstract void SendEmail(string subject, string comment, string toUsers, string ccUsers, string groups, 
										string addAttachments, bool queue, int maxCount);
        public abstract List<IApproverViewEntityItem> GetApproverList(string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues, int limit, string firstKey, string lastKey, int direction, string uiActionName);
        public abstract List<IApproverViewEntityItem> GetApproverList(List<string> fields, string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues, int perPage, int pageNumber, string uiActionName);
        public abstract int GetApproverListCount(string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues);
        public abstract IOtaField GetOtaFieldDefinition(string fieldName);
		public abstract int GetAttachmentCount(string entityType);
		public abstract string GetAttachmentList(string entityType);
		public abstract int GetDefectCount(string entityType);
		public abstract bool AlmEntityExists(string id);
		/// <summary>
		/// Hook run after an entity is loaded; nothing to do by default.
		/// </summary>
		public virtual void AfterLoad() { }
		#endregion

		#region Signature Methods
		/// <summary>
		/// Snapshots the entity through FillDBEntity, adds the current user, the ALM server time
		/// and the caller's meaning, and passes it to almSystemSupport. The excluded-field list is
		/// read from the variable GetSigExcludeVarName picks; for example, EntityType "Test" reads
		/// TEST_SIG_EXCLUDE. An unknown type throws after FillDBEntity has already run.
		/// </summary>
		public List<ISignatureSimple> DoSignature(string meaning)
		{
			SignatureEntity entity = new SignatureEntity();
			this.FillDBEntity(entity);

			DoSignatureData signatureData = new DoSignatureData()
			{
				EntityType = this.EntityType,
				EntityId = this.Id,
				EntityName = this.Name,
				UserId = this.UserId,
				UserFullName = this.UserFullName,
				Timestamp = almSystemSupport.AlmHelper.ServerTime,
				Meaning = meaning,
				ExcludeFields = almSystemSupport.RulesetContext.GetVariable(GetSigExcludeVarName())
			};
			signatureData.entity = entity;
			return almSystemSupport.DoSignature(signatureData);
		}
		
		/// <summary>
		/// Scopes the deactivation to this entity and the current user, passing only a meaning to
		/// ignore; the next overload also takes a meaning to include.
		/// </summary>
		public List<ISignatureSimple> DeactivateSignatures(string ignoreMeaning)
		{
			return almSystemSupport.DeactivateSignatures(this.EntityType, this.Id, this.UserId, ignoreMeaning);
		}

		public List<ISignatureSimple> DeactivateSignatures(string includeMeaning, string ignoreMeaning)
		{
			return almSystemSupport.DeactivateSignatures(this.EntityType, this.Id, this.UserId, includeMeaning, ignoreMeaning);
		}

		/// <summary>
		/// Works by signature id alone, with no entity or user filter added here.
		/// </summary>
		public List<ISignatureSimple> DeactivateSignature(string sigId)
		{
			return almSystemSupport.DeactivateSignature(sigId);
		}
		
		/// <summary>
		/// HTML_SIG is parsed with bool.TryParse, which ignores case and surrounding whitespace. A
		/// missing or unparsable value leaves sigHtml false, so "TRUE" gives HTML output and "yes"
		/// does not. The project, domain and URL values are passed along so the helper can build
		/// the text for this project.
		/// </summary>
		public string BuildSignatureRepresentation(List<ISignatureSimple> signatureSimples, string separator, string dateTimeFormat)
		{
			bool sigHtml = false;
			bool.TryParse(RulesetContext.GetVariable("HTML_SIG"), out sigHtml);
			return SignatureRepresentationHelper.BuildAlmSignatureRepresentation(signatureSimples, separator, dateTimeFormat, almSystemSupport.CurrentProjectPUID, almSystemSupport.ALM_URL, 
				almSystemSupport.AlmHelper.DomainName, almSystemSupport.AlmHelper.ProjectName, sigHtml);
		}

		/// <summary>
		/// Maps the entity type to its exclusion variable name by exact, case-sensitive match:
		/// "Defect" gives DEFECT_SIG_EXCLUDE, while "defect" or any unlisted type throws
		/// InvalidOperationException. DoSignature and VerifyEntitySignature both call it.
		/// </summary>
		private string GetSigExcludeVarName()
		{
			switch (EntityType)
			{
				case "Req":
					return "REQ_SIG_EXCLUDE";
				case "Component":
					return "BUSCOMP_SIG_EXCLUDE";
				case "Resource":
					return "RES_SIG_EXCLUDE";
				case "Test":
					return "TEST_SIG_EXCLUDE";
				case "TestSet":
					return "TESTSET_SIG_EXCLUDE";
				case "Run":
					return "RUN_SIG_EXCLUDE";
				case "Defect":
					return "DEFECT_SIG_EXCLUDE";
				default:
					throw new InvalidOperationException("Entity type is invalid: " + EntityType);
			}
		}

		/// <summary>
		/// User identity comes from the shared ALM session, not from the entity, so every entity on
		/// the same support object reports the same user.
		/// </summary>
		public string UserId
		{
			get { return almSystemSupport.UserId; }
		}

		public string UserFullName
		{
			get { return almSystemSupport.UserFullName; }
		}

		public IRulesetContext RulesetContext
		{
			get { return almSystemSupport.RulesetContext; }
		}

		/// <summary>
		/// Group membership is checked through the ALM helper for the session user, not through the
		/// ruleset.
		/// </summary>
		public bool IsInGroup(string groupName)
		{
			return almSystemSupport.AlmHelper.IsInGroup(groupName);
		}

		public bool HasPermission(string permissionName)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Adds this entity's type and id, so the check covers only signatures on this entity.
		/// </summary>
		public bool HasSignature(string signingUser, bool active, string ignoreMeaning)
		{
			return almSystemSupport.HasSignature(this.EntityType, this.Id, signingUser, active, ignoreMeaning);
		}

		/// <summary>
		/// Builds the snapshot the same way DoSignature does and passes the same per-type exclusion
		/// variable. It also passes the caller's meanings to exclude and the lastSigOnly flag.
		/// </summary>
		public bool VerifyEntitySignature(bool lastSigOnly, string excludeMeanings)
		{
			SignatureEntity entity = new SignatureEntity();
			this.FillDBEntity(entity);
			return almSystemSupport.VerifyEntitySigHashAgainstALM(this.Id, this.EntityType, lastSigOnly,
				excludeMeanings, almSystemSupport.RulesetContext.GetVariable(GetSigExcludeVarName()), entity);
		}

		public void AddCustomAuditRecord(bool doSystemAudit, string userId, CustomAuditAction action, Object auditData)
		{
			throw new System.NotImplementedException();
		}

		/// <summary>
		/// Reports the failure against this entity and the current user.
		/// </summary>
		public void FailedSignatureAttempt()
		{
			almSystemSupport.FailedSignatureAttempt(this.EntityType, this.Id, this.UserId);
		}
		#endregion

		public string AlmSessionId
		{
			get { return almSystemSupport.AlmHelper.ProjectSessionId; }
		}

		public string ProjectPUID
		{
			get { return almSystemSupport.CurrentProjectPUID; }
		}

		public List<IEntityLifecycleItem> GetAlmLifecycleItems(string entType, string entityId, string approvalStatusColumnName, string rejReasonColumnName)
		{
			return almSystemSupport.AlmHelper.GetAlmLifecycleItems(entType, entityId, approvalStatusColumnName, rejReasonColumnName);
		}

		/// <summary>
		/// The context's plug-in manager is cast to the concrete PlugInManager, so any other
		/// implementation throws InvalidCastException. The extension type found by name needs a
		/// constructor taking the OTA connection and this entity support. It must also implement
		/// IDataExtension. A new instance is created on every call, so no state carries over
		/// between runs.
		/// </summary>
		public object RunDataExtension(string name, Object[] parameters)
		{
			PlugInManager pm = (Ruleset.PlugInManager) almSystemSupport.RulesetContext.PlugInManager;
			Type extType = pm.GetOtaExtensionType(name);
			IDataExtension ext = (IDataExtension) Activator.CreateInstance(extType, almSystemSupport.AlmHelper.otaTDConn, this);
			return ext.RunMethod(parameters);
		}

		/// <summary>
		/// Without VirtualFieldSupport the call does nothing and raises no error.
		/// </summary>
		public void UpdateFieldUiInformation(string orderingFields, string hideFields, string listFields, string reqdFields)
		{
			if (VirtualFieldSupport != null)
			{
				VirtualFieldSupport.UpdateFieldUiInformation(orderingFields, hideFields, listFields, reqdFields);
			}
		}
		
		/// <summary>
		/// Publishes the dialog's state as ruleset variables, then runs rules for the event. If the
		/// given executable support has no verifications and no consequences, the context entity's
		/// "ContextDialog" rules run instead. For example, an empty exSupp for dialog "X" opening
		/// sets DLG:X to "True" and runs ContextDialog.
		/// </summary>
		protected void HandleDialogBox(string name, bool isOpen, IExecutableSupport exSupp)
		{
			// The DLG: variable is Global so the open state stays readable after this call,
			// while the two Current* variables are Local and removed below once the rules have run.
			RulesetContext.SetVariable("DLG:" + name, isOpen.ToString(), RulesetVarType.Global);
			RulesetContext.SetVariable("CurrentDialogName", name, RulesetVarType.Local);
			RulesetContext.SetVariable("CurrentDialogIsOpen", isOpen.ToString(), RulesetVarType.Local);
			if (exSupp.Verifications.Count == 0 && exSupp.Consequences.Count == 0)
			{
				RulesetContext.ContextEntity.GetExecutableSupport("ContextDialog").Execute();
			}
			else
			{
				exSupp.Execute();
			}
			
			RulesetContext.RemoveVariable("CurrentDialogName", RulesetVarType.Local);
			RulesetContext.RemoveVariable("CurrentDialogIsOpen", RulesetVarType.Local);
			
		}
	}
}
