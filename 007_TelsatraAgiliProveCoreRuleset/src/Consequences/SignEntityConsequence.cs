/*
 * Applies a signature to the selected entity only after checking that the credentials gathered for
 * it match a hash stored earlier in the ruleset context. PreCommit computes a hash from three
 * transaction variables and the support object's Id and compares it with a local variable. On a
 * mismatch it writes a warning audit record and throws a UI failure before any signature is made.
 * On a match it signs during PreCommit, keeps the first signature's Id in _sigId and writes a text
 * form of the signatures into the chosen field. Rollback uses that Id to deactivate the signature.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Telsatra.Analyzer.Log;
using log4net;
using Telsatra.AgiliProve.Core.API;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;

namespace Telsatra.AgiliProve.Core.Ruleset.Consequences {
    [AnalyzeLogging]
    public class SignEntityConsequence : AbstractConsequence {
        public const string SHORT_DESC = "Sign Entity";
        public const string LONG_DESC = "Apply signature to currently selected entity.";
        /// <summary>
        /// Placed between signatures when BuildSignatureRepresentation joins several of them into
        /// the field text.
        /// </summary>
        public const string SIGNATURE_SEPARATOR = "\r\n------------------------------\r\n";

        public const string PARAM_UsernameParameter = "usernameParameter";
        public const string PARAM_PasswordParameter = "passwordParameter";
        public const string PARAM_MeaningParameter = "meaningParameter";
        public const string PARAM_HashParameter = "hashParameter";
        public const string PARAM_SignatureField = "signatureField";

        /// <summary>
        /// Id of the first signature made by DoSignature. It is null until then and is read by
        /// Rollback.
        /// </summary>
        private string _sigId;

        /// <summary>
        /// Static logger named after the declaring type's full name, found by reflection inside the
        /// static initializer.
        /// </summary>
        private static ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);

        public static bool IsModuleEnabled(string system, string rulesetEntityType) {
            _logger.Trace("IsModuleEnabled::system(" + system.LogParam() + ")  rulesetEntityType(" +
                          rulesetEntityType.LogParam() + ")");
            if (rulesetEntityType.Equals("CONTEXT_RULESET_ENTITY"))
                return false;

            return true;
        }

        public SignEntityConsequence() {
            _logger.Trace("<constructor>SignEntityConsequence::");
            // The first four parameters hold variable names, not values; the defaults are the
            // names under which the variables are looked up.
            RegisterParam(PARAM_UsernameParameter, @"SignatureUsername", @"Username Parameter", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_PasswordParameter, @"SignaturePassword", @"Password Parameter", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_MeaningParameter, @"SignatureMeaning", @"Meaning Parameter", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_HashParameter, @"SigAuthHash", @"Hash Parameter", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_SignatureField, @"", @"Signature Field", ParamEditorType.FIELDLIST, ParamBlankAction.ErrorOnBlank);
        }

        public override string ToString() {
            _logger.Trace("ToString::");

            return SHORT_DESC;
        }

        public override void PreCommit() {
            _logger.Trace("PreCommit::");

            // Verify the hash of the parameters
            string verificationHash = "";
            // The expected hash is read from Local scope, while the values it is checked against
            // are read from Transaction scope in ComputeAuthHash.
            verificationHash = RulesetEntity.RulesetContext.GetVariable(GetParamValue(PARAM_HashParameter), RulesetVarType.Local);
            string signatureHash = ComputeAuthHash();
            if (!verificationHash.Equals(signatureHash)) {
                const string messageNoHashMatch = "Signature hash doesn't match, this could be a malicious error.";
                _logger.ErrorFormat(messageNoHashMatch + " verificationHash({0})  signatureHash({1})", verificationHash, signatureHash);

                var data = new Dictionary<string, string>();
                data["Message"] = messageNoHashMatch;
                data["ExpectedHash"] = verificationHash;
                data["ActualHash"] = signatureHash;
                var userId = RulesetEntity.SystemEntitySupport.UserId;
                RulesetEntity.SystemEntitySupport.AddCustomAuditRecord(false, userId, CustomAuditAction.Warning, data);
                // Throwing here ends PreCommit before DoSignature runs, so no signature exists and
                // _sigId stays unset.
                throw UIActionResponseException.CreateFailedShowMessage("Sign Entity Failed", messageNoHashMatch, "", "");
            }

            // Do the signature
            DoSignature();
        }

        public override void Commit() {
            _logger.Trace("Commit::");
        }

        public override void Rollback() {
            _logger.Trace("Rollback::");
            RulesetEntity.SystemEntitySupport.DeactivateSignature(_sigId);
        }

        private void DoSignature() {
            _logger.Trace("DoSignature::");
            var meaning = RulesetEntity.RulesetContext.GetVariable(GetParamValue(PARAM_MeaningParameter), RulesetVarType.Transaction, "");
            var sigs = RulesetEntity.SystemEntitySupport.DoSignature(meaning);
            try {
                // The Id is stored before anything else can fail, so the catch below can
                // deactivate the signature even if building or writing the field text throws.
                _sigId = sigs[0].Id;

                var sigRep = RulesetEntity.SystemEntitySupport.BuildSignatureRepresentation(sigs, SIGNATURE_SEPARATOR, RulesetEntity.RulesetContext.DTTMFormat);

                var sigField = GetParamValue(PARAM_SignatureField);
                RulesetEntity.SetFieldValue(sigField, sigRep);
            }
            catch (Exception) {
                // May have signed without error but may not have completed code all the way
                if (_sigId != null)
                    Rollback();
                // A bare throw rethrows the original exception with its stack trace after the
                // rollback.
                throw;
            }
        }

        private string ComputeAuthHash() {
            _logger.Trace("ComputeAuthHash::");
            var username = "";
            var password = "";
            var meaning = "";
            var loginId = "";

            // Get variables
            username = RulesetEntity.RulesetContext.GetVariable(GetParamValue(PARAM_UsernameParameter), RulesetVarType.Transaction);
            password = RulesetEntity.RulesetContext.GetVariable(GetParamValue(PARAM_PasswordParameter), RulesetVarType.Transaction);
            meaning = RulesetEntity.RulesetContext.GetVariable(GetParamValue(PARAM_MeaningParameter), RulesetVarType.Transaction);

            loginId = RulesetEntity.SystemEntitySupport.Id;

            // The four strings are joined with no separator; for example "u", "p", "m" and "42"
            // give the hash input "upm42".
            return Cryptography.ComputeHash(username + password + meaning + loginId);
        }
    }
}
