/*
 * Looks up a named folder structure through the ALM system support and creates it under the
 * ruleset's current entity. The parameter names a Transaction ruleset variable whose value is the
 * structure's name, so PreCommit and Commit each resolve it the same way. PreCommit only checks
 * that the structure exists and fails early with a user-facing message when it does not. Commit
 * repeats the lookup and then asks the entity support to create the structure. IsModuleEnabled
 * limits the consequence to requirement, component, resource, test and test set entities.
 */
using System.Windows.Forms;
using System.Reflection;
using log4net;
using Telsatra.AgiliProve.ALM.API.Const;
using Telsatra.AgiliProve.ALM.API.Ruleset.Consequences.CustomUI;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using Telsatra.AgiliProve.Core.API.Models;
using Telsatra.AgiliProve.Core.Ruleset.Consequences;
using Newtonsoft.Json;
using Telsatra.AgiliProve.ALM.API.Interfaces;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Consequences
{
    public class CreateFolderStructureConsequence : AbstractConsequence
    {
        public const string SHORT_DESC = "Create Folder Structure";
        static ILog _logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
        public const string LONG_DESC = "Create the specified folder structure under the selected entity.";

        public const string PARAM_FolderStructureName = "folderStructureName";

        #region "Static section"
        /// <summary>
        /// The system argument is ignored; the answer depends only on the entity type matching one
        /// of five RulesetEntityType values, so for example Run or Defect returns false.
        /// </summary>
        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            return ((rulesetEntityType == RulesetEntityType.Req) ||
                    (rulesetEntityType == RulesetEntityType.Component) ||
                    (rulesetEntityType == RulesetEntityType.Resource) ||
                    (rulesetEntityType == RulesetEntityType.Test) ||
                    (rulesetEntityType == RulesetEntityType.TestSet));
        }
        #endregion

        public CreateFolderStructureConsequence()
        {
            // Registered blank and marked ErrorOnBlank, so the ruleset must supply the name of the
            // variable that holds the structure name.
            RegisterParam(PARAM_FolderStructureName, "", "Folder Structure Name", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);
        }
        public override string ToString()
        {
            // This should return a string that is used to represent this node in the tree.
            return SHORT_DESC;
        }
        public override void PreCommit()
        {
            // The parameter holds the name of a Transaction ruleset variable, and the folder structure
            // name is that variable's value.
            string folderStructureName = RulesetEntity.RulesetContext.GetVariable(GetParamValue(PARAM_FolderStructureName), RulesetVarType.Transaction);
            // Both casts assume the context's system support implements IALMAgiliProveSupport; any
            // other support type makes the cast throw InvalidCastException.
            IFolderStructure folderStructure = ((IALMAgiliProveSupport)RulesetEntity.RulesetContext.SystemSupport).GetFolderStructure(folderStructureName);
            if (folderStructure == null)
            {
                // The exception is logged before being thrown, so the unresolved name is recorded
                // even when the caller only shows the message.
                UIActionResponseException ex = UIActionResponseException.CreateFailedShowMessage("Specified Folder Structure Not Found", $"Unable to retrieve folder structure '{folderStructureName}'.");
                _logger.Error(ex.Message, ex);
                throw ex;
            }
        }
        public override void Commit()
        {
            // Perform the logic for this rule when the status change has been committed.
            string folderStructureName = RulesetEntity.RulesetContext.GetVariable(GetParamValue(PARAM_FolderStructureName), RulesetVarType.Transaction);
            // The lookup runs again rather than reusing PreCommit's result, so the variable's
            // value at commit time decides which structure is created.
            IFolderStructure folderStructure = ((IALMAgiliProveSupport)RulesetEntity.RulesetContext.SystemSupport).GetFolderStructure(folderStructureName);
            if (folderStructure == null)
            {
                UIActionResponseException ex = UIActionResponseException.CreateFailedShowMessage("Specified Folder Structure Not Found", $"Unable to retrieve folder structure '{folderStructureName}'."); ;
                _logger.Error(ex.Message, ex);
                throw ex;
            }
            ((IALMSystemEntitySupport)RulesetEntity.SystemEntitySupport).CreateFolderStructure(folderStructure);
        }
    }
}
