/*
 * Disconnects the current user session during Commit and, by default, then throws a
 * UIActionResponseException that shows the configured name and message. PreCommit does nothing, so
 * the disconnect happens only at the Commit stage.
 */
using System;

using Telsatra.AgiliProve.Core.API.Exceptions;

namespace Telsatra.AgiliProve.Core.Ruleset.Consequences
{
    public class DisconnectUserConsequence : AbstractConsequence
    {
        public const String SHORT_DESC = "Disconnect User";
        public const String LONG_DESC = "Disconnect the current user session.";

        public const String PARAM_ThrowException = "throwException";
        public const String PARAM_ExceptionName = "exceptionName";
        public const String PARAM_ExceptionMessage = "exceptionMessage";


        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            return true;
        }

        public DisconnectUserConsequence()
            : base()
        {
            // Throwing is on by default; the name and message may be blank.
            RegisterParam(PARAM_ThrowException, true.ToString(), "Throw Exception",
                Telsatra.AgiliProve.Core.API.Enums.ParamEditorType.CHECKBOX, Telsatra.AgiliProve.Core.API.Enums.ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_ExceptionName, "User Disconnected", "Exception Name",
                Telsatra.AgiliProve.Core.API.Enums.ParamEditorType.TEXTBOX, Telsatra.AgiliProve.Core.API.Enums.ParamBlankAction.IgnoreBlank);
            RegisterParam(PARAM_ExceptionMessage, "User has been disconnected.", "Exception Message",
                Telsatra.AgiliProve.Core.API.Enums.ParamEditorType.TEXTBOX, Telsatra.AgiliProve.Core.API.Enums.ParamBlankAction.IgnoreBlank);
        }

        public override string ToString()
        {
            return SHORT_DESC;
        }

        public override void PreCommit()
        {

        }

        public override void Commit()
        {
            // The disconnect comes before the optional throw, so the session is disconnected
            // whether or not the exception is raised.
            RulesetEntity.RulesetContext.SystemSupport.DisconnectUser();

            if (GetParamValueBool(PARAM_ThrowException))
            {
                String sExceptionName = GetParamValue(PARAM_ExceptionName);
                String sExceptionMessage = GetParamValue(PARAM_ExceptionMessage);

                // This exception stops the Commit after the disconnect and carries the configured
                // title and text.
                throw UIActionResponseException.CreateFailedShowMessage(sExceptionName, sExceptionMessage);
            }
        }
    }
}
