using Telsatra.AgiliProve.Core.API.Interfaces.Models;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using System;
using Telsatra.AgiliProve.Core.API.Exceptions;

namespace Telsatra.AgiliProve.Core.Ruleset.Consequences
{
    /// <summary>
    /// Deletes the current record. PreCommit checks that deletion can proceed, so a failure rolls
    /// back the earlier actions.
    /// </summary>
    class DeleteEntityConsequence : AbstractConsequence
    {
        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            // The context entity is not a deletable record, so this action is hidden there.
            if (rulesetEntityType.Equals("CONTEXT_RULESET_ENTITY"))
            {
                return false;
            }
            return true;
        }

        #region DeleteEntityConsequence Stuff

       
        public const string SHORT_DESC = "Delete Entity Consequence";//Short Description used to save the consequence to the XML file in the CommitTime Things
        public const string LONG_DESC = "Delete the current Entity.";//User Manual Description


        public DeleteEntityConsequence()
        {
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
         * By the time PreCommit is run all of the consequences will have been passed and loaded.
         * Think of all pre junk as part of a bigger case where during load you would be setting all the consequences paramaters up for what they need to be and then during PreCommit run internal validation is done while all other PreCommits do there checks, then after all PreCommits pass the Commit method is called on the consequence.
         */
        public override void PreCommit()
        {
            // A blank Id means no record is selected. The user is shown a message and the whole
            // batch is aborted before any commit.
            if (string.IsNullOrEmpty(RulesetEntity.SystemEntitySupport.Id))
            {
                throw UIActionResponseException.CreateFailedShowMessage("Delete Entity Failed", "Entity ID blank. No entity selected for delete.");
            }

            if (!RulesetEntity.SystemEntitySupport.CanDelete())
            {
                // Fails without a message; CanDelete is expected to have informed the user itself.
                throw UIActionResponseException.CreateFailedSilent("Delete Entity Failed", "CanDelete silent failure.");
            }
        }

        /*
         * Being the actual work the consequence is to do!
         */
        public override void Commit()
        {
            // Runs during Commit, so actions listed after this one commit after the delete.
            RulesetEntity.SystemEntitySupport.DeleteCurrentEntity();

        }    
    }
}
