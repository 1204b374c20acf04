/*
 * Makes sure a folder structure has been chosen for the current transaction before the ruleset
 * goes on. Verification reads the folder structure names from the ALM system support and fails
 * with a message when there are none. It returns quietly when the transaction variable named by
 * the selectedFolderStructure parameter already holds one of those names. Otherwise it publishes
 * the names as a comma-joined transaction variable and throws a needs-info response carrying the
 * uiInfo parameter, so the UI can ask for a choice and the ruleset can run again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.Ruleset.Verifications;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications
{
    public class SelectFolderStructureVerification : AbstractVerification
    {
        public const string SHORT_DESC = "Select Folder Structure Verification";
        public const string LONG_DESC = "will Create Transaction Parameter: FolderStructureNames that will have a list of all FolderStructures";
        public const string PARAM_SelectedFolderStructureParam = "selectedFolderStructure";
        public const string PARAM_UIInfo = "uiInfo";

        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            // True only for ALM with the Req, Resource, Component, Test or TestSet entity types.
            // Because Equals is called on system, a null system throws.
            if (system.Equals("ALM"))
            {
                if (rulesetEntityType == "Req" || rulesetEntityType == "Resource" || rulesetEntityType == "Component" || rulesetEntityType == "Test")
                    return true;

                if (rulesetEntityType == "TestSet")
                    return true;
            }

            return false;
        }

        public SelectFolderStructureVerification()
        {
            // This parameter holds the name of a transaction variable, not a folder structure
            // name. Both parameters may be left blank.
            RegisterParam(PARAM_SelectedFolderStructureParam, "", "Selected Folder Structure Param", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
            RegisterParam(PARAM_UIInfo, "", "UI Info", ParamEditorType.DIALOG, ParamBlankAction.IgnoreBlank);
        }

        public override string ToString()
        {
            return SHORT_DESC;
        }

        public override void Verification()
        {
            // The cast assumes ALM system support. Any other support type throws
            // InvalidCastException here.
            List<string> folderStructureNames = ((IALMAgiliProveSupport)RulesetEntity.RulesetContext.SystemSupport).GetFolderStructureNames();
            if (folderStructureNames == null || folderStructureNames.Count == 0)
            {
                throw UIActionResponseException.CreateFailedShowMessage("No Folder Structures", "There are no Folder Structures defined in the system."
                    , "Contact your administrator to setup Folder Structures", "", null);
            }

            string selectedFolderStructureVar = GetParamValue(PARAM_SelectedFolderStructureParam);
            // The stored name must match one of the current names exactly. A stale or misspelled
            // value falls through and the user is asked again.
            if (RulesetEntity.RulesetContext.VariableExists(selectedFolderStructureVar, RulesetVarType.Transaction))
            {
                string fsName = RulesetEntity.RulesetContext.GetVariable(selectedFolderStructureVar, RulesetVarType.Transaction);
                if (folderStructureNames.Contains(fsName))
                    return;

            }


            // Example: names "A" and "B" are stored as "A,B". This is set before the throw below
            // so the prompt can read the list.
            RulesetEntity.RulesetContext.SetVariable("FolderStructureNames"
                , string.Join(",", folderStructureNames.ToArray()), RulesetVarType.Transaction);

            throw UIActionResponseException.CreateNeedsInfoUI(GetParamValue(PARAM_UIInfo)
                , "", "");

        }
    }
}
