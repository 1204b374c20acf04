/*
 * Runs an electronic-signature check in stages. It first has the entity verify earlier signature
 * hashes and fails with the configured message if that check fails. It then authenticates the
 * username and password held in transaction variables, decoding the password when it starts with a
 * marker character, and counts failures in a global variable. HTML_Data is stored next. On failed
 * authentication it blanks the password variable and throws a needs-info UI response whose error
 * text comes from the per-thread authErrorMessage, which VerifyAuthentication sets. On success it
 * stores a hash of the username, password, meaning and entity id in a local variable.
 */
using log4net;
using Telsatra.AgiliProve.Core.API;
using Telsatra.AgiliProve.Core.API.Attributes;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Extensions;
using System;
using System.Reflection;

namespace Telsatra.AgiliProve.Core.Ruleset.Verifications
{
	public class SignatureVerification : AbstractVerification
	{
		public const string SHORT_DESC = "Signature Verification";
		public const string LONG_DESC = "Check that Signature is valid";

		public const string PARAM_HtmlData = "htmlData";
		public const string PARAM_UsernameParameter = "usernameParameter";
		public const string PARAM_PasswordParameter = "passwordParameter";
		public const string PARAM_MeaningParameter = "meaningParameter";
		public const string PARAM_HashParameter = "hashParameter";
		public const string PARAM_UIInfo = "uiInfo";
		public const string PARAM_TokenReplace = "tokenReplace";
		public const string PARAM_FailedSigVariable = "failedSigVariable";
		public const string PARAM_SigHashLastOnly = "sigHashLastOnly";
		public const string PARAM_ExcludeMeanings = "excludeMeanings";
		public const string PARAM_SigHashFailedMessage = "sigHashFailedMessage";

		public const string AUTH_NO_CREDENTIALS = "No credentials provided.";
		public const string AUTH_NO_MEANING = "No meaning was selected.";
		public const string AUTH_INVALID_CREDENTIALS = "Invalid credentials provided.";
		public const string AUTH_BLANK_ITEM = "Username and Password are required.";

		public static bool IsModuleEnabled(string system, string rulesetEntityType)
		{
			if (rulesetEntityType.Equals("CONTEXT_RULESET_ENTITY"))
			{
				return false;
			}
			else
			{
				return true;
			}
		}

		/// <summary>
		/// With ThreadStatic, each thread has its own copy, and the initializer is applied on only
		/// one thread. VerifyAuthentication assigns the field before Verification reads it, so
		/// within one call the read always sees that call's value.
		/// </summary>
		[ThreadStatic]
		private static String authErrorMessage = "";

		/// <summary>
		/// The logger is named after the declaring type's full name.
		/// </summary>
		private static ILog _logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

		public SignatureVerification() : base()
		{
			RegisterParam(PARAM_HtmlData, "", "HTML Data");
			// These defaults are the names of the transaction variables that hold the signer's
			// input. The values themselves are not stored here.
			RegisterParam(PARAM_UsernameParameter, "SignatureUsername", "Username Parameter");
			RegisterParam(PARAM_PasswordParameter, "SignaturePassword", "Password Parameter");
			RegisterParam(PARAM_MeaningParameter, "SignatureMeaning", "Meaning Parameter");
			RegisterParam(PARAM_HashParameter, "SigAuthHash", "Hash Parameter");
			RegisterParam(PARAM_UIInfo, "", "UI Info", ParamEditorType.DIALOG);
			// Booleans are stored as strings such as "False" and read back through
			// GetParamValueBool.
			RegisterParam(PARAM_TokenReplace, false.ToString(), "Token Replace UI Info", ParamEditorType.CHECKBOX, ParamBlankAction.ErrorOnBlank);
			// The value is the name of the global variable that holds the failed-attempt count.
			RegisterParam(PARAM_FailedSigVariable, "FailedSigAttempts", "Failed Sig Variable");
			RegisterParam(PARAM_SigHashLastOnly, true.ToString(), "Sig Hash Last Only", ParamEditorType.CHECKBOX);
			RegisterParam(PARAM_ExcludeMeanings, "", "Exclude Meanings");
			RegisterParam(PARAM_SigHashFailedMessage, "Signature hash of previous signature does not match current entity.", "Sig Hash Failed Message");
		}

		public override String ToString()
		{
			return SHORT_DESC;
		}

		public override void Verification()
		{
			// check that previous signatures were not altered
			if (!RulesetEntity.VerifySignature(GetParamValueBool(PARAM_SigHashLastOnly), GetParamValue(PARAM_ExcludeMeanings)))
			{
				// This failure uses the configured message directly, without token parsing.
				throw UIActionResponseException.CreateFailedShowMessage("Previous Signature Hash Invalid", GetParamValue(PARAM_SigHashFailedMessage), "", "", null);
			}

			// Check for authentication
			bool isAuthenticated = VerifyAuthentication();

			// Set Global Variable
			RulesetEntity.RulesetContext.SetVariable("HTML_Data", RulesetEntity.ParseTokens(GetParamValue(PARAM_HtmlData)), RulesetVarType.Transaction);

			// If not valid authentication, require signature UI
			if (!isAuthenticated)
			{
				// Decode appropriate error message
				string ErrorMessage = "";
				// Both texts stay empty for AUTH_NO_CREDENTIALS and AUTH_NO_MEANING, so the UI is
				// requested without an error.
				string ErrorDetails = "";
				// The message is compared with the constants it was set from, so changing a
				// constant's text keeps the mapping intact.
				if (authErrorMessage.Equals(AUTH_INVALID_CREDENTIALS))
				{
					ErrorMessage = authErrorMessage;
					ErrorDetails = "Authentication failed with the provided signature credentials.";
				}
				else if (authErrorMessage.Equals(AUTH_BLANK_ITEM))
				{
					ErrorMessage = authErrorMessage;
					// This covers a blank username as well, because AUTH_BLANK_ITEM is set when
					// either field is empty.
					ErrorDetails = "Authentication failed because AgiliProve does not support blank passwords.";
				}

				// clear out any password from before
				RulesetEntity.RulesetContext.SetVariable(GetParamValue(PARAM_PasswordParameter), "", RulesetVarType.Transaction);

				// get whether to token replace
				bool tokenReplace = GetParamValueBool(PARAM_TokenReplace);

				// Request UI
				throw UIActionResponseException.CreateNeedsInfoUI(GetParamUIValue(PARAM_UIInfo, tokenReplace), ErrorMessage, ErrorDetails);
			}

			// Compute Auth Hash
			string authHash = ComputeAuthHash();

			// Set Local Variable
			RulesetEntity.RulesetContext.SetVariable(GetParamValue(PARAM_HashParameter), authHash, RulesetVarType.Local);
		}

		/// <summary>
		/// Reads the username, password and meaning from transaction variables and appends the
		/// entity Id. It joins them in that order with no separator and hashes the result with
		/// Cryptography.ComputeHash. The password is read from the variable as stored.
		/// </summary>
		private String ComputeAuthHash()
		{
			string sUsername = "";
			string sPassword = "";
			string sMeaning = "";
			string sId = "";

			sUsername = RulesetEntity.RulesetContext.GetVariable(GetParamValue(PARAM_UsernameParameter), RulesetVarType.Transaction);
			sPassword = RulesetEntity.RulesetContext.GetVariable(GetParamValue(PARAM_PasswordParameter), RulesetVarType.Transaction);
			sMeaning = RulesetEntity.RulesetContext.GetVariable(GetParamValue(PARAM_MeaningParameter), RulesetVarType.Transaction);
			sId = RulesetEntity.SystemEntitySupport.Id;
						
			return Cryptography.ComputeHash(sUsername + sPassword + sMeaning + sId);
		}

		/// <summary>
		/// Returns true only when the username, password and meaning are all non-empty and the
		/// system accepts the credentials. On every false return it sets authErrorMessage.
		/// </summary>
		private bool VerifyAuthentication()
		{
			// Get Username and Password
			string sUsername = RulesetEntity.RulesetContext.GetVariable(GetParamValue(PARAM_UsernameParameter), RulesetVarType.Transaction);
			// Both values must be non-null, because Length is read from them below.
			string sPassword = RulesetEntity.RulesetContext.GetVariable(GetParamValue(PARAM_PasswordParameter), RulesetVarType.Transaction);

			// If password has encoded value at the front, decode				
			if (sPassword.Length > 0 && sPassword.Substring(0, 1).Equals(((char)1).ToString()))
			{
				// A leading char 1 marks an encoded password. The marker is removed before
				// SimpleDecode. A leading char 2 selects SimpleDecodeExtHex instead. Any other
				// value is used as is.
				sPassword = sPassword.Substring(1).SimpleDecode("SimpleEncode");
			}
			else if (sPassword.Length > 0 && sPassword.Substring(0, 1).Equals(((char)2).ToString()))
			{
				sPassword = sPassword.Substring(1).SimpleDecodeExtHex("SimpleEncode");
			}

			// Get Selected Meaning
			string sMeaning = RulesetEntity.RulesetContext.GetVariable(GetParamValue(PARAM_MeaningParameter), RulesetVarType.Transaction);

			// Clearing the message stops text from an earlier call on this thread from being
			// reused.
			authErrorMessage = "";

			// Both fields empty gives AUTH_NO_CREDENTIALS. Only one empty, e.g. username "jo" with
			// password "", gives AUTH_BLANK_ITEM.
			if (sUsername.Length == 0 && sPassword.Length == 0)
			{
				authErrorMessage = AUTH_NO_CREDENTIALS;
				return false;
			}
			else if (sUsername.Length == 0 || sPassword.Length == 0)
			{
				authErrorMessage = AUTH_BLANK_ITEM;
				return false;
			}

			// Return False if no meaning selected
			if (sMeaning.Length == 0)
			{
				// Meaning is checked only after the credentials are present, so missing
				// credentials take precedence. None of these early returns counts as a failed
				// attempt.
				authErrorMessage = AUTH_NO_MEANING;
				return false;
			}

			// Authenticate the user
			if (RulesetEntity.RulesetContext.SystemSupport.VerifyAuthentication(sUsername, sPassword))
			{
				// reset the failed attempt count
				string failedSigParam = GetParamValue(PARAM_FailedSigVariable);
				// A success resets the global counter to "0".
				RulesetEntity.RulesetContext.SetVariable(failedSigParam, "0", API.Enums.RulesetVarType.Global);

				// Return True
				return true;
			}
			else
			{
				// increment the failed attempt count
				IncrementFailedSigAttempts();

				// Return False
				authErrorMessage = AUTH_INVALID_CREDENTIALS;
				// The counter is incremented before the message is set. Either way this path
				// returns false.
				return false;
			}
		}

		/// <summary>
		/// Reads the global counter, defaulting to "0", then adds one, writes it back and notifies
		/// the system entity of the failure.
		/// </summary>
		private void IncrementFailedSigAttempts()
		{
			// get any existing count
			string failedSigParam = GetParamValue(PARAM_FailedSigVariable);
			string existingValue = RulesetEntity.RulesetContext.GetVariable(failedSigParam, API.Enums.RulesetVarType.Global, "0");

			// iterate the counter
			int fsa = 0;
			// If parsing fails, fsa becomes 0, so a non-numeric stored value restarts the count at
			// 1. A stored "2" becomes "3".
			int.TryParse(existingValue, out fsa);
			fsa++;

			// set the counter
			RulesetEntity.RulesetContext.SetVariable(failedSigParam, fsa.ToString(), API.Enums.RulesetVarType.Global);

			// notify the system of the failed attempt
			RulesetEntity.SystemEntitySupport.FailedSignatureAttempt();
		}		
	}
}
