/*
 * Does nothing when verified. It registers a child verification list, but Verification returns at
 * once without reading that list, so the children never run and the step always passes. The list
 * parameter is still registered with ErrorOnBlank.
 */
using Telsatra.AgiliProve.Core.API.Attributes;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using System.Diagnostics.CodeAnalysis;

namespace Telsatra.AgiliProve.Core.Ruleset.Verifications
{
	[ExcludeFromCodeCoverage]
	class NoOpVerification : AbstractVerification
	{
		public const string SHORT_DESC = "NoOp";
		public const string LONG_DESC = "Will not perform the child Verifications, used for debugging or temp storage";

		private const string PARAM_Verifications = "verificaitons";

		public static bool IsModuleEnabled(string system, string rulesetEntityType)
		{
			return true;
		}

		public NoOpVerification() : base()
		{
			RegisterParam(PARAM_Verifications, "", "Required Values", ParamEditorType.VERIFICATIONLIST, ParamBlankAction.ErrorOnBlank);
		}

		public override string ToString()
		{
			return SHORT_DESC;
		}

		/// <summary>
		/// Returning normally counts as a pass. GetParamExtData is not called, so the child list is
		/// never fetched.
		/// </summary>
		public override void Verification()
		{
			return;
		}
	}
}
