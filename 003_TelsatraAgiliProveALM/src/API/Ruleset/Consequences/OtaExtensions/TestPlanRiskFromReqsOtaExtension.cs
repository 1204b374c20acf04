/*
 * Derives a test's plan risk from the risks of the requirements the test covers. The risk scale
 * arrives as JSON, and the position of each value in Calc2Values gives its rank, with earlier
 * entries having lower numbers. Among covered requirements whose risk value is on the scale, the
 * lowest rank wins and its value is returned. If the test covers no requirements, the result is
 * "N/A".
 */
#region " Imports "
using System.Collections.Generic;
using System.Linq;

using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.Data;
using Telsatra.AgiliProve.ALM.Data.COM;
using Telsatra.AgiliProve.Core.API.Models.Ruleset;
using Telsatra.AgiliProve.ALM.API.Models;

using Newtonsoft.Json;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;

using Mercury.TD.Client.Ota.QC9;
using Telsatra.AgiliProve.Core.Ruleset;
#endregion

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Consequences.OtaExtensions
{
	/*----- class TestPlanRiskFromReqsOtaExtension -----*/

	class TestPlanRiskFromReqsOtaExtension : IDataExtension
	{
		// EXTENSION NAME:		!OtaExtension: TestPlanRiskFromReqsOtaExtension
		// DESCR:			Calc Test Plan Risk from Reqs
		// CONFIG PARMS:	None
		// RETURNS:			The Test Plan Risk

		public const string SHORT_DESC = "!OtaExtension: TestPlanRiskFromReqsOtaExtension";
		public const string LONG_DESC = "Calc Test Plan Risk from Reqs";

		TDConnection otaTDConn = null;
		private IALMSystemEntitySupport almSystemEntitySupport = null;  // e.g. ITestSystemEntitySupport, IRequirementSysEntitySupport
		private IAlmHelper _almHelper = null;

		/*----- Constructor -----*/

		public TestPlanRiskFromReqsOtaExtension(TDConnection otaTDConn, IALMSystemEntitySupport almSystemEntitySupport)
		{
			this.otaTDConn = otaTDConn;
			this.almSystemEntitySupport = almSystemEntitySupport;
			// The helper comes from the ruleset context's system support, which must be an
			// IALMSystemSupport or the cast throws.
			_almHelper = ((IALMSystemSupport)almSystemEntitySupport.RulesetContext.SystemSupport).AlmHelper;
		}

		/*----- method RunMethod ----------*/

		public object RunMethod(object[] parameters)
		{
			string testId = parameters[0].ToString();   // "1086"
			string jsonRiskCfg = parameters[1].ToString();
			RiskConfig riskCfg = JsonConvert.DeserializeObject<RiskConfig>(jsonRiskCfg);

			Dictionary<string, int> ordinalFromRiskVal = new Dictionary<string, int>();
			int ordinal = 0;
			// Ranks follow list position: ["High","Medium","Low"] gives High=0, Medium=1 and
			// Low=2. A repeated value makes Add throw ArgumentException.
			foreach (string calc2Value in riskCfg.Calc2Values)
			{
				ordinalFromRiskVal.Add(calc2Value, ordinal);
				ordinal++;
			}

			List<string> lstTestId = new List<string>() { testId };
			Dictionary<string, Dictionary<string, string>> dictReqIdFromData = _almHelper.AlmTestData.GetCoveredRequirementFields(lstTestId);
			// Count is one past the highest rank, so this value stays in place unless some
			// requirement's value is found on the scale.
			int totalRisk = ordinalFromRiskVal.Count;		// start max.
			foreach (KeyValuePair<string, Dictionary<string, string>> dictKvpLinkId in dictReqIdFromData)
			{
				Dictionary<string, string> dictReq = dictKvpLinkId.Value;
				string reqId = dictKvpLinkId.Key;
				// Each covered requirement's data is indexed by the test id to get its risk value;
				// if that entry is missing, KeyNotFoundException is thrown.
				string reqRiskVal = dictReq[testId];			// RBFR / RBT Risk Value
				if (ordinalFromRiskVal.ContainsKey(reqRiskVal))
				{
					int reqRiskOrdinal = ordinalFromRiskVal[reqRiskVal];
					if (reqRiskOrdinal < totalRisk)
						totalRisk = reqRiskOrdinal;
				}
			}

			// With High/Medium/Low and requirements rated Medium and Low, totalRisk ends at 1 and
			// "Medium" is returned. If requirements exist but none has a listed value, totalRisk
			// stays at Count, nothing matches, and the default pair's null Key is returned.
			var ret = (dictReqIdFromData.Count > 0)
				? ordinalFromRiskVal.FirstOrDefault(x => x.Value == totalRisk).Key
				: "N/A";

			return ret;
		}
	}
}
