/*
 * Holds the rules, verifications, consequences and post-consequences for one target state.
 * Separate calls check the rules with a caller-given default, run the verifications, and run
 * consequences in pre-commit, commit and post-commit stages.
 */
using System.Collections.Generic;

namespace Telsatra.AgiliProve.Core.API.Interfaces.Ruleset
{
    public interface IToStateExecutableSupport : IPersist, IDiff
    {
        IRulesetEntity RulesetEntity { get; set; }

        List<IRule> Rules { get; set; }
        List<IVerification> Verifications { get; set; }
        List<IConsequence> Consequences { get; set; }
        List<IConsequence> PostConsequences { get; set; }

        bool CheckRules(bool defaultValue);
        void ExecuteVerifications();
        void DoConsequences_PreCommit();
        void DoConsequences_Commit();
        void DoConsequences_PostCommit(bool doPostConsequences);
    }
}
