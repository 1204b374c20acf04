using Telsatra.AgiliProve.Core.API.Interfaces.Models;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.Listeners;
using Telsatra.AgiliProve.Core.API.Models;
using System;
using System.Windows.Forms;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;

namespace Telsatra.AgiliProve.Core.Ruleset.Consequences
{
    /// <summary>
    /// Rule action that queues a message for display to the user after processing; it never changes
    /// the record itself.
    /// </summary>
    class AddPostProcessingMessageConsequence : AbstractConsequence
    {
        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            // Always enabled, so this action is offered for every system and entity type,
            // including the context entity.
            return true;
        }

        #region AddPostProcessingMessageConsequence Stuff

        //Short Description 
        public const string SHORT_DESC = "Add Post Processing Message";

        //User Manual Description
        public const string LONG_DESC = "Add a Post Processing Message to be displayed to the user";

        //Parameters
        public const string PARAM_Name = "name";
        public const string PARAM_Description = "description";
        public const string PARAM_Category = "category";

        public AddPostProcessingMessageConsequence()
        {
            // All three params default to blank, and a blank value is accepted as "no value"
            // rather than failing validation.
            RegisterParam(PARAM_Name, "", "Name", Telsatra.AgiliProve.Core.API.Enums.ParamEditorType.TEXTBOX, Telsatra.AgiliProve.Core.API.Enums.ParamBlankAction.IgnoreBlank);
            RegisterParam(PARAM_Description, "", "Description", Telsatra.AgiliProve.Core.API.Enums.ParamEditorType.TEXTBOX, Telsatra.AgiliProve.Core.API.Enums.ParamBlankAction.IgnoreBlank);
            RegisterParam(PARAM_Category, "", "Category", Telsatra.AgiliProve.Core.API.Enums.ParamEditorType.TEXTBOX, Telsatra.AgiliProve.Core.API.Enums.ParamBlankAction.IgnoreBlank);
        }

        /*
         * Short Description used to save the consequence to the XML file in the CommitTime Things
         */
        public override String ToString()
        {
            return SHORT_DESC;
        }
        #endregion

        /*
         * By the time PreCommit is run all of the consequences will have 
         * been passed and loaded.
         * Think of all pre junk as part of a bigger case where during load 
         * you would be setting all the consequence's params up for what they need to be
         * and then during PreCommit run internal validation is done while 
         * all other PreCommits do there checks, then after all PreCommits pass 
         * the Commit method is called on the consequence.
         */
        public override void PreCommit()
        {
        }

        /*
         * Being the actual work the consequence is to do!
         */
        public override void Commit()
        {
            // Tokens are resolved at commit time, so the message reflects the record values as
            // they stand when the rule fires.
            string sName = RulesetEntity.ParseTokens(GetParamValue(PARAM_Name));
            string sDescription = RulesetEntity.ParseTokens(GetParamValue(PARAM_Description));
            string sCategory = RulesetEntity.ParseTokens(GetParamValue(PARAM_Category));

            // The message is only queued on the shared ruleset context here; the context decides
            // when it is shown.
            RulesetEntity.RulesetContext.AddPostProcessingMessage(new PostProcessMessage(sName, sDescription, sCategory));
        }
    }
}
