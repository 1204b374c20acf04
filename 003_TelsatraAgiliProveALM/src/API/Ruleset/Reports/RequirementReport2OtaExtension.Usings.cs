using log4net;

using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.Data;

using Telsatra.CoreReporting.Interfaces;

using Mercury.TD.Client.Ota.QC9;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports
{
    internal partial class RequirementReport2OtaExtension : IDataExtension
    {
    }
}
