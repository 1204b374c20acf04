/*
 * Builds a requirement tree at most once per ruleset context and offers it to a dialog.
 * Verification passes field names and the included statuses to an OTA data extension and stores
 * the returned root node as JSON in the global variable rootNode. It then throws a custom-UI
 * response naming the dialog for HPINTEGRATION, while AGILIPROVE is blocked with a configuration
 * message.
 */
using System;
using log4net;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.CustomUI;
using Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.OtaExtensions;
using Telsatra.AgiliProve.ALM.Data.Enums;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.Ruleset.Verifications;
using Newtonsoft.Json;
using System.Collections.Generic;
using Telsatra.AgiliProve.ALM.API.Interfaces;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications
{
	/// <summary>
	/// Builds a requirement tree through an OTA data extension and shows it in a dialog on the HPINTEGRATION
	/// client.
	/// </summary>
	public class DocumentVerifyTreeVerification : AbstractVerification
	{
		private static ILog _logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

		public const string SHORT_DESC = "Document Verify Tree";

		public const string LONG_DESC = "View Children included in the Document";

		public const string PARAM_ApprovalStatusField = "approvalStatusField";

		public const string PARAM_IncludedStatuses = "includeStatuses";

		public static new bool IsModuleEnabled(string system, string rulesetEntityType)
		{
			if (system.Equals("ALM"))
			{
				if (rulesetEntityType.Equals("Req"))
				{
					return true;
				}
			}
			return false;
		}

		public DocumentVerifyTreeVerification()
		{
			RegisterParam(PARAM_ApprovalStatusField, "", "Approval Status Field", ParamEditorType.FIELDLIST, ParamBlankAction.IgnoreBlank);
			RegisterParam(PARAM_IncludedStatuses, "", "Approval Statuses Included", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
		}
		public override string ToString()
		{
			return SHORT_DESC;
		}

		public override void Verification()
		{
			// A global flag, set before any work, makes later calls in the same context return at
			// once.
			if (RulesetEntity.RulesetContext.GetVariable("DocumentVerifyAlreadyShown", RulesetVarType.Global).Equals(true.ToString()))
				return;

			RulesetEntity.RulesetContext.SetVariable("DocumentVerifyAlreadyShown", true.ToString(), RulesetVarType.Global);

			List<string> initInfo = new List<string>();


			// The four entries carry no keys, so their meaning rests on position alone: name
			// field, type id field, the approval status field name resolved from its mapping, and
			// the token-parsed included statuses text.
			initInfo.Add("RQ_REQ_NAME");
			initInfo.Add("RQ_TYPE_ID");
			initInfo.Add(RulesetEntity.GetFieldName(GetParamValue(PARAM_ApprovalStatusField)));
			initInfo.Add(RulesetEntity.ParseTokens(GetParamValue(PARAM_IncludedStatuses)));

			IALMSystemEntitySupport almSupport = RulesetEntity.SystemEntitySupport as IALMSystemEntitySupport;

			// The extension is named by a string literal, so a rename of that class is not picked
			// up here; its result must be a DocumentVerifyNode or the cast throws.
			DocumentVerifyNode rootNode = (DocumentVerifyNode)almSupport.RunDataExtension(
				"Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.OtaExtensions.DocVerifyTreeOtaExtension", initInfo.ToArray());

			// Serialized before the client check, so rootNode is set even when AGILIPROVE is then
			// blocked.
			RulesetEntity.RulesetContext.SetVariable("rootNode", JsonConvert.SerializeObject(rootNode), RulesetVarType.Global);

			string typeName = "";

			switch (((IALMAgiliProveSupport)RulesetEntity.RulesetContext.SystemSupport).ClientType)
			{
				case ALMClientType.HPINTEGRATION:
					typeName = typeof(DlgDocumentVerifyTree).AssemblyQualifiedName;
					break;
				case ALMClientType.AGILIPROVE:
					throw Core.API.Exceptions.UIActionResponseException.CreateFailedShowMessage("Operation Prevented",
						"There is an issue with the system Configuration",
						"Please contact your administration with the details on how you got here", "", null);
			}

			throw Core.API.Exceptions.UIActionResponseException.CreateCustomUI(typeName);
		}
	}
}
