/*
 * Defines a ruleset consequence, offered for every ruleset entity type except
 * CONTEXT_RULESET_ENTITY, that writes a signature record into a field of the current entity.
 * PreCommit recomputes a hash from the signer's username, password and meaning, read as
 * Transaction variables, plus the entity's Id. It compares that hash with one stored in a Local
 * variable. A mismatch is logged, written as a custom audit record and raised as a UI failure. A
 * match calls DoSignature, which gets the signature list, renders it as text and stores it in the
 * configured field.
 */
using System;
using System.Reflection;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Interfaces.Models;
using Telsatra.AgiliProve.Core.Ruleset.Consequences;
using System.Collections.Generic;
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using System.Windows.Forms;
using Telsatra.AgiliProve.Core.API;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Consequences {
	/// <summary>
	/// 
	/// Variable Type: NA
	/// </summary>
	[AnalyzeLogging]
	public class SignEntityAddlConsequence : AbstractConsequence {
		private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);
		public const string SHORT_DESC = "Sign Entity Addl";
		public const string LONG_DESC = "Apply signature to currently selected entity.";

		/// <summary>
		/// This separator is placed between successive signatures when the signature list is
		/// rendered into the field text.
		/// </summary>
		public const string SIGNATURE_SEPARATOR = "\r\n------------------------------\r\n";

		public const string PARAM_UsernameParameter = "usernameParameter";
		public const string PARAM_PasswordParameter = "passwordParameter";
		public const string PARAM_MeaningParameter = "meaningParameter";
		public const string PARAM_HashParameter = "hashParameter";
		public const string PARAM_SignatureField = "signatureField";
		public const string PARAM_SignatureMeaning = "signatureMeaning";

		public static bool IsModuleEnabled(string system, string rulesetEntityType) {
			_logger.Trace($"IsModuleEnabled::system({Log4NetExtensions.LogParam(system)})  rulesetEntityType({Log4NetExtensions.LogParam(rulesetEntityType)})");

			// The system argument is not consulted; only this one entity type is excluded.
			if (rulesetEntityType.Equals("CONTEXT_RULESET_ENTITY")) return false;

			return true;
		}

		public SignEntityAddlConsequence()
			: base() {
			_logger.Trace("<constructor>SignEntityAddlConsequence::");
			// The first four parameters hold variable names, not values. Their defaults point at
			// SignatureUsername, SignaturePassword, SignatureMeaning and SigAuthHash.
			RegisterParam(PARAM_UsernameParameter, "SignatureUsername", "Username Parameter", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
			RegisterParam(PARAM_PasswordParameter, "SignaturePassword", "Password Parameter", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
			RegisterParam(PARAM_MeaningParameter, "SignatureMeaning", "Meaning Parameter", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
			RegisterParam(PARAM_HashParameter, "SigAuthHash", "Hash Parameter", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
			RegisterParam(PARAM_SignatureField, "", "Signature Field", ParamEditorType.FIELDLIST, ParamBlankAction.IgnoreBlank);
			RegisterParam(PARAM_SignatureMeaning, "", "Signature Meaning", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
		}

		public override string ToString() {
			_logger.Trace("ToString::");
			return SHORT_DESC;
		}

		public override void PreCommit() {
			_logger.Trace("PreCommit::");

			string verificationHash = "";
			// The expected hash is read with Local scope, whereas ComputeAuthHash reads its inputs
			// with Transaction scope.
			verificationHash = RulesetEntity.RulesetContext.GetVariable(GetParamValue(PARAM_HashParameter), RulesetVarType.Local);

			// Double-Check that the login's hash matches the hash in the ruleset (prevent subterfuge with login form).
			//      This is done because the instance of the signature form is not available for
			//          custom consequences within the login system.

			string signatureHash = ComputeAuthHash();
			bool hashMatches = verificationHash.Equals(signatureHash);
			if (!hashMatches) {
				string msg = "Signature hash doesn't match, this could be a malicious error.";
				_logger.Error(msg);
				var kvList = new Dictionary<string, string>();
				kvList["Message"] = msg;
				kvList["ExpectedHash"] = verificationHash;
				kvList["ActualHash"] = signatureHash;
				// The audit record is keyed by the SystemEntitySupport's UserId and carries both
				// hashes side by side.
				string entityId = RulesetEntity.SystemEntitySupport.UserId;
				RulesetEntity.SystemEntitySupport.AddCustomAuditRecord(false, entityId, CustomAuditAction.Info, kvList);
				// Throwing here keeps DoSignature from running, so the signature field is left
				// unchanged.
				throw UIActionResponseException.CreateFailedShowMessage("Sign Entity Failed", msg);
			}

			DoSignature();
		}

		public override void Commit() {
			// All of the signing work happens in PreCommit, so nothing remains to do at this
			// stage.
			_logger.Trace("Commit::");
			// NoOp
		}

		// ---- // ---- // ---- // ---- // ---- // ---- // ---- // ---- // ---- // ---- // ---- 

		private void DoSignature() {
			_logger.Trace("DoSignature::");

			// Sign Signature Meaning
			string signatureMeaning = GetParamValue(PARAM_SignatureMeaning);
			// The meaning passed here comes straight from the SignatureMeaning parameter, not from
			// the Transaction meaning variable that feeds the hash.
			var signatureList = RulesetEntity.SystemEntitySupport.DoSignature(signatureMeaning);
			string plainText = RulesetEntity.SystemEntitySupport.BuildSignatureRepresentation(signatureList,
							SIGNATURE_SEPARATOR, RulesetEntity.RulesetContext.DTTMFormat);
			string fieldRefName = GetParamValue(PARAM_SignatureField);
			// Whatever the field held before is replaced by the full rendered text.
			RulesetEntity.SetFieldValue(fieldRefName, plainText);
		}

		private string ComputeAuthHash() {
			_logger.Trace("ComputeAuthHash::");

			string username = "";
			string password = "";
			string meaning = "";
			string id = "";
			username = RulesetEntity.RulesetContext.GetVariable(GetParamValue(PARAM_UsernameParameter), RulesetVarType.Transaction);
			password = RulesetEntity.RulesetContext.GetVariable(GetParamValue(PARAM_PasswordParameter), RulesetVarType.Transaction);
			meaning = RulesetEntity.RulesetContext.GetVariable(GetParamValue(PARAM_MeaningParameter), RulesetVarType.Transaction);
			id = RulesetEntity.SystemEntitySupport.Id;

			// The four strings are concatenated with no separator before hashing. For example,
			// username "u", password "p", meaning "m" and Id "7" hash the string "upm7".
			string signatureHash = Core.API.Cryptography.ComputeHash(username + password + meaning + id);
			return signatureHash;
		}

	}
}
