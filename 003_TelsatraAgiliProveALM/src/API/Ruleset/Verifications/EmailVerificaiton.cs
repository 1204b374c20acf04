/*
 * Asks the client, once per local ruleset context, to show the email dialog. It hands the dialog
 * the names of five variables to use for To and CC users, subject, comments and attachments. The
 * request is thrown as a UIActionResponseException rather than returned. A local flag is set
 * before the throw, so later runs in the same context return at once, and the AGILIPROVE client
 * type gets a failure message instead of the dialog.
 */
using System;
using System.Collections.Generic;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.Ruleset.Verifications;
using Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.CustomUI;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.Ruleset;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.Data.Enums;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications
{
    public class EmailVerificaiton : AbstractVerification
    {
        public const string SHORT_DESC = "Email Dialog";
        public const string LONG_DESC = "Allows collection of Email information";

        public const string PARAM_ToUsersSV = "toUsersSV";
        public const string PARAM_ccUsersSV = "ccUsersSV";
        public const string PARAM_SubjectSV = "SubjectSV";
        public const string PARAM_CommentsSV = "CommentsSV";
        public const string PARAM_AttachmentsSV = "AttachmentsSV";

        /// <summary>
        /// Enabled only when system equals "ALM" exactly, compared case-sensitively; the entity
        /// type is not consulted.
        /// </summary>
        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            if (system.Equals("ALM"))
            {
                return true;
            }
            return false;
        }

        public EmailVerificaiton()
            : base()
        {
            // Each default is a variable name, not an email value; for example, the To list goes
            // into "EmailToUsers" unless changed. A blank entry raises a warning.
            base.RegisterParam(PARAM_ToUsersSV, "EmailToUsers", "Email To Users Variable Name:", ParamEditorType.TEXTBOX, ParamBlankAction.WarnOnBlank);
            base.RegisterParam(PARAM_ccUsersSV, "EmailCcUsers", "Email CC Users Variable Name:", ParamEditorType.TEXTBOX, ParamBlankAction.WarnOnBlank);
            base.RegisterParam(PARAM_SubjectSV, "EmailSubject", "Email Subject Variable Name:", ParamEditorType.TEXTBOX, ParamBlankAction.WarnOnBlank);
            base.RegisterParam(PARAM_CommentsSV, "EmailComments", "Email Comments Variable Name:", ParamEditorType.TEXTBOX, ParamBlankAction.WarnOnBlank);
            base.RegisterParam(PARAM_AttachmentsSV, "EmailAttachments", "Email Attachments Variable Name:", ParamEditorType.TEXTBOX, ParamBlankAction.WarnOnBlank);

        }

        public override string ToString()
        {
            return SHORT_DESC;
        }

        public override void Verification()
        {
            // Compares with "True" case-sensitively, so only that exact text skips the dialog.
            if (RulesetEntity.RulesetContext.GetVariable("EmailInfoSelectionShown", RulesetVarType.Local).Equals(Boolean.TrueString))
                return;

            // Set before the throw below, since nothing after the throw runs.
            RulesetEntity.RulesetContext.SetVariable("EmailInfoSelectionShown", Boolean.TrueString, RulesetVarType.Local);

            // KEEP track of this variable so that it is only shown once when there are several test steps

            string dialogClazz = "";

            // The cast requires the system support to implement IALMAgiliProveSupport; otherwise
            // it throws InvalidCastException.
            switch (((IALMAgiliProveSupport)RulesetEntity.RulesetContext.SystemSupport).ClientType)
            {
                case ALMClientType.HPINTEGRATION:
                    dialogClazz = typeof(DlgEmail).AssemblyQualifiedName;
                    break;
                case ALMClientType.AGILIPROVE:
                    // Throwing here ends the verification with a message for the user instead of a
                    // dialog.
                    throw UIActionResponseException.CreateFailedShowMessage("Operation Prevented", "There is an issue with the system Configuration", "Please contact your administration with the details on how you got here");
            }

            // The assembly-qualified type name lets the client locate and load the dialog type.
            UIActionResponseException ce = UIActionResponseException.CreateCustomUI(dialogClazz);

            // Keys are the PARAM_ constants, and values are the configured variable names, passed
            // unchanged.
            ce.UIActionResponse.Parameters = new Dictionary<string, string>();
            ce.UIActionResponse.Parameters.Add(PARAM_ToUsersSV, GetParamValue(PARAM_ToUsersSV));
            ce.UIActionResponse.Parameters.Add(PARAM_ccUsersSV, GetParamValue(PARAM_ccUsersSV));
            ce.UIActionResponse.Parameters.Add(PARAM_SubjectSV, GetParamValue(PARAM_SubjectSV));
            ce.UIActionResponse.Parameters.Add(PARAM_CommentsSV, GetParamValue(PARAM_CommentsSV));
            ce.UIActionResponse.Parameters.Add(PARAM_AttachmentsSV, GetParamValue(PARAM_AttachmentsSV));
            // The throw is how the dialog request reaches the caller; Verification never returns
            // normally past this point.
            throw ce;

        }

    }
}
