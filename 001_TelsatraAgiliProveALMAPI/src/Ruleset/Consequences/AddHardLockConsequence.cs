using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Interfaces;

using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using Telsatra.AgiliProve.Core.Ruleset.Consequences;
using System;
using System.Threading;
using log4net;
using Telsatra.AgiliProve.Core.API.Enums;
using System.Windows.Forms;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Consequences
{
	/// <summary>
	/// This class is a ruleset cosequence. Adds a hard lock depending on if the passed in variable is true. 
	/// </summary>
	public class AddHardLockConsequence : AbstractConsequence
	{
		public const String SHORT_DESC = "Add Hard Lock";
		public const String LONG_DESC = "Will add a hard lock if the Hard Lock Variable is true.";

		public static bool IsModuleEnabled(string system, string rulesetEntityType)
		{
			return system.Equals("ALM") && !rulesetEntityType.Equals("CONTEXT_RULESET_ENTITY");
		}

		public const String PARAM_HardLockVariable = "hardLockVariable";
		///<summary>
		///Constructor for AddHardLockConsequence. Registers the Parameter Descriptors. 
		///</summary>
		public AddHardLockConsequence()
		{
			RegisterParam(PARAM_HardLockVariable, "HardLockStatus", "Hard Lock Variable", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
		}

		public override string ToString()
		{
			return "Add Hard Lock <<" + GetParamValue(PARAM_HardLockVariable) + ">>";
		}

		public override void PreCommit()
		{
		}

		public override void Commit()
		{
		}

		/// <summary>
		/// The lock is only added after commit; PreCommit and Commit do nothing.
		/// </summary>
		public override void PostCommit()
		{
			// The parameter holds a variable name, not the flag itself; the flag is read from that
			// Local variable.
			String value = RulesetEntity.RulesetContext.GetVariable(GetParamValue(PARAM_HardLockVariable), RulesetVarType.Local);
			bool boolValue = false;

			// TryParse leaves false for null, empty or unparsable text, so "True" or "true" locks
			// but "yes" or "1" does not.
			Boolean.TryParse(value, out boolValue);

			if (boolValue)
			{
				// Entities that are not lockable are skipped without error.
				if (RulesetEntity.SystemEntitySupport is ISystemEntitySupportLockable)
				{
					((ISystemEntitySupportLockable)RulesetEntity.SystemEntitySupport).AddHardLock();
				}
			}
		}
	}
}
