/*
 * Stores a child consequence list that is never run: PreCommit and Commit are empty, so the
 * children keep their settings but have no effect.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Telsatra.AgiliProve.Core.Ruleset.Consequences
{
    [ExcludeFromCodeCoverage]
    class NoOpConsequence : AbstractConsequence
    {
        public const String SHORT_DESC = "NoOp";
        public const String LONG_DESC = "Will not perform the child Consequences, used for debugging or temp storage";


        /// <summary>
        /// Private key for the child list; it may be blank, and this class never reads it after
        /// registering it.
        /// </summary>
        private const String PARAM_Consequences = "consequences";


        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            return true;
        }


        public NoOpConsequence()
            : base()
        {
            RegisterParam(PARAM_Consequences, "", "Consequences", API.Enums.ParamEditorType.CONSEQUENCELIST, API.Enums.ParamBlankAction.IgnoreBlank);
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

        }
    }
}
