/*
 * Opens the user and group list dialog once per transaction for the HP integration client.
 * Verification returns when ViewUsersAlreadyShown is "True" and otherwise sets it before picking a
 * dialog. HPINTEGRATION gets the DlgViewUsers type name in a custom-UI exception. AGILIPROVE gets
 * a failed message instead, and any other client type falls through with an empty dialog name.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.CustomUI;
using Telsatra.AgiliProve.ALM.Data.Enums;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.Ruleset.Verifications;
using System.Collections.Generic;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications
{
	public class ViewUsersVerification : AbstractVerification
    {
		public const string SHORT_DESC = "View Users";
		public const string LONG_DESC = "Show User/Group List";

		public static bool IsModuleEnabled(string system, string rulesetEntityType)
		{
			if (system.Equals("ALM"))
			{
				return true;
			}
			return false;
		}

		public ViewUsersVerification()
		{
		}

		public override string ToString()
		{
			return SHORT_DESC;
		}

		public override void Verification()
		{
			// The flag has a fixed name, so every instance of this step shares it. After the first
			// showing, the rest are skipped for the whole transaction.
			if (RulesetEntity.RulesetContext.GetVariable("ViewUsersAlreadyShown", RulesetVarType.Transaction).Equals((true.ToString())))
				return;

			// The flag is set before the switch, so the failed-message branch also counts as shown
			// and will not repeat in the same transaction.
			RulesetEntity.RulesetContext.SetVariable("ViewUsersAlreadyShown", true.ToString(), RulesetVarType.Transaction);
			string dlgFullname = "";
			switch (((IALMAgiliProveSupport)RulesetEntity.RulesetContext.SystemSupport).ClientType)
			{
				case ALMClientType.HPINTEGRATION:
					dlgFullname = typeof(DlgViewUsers).AssemblyQualifiedName;
					break;
				case ALMClientType.AGILIPROVE:
					throw UIActionResponseException.CreateFailedShowMessage("Operation Prevented"
						, "There is an issue with the system Configuration", "Please contact your administration with the details on how you got here", "", null);
			}
			throw UIActionResponseException.CreateCustomUI(dlgFullname);
		}
	}
}
