/*
 * Stops an operation on a test folder depending on whether the folder has contents. Verification
 * first requires the selected test entity to be a folder and fails otherwise. It then compares
 * FolderHasContents with the failIfItemsExist parameter and throws a failed-message response when
 * they match, expanding tokens in the configured message and details. With the default True it
 * blocks non-empty folders, and set to False it blocks empty ones.
 */
using System;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.Ruleset.Verifications;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications
{
    public class TestFolderIsEmptyVerification : AbstractVerification
    {
        public const string SHORT_DESC = "Test Folder Empty";
        public const string LONG_DESC = "Verifys that no Tests Exist in folder";

        public const string PARAM_FailIfItemsExist = "failIfItemsExist";
        public const string PARAM_ErrorMessage = "errorMessage";
        public const string PARAM_ErrorDetails = "errorDetails";

        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            if(system.Equals("ALM"))
            {
                if (rulesetEntityType.Equals("Test"))
                {
                    return true;
                }
            }
            return false;
        }

        public TestFolderIsEmptyVerification()
        {
            RegisterParam(PARAM_FailIfItemsExist, true.ToString(), "Fail If Tests Exist", ParamEditorType.COMBOBOX, ParamBlankAction.IgnoreBlank);
            RegisterParam(PARAM_ErrorMessage, "", "Error Message", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
            // Details reject a blank value, while the message may be blank.
            RegisterParam(PARAM_ErrorDetails, "", "Error Details", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);
        }

        public override string ToString()
        {
            // The configured error message is part of the text, so several of these steps can be
            // told apart in a list.
            return "Test Folder Empty - " + GetParamValue(PARAM_ErrorMessage);
        }

        public override void Verification()
        {
            // The cast assumes test entity support, which matches IsModuleEnabled allowing only
            // Test on ALM.
            ITestSystemEntitySupport testSS = (ITestSystemEntitySupport)RulesetEntity.SystemEntitySupport;

            if(!testSS.IsFolder())
            {
                throw UIActionResponseException.CreateFailedShowMessage("Operation Prevented", "Folder was not Selected", "", "", null);
            }

            bool hasTestItems = testSS.FolderHasContents();
            bool failWhenTestsExist = this.GetParamValueBool(PARAM_FailIfItemsExist);

            // Example: if failIfItemsExist is True and the folder holds tests, both values are
            // true and the operation fails. If it is False and the folder is empty, both are false
            // and it also fails.
            if(hasTestItems == failWhenTestsExist)
            {
                throw UIActionResponseException.CreateFailedShowMessage("Operation Prevented", 
                    RulesetEntity.ParseTokens(GetParamValue(PARAM_ErrorMessage)), RulesetEntity.ParseTokens(GetParamValue(PARAM_ErrorDetails)), "", null);
            }
        }
    }
}
