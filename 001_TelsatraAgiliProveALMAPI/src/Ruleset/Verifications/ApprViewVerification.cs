/*
 * Raises a custom-UI response naming the approvers dialog at most once per ruleset context; the
 * module is available for six ALM entity types.
 */
using System;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.CustomUI;
using Telsatra.AgiliProve.ALM.Data.Enums;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.Ruleset.Verifications;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications
{
    /// <summary>
    /// Shows the approvers view dialog on the HPINTEGRATION client only.
    /// </summary>
    public class ApprViewVerification : AbstractVerification
    {
        public const string SHORT_DESC = "Approvers View";
        public const string LONG_DESC = "Show the Approvers View Dialog";

        /// <summary>
        /// Requires the system name ALM and one of six entity types; every comparison is exact and
        /// case-sensitive.
        /// </summary>
        public static new bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            if (system.Equals("ALM"))
            {
                if (rulesetEntityType.Equals("Req") ||
                    rulesetEntityType.Equals("Component") ||
                    rulesetEntityType.Equals("Resource") ||
                    rulesetEntityType.Equals("Test") ||
                    rulesetEntityType.Equals("TestSet") ||
                    rulesetEntityType.Equals("Defect"))
                {
                    return true;
                }
            }
            return false;
        }

        public ApprViewVerification()
        {
        }

        public override string ToString()
        {
            return SHORT_DESC;
        }

		public override void Verification()
		{
			// A global flag stored as the string form of true makes every later call in the same
			// context return here without raising anything.
			if (RulesetEntity.RulesetContext.GetVariable("AboutAlreadyShown", RulesetVarType.Global).Equals(true.ToString()))
				return;
			// The flag is set before the client check, so a blocked AGILIPROVE run still counts as
			// shown.
			RulesetEntity.RulesetContext.SetVariable("AboutAlreadyShown", true.ToString(), RulesetVarType.Global);

			string typeName = "";
			// The client type comes from casting the context's system support to the AgiliProve
			// interface.
			switch (((IALMAgiliProveSupport)RulesetEntity.RulesetContext.SystemSupport).ClientType)
			{
				case ALMClientType.HPINTEGRATION:
					typeName = typeof(DlgApprView).AssemblyQualifiedName;
					break;
				case ALMClientType.AGILIPROVE:
					// The AGILIPROVE client has no such dialog, so the operation is blocked with a
					// configuration message.
					throw Core.API.Exceptions.UIActionResponseException.CreateFailedShowMessage("Operation Prevented",
						"There is an issue with the system Configuration",
						"Please contact your administration with the details on how you got here", "", null);
			}
			// A client type other than HPINTEGRATION or AGILIPROVE reaches this with an empty typeName.
			throw Core.API.Exceptions.UIActionResponseException.CreateCustomUI(typeName);
		}
	}
}
