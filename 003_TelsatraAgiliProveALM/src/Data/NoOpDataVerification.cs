/*
 * Defines a verification that registers one parameter for child verifications but does nothing
 * when run, and reports itself enabled for every system and entity type.
 */
using System.Diagnostics.CodeAnalysis;

using Telsatra.AgiliProve.Core.Ruleset.Verifications;
using Telsatra.AgiliProve.Core.API.Enums;

namespace Telsatra.AgiliProve.ALM.Data
{
  [ExcludeFromCodeCoverage]
  internal class NoOpDataVerification : AbstractVerification
  {

    public const string SHORT_DESC = "NoOp-Data";
    public const string LONG_DESC = "Will not perform the child Verifications, used for debugging or temp storage";

    private const string PARAM_Verifications = "verificaitons";

    public static bool IsModuleEnabled(string system, string rulesetEntityType) => true;

    public NoOpDataVerification()
    {
      RegisterParam(PARAM_Verifications, "", "Required Values");
    }

    public override string ToString() => SHORT_DESC;

    /// <summary>
    /// Runs nothing, so any child verifications named in the parameter are never executed.
    /// </summary>
    public override void Verification() { }
  }

}
