/*
 * Builds a Word test plan report for the current test and returns the path of the .docx it writes.
 * RunMethod takes the report consequence as its single parameter and uses its header, footer,
 * extra field lists and watermark flag as options. TestPlanReportHelper then writes the header and
 * footer, the test information and the steps, in that order, before the file is closed. The file
 * goes in the user's Personal folder and is named from the domain, project, test id and test name;
 * if an existing file with that name cannot be deleted, a counter suffix is added.
 */
using System;

using Telsatra.AgiliProve.ALM.API.Exceptions;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.Data;
using Telsatra.AgiliProve.ALM.Data.COM;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.Ruleset;

using Telsatra.CoreReporting;
using Telsatra.CoreReporting.Interfaces;
using Telsatra.OpenXmlReporting;

using Mercury.TD.Client.Ota.QC9;
using Telsatra.AgiliProve.ALM.Data.Enums;

using Newtonsoft.Json;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports
{
	/*----- class TestPlanReportOtaExtension -----*/

	class TestPlanReportOtaExtension : IDataExtension   // TestPlanReportConsequence
	{
		public const string SHORT_DESC = "!PlugIn: OtaFunc1";
		public const string LONG_DESC = "Sample Plug In Ota functionality";

		private TDConnection otaTDConn = null;
		private IALMSystemEntitySupport almSystemEntitySupport = null;	// e.g. ITestSystemEntitySupport, IRequirementSysEntitySupport
		private TestPlanReportConsequence _ReportConsequence = null;
		private TestPlanReportHelper _trh = null;

		public TestPlanReportOtaExtension(TDConnection otaTDConn, IALMSystemEntitySupport almSystemEntitySupport)
		{
			this.otaTDConn = otaTDConn;
			this.almSystemEntitySupport = almSystemEntitySupport;
		}

		/*----- method RunMethod ----------*/

		public object RunMethod(object[] parameters)
		{
			// Exactly one parameter is accepted, and it is cast to TestPlanReportConsequence
			// below, so any other type throws InvalidCastException.
			if (parameters.Length != 1)
			{
				throw new ArgumentException("Incorrect number of parameters");
			}

			// Only the HPINTEGRATION client is supported; any other client type fails before a file
			// is touched.
			if (almSystemEntitySupport.ALMSystemSupport.ClientType != ALMClientType.HPINTEGRATION)
			{
				throw new InvalidOperationException("TestPlanReport is current not supported for non Integration Client");
			}

			_ReportConsequence = (TestPlanReportConsequence)parameters[0];

			// These casts require the entity support to be a test support whose AlmTestData is the
			// AlmTestData class; the OTA test from GetOtaTest feeds DoTestInfo and AddSteps.
			ITestSystemEntitySupport testSystemEntitySupport = (ITestSystemEntitySupport)almSystemEntitySupport;
			Test otaTest = ((AlmTestData)testSystemEntitySupport.AlmTestData).GetOtaTest();
			AbstractRulesetEntity test = (AbstractRulesetEntity)testSystemEntitySupport.RulesetContext.GetRulesetEntity("Test");
			Core.API.Interfaces.Ruleset.IStateMachine sm = test.GetStateMachine(test.GetStateMachineNames()[0]);

			// As an example, domain DOM, project PROJ and test 42 named Login give
			// Personal\Test_DOM-PROJ__42_Login.docx.
			string baseName = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Test_" + otaTDConn.DomainName.CleanFileName('-') + "-" + otaTDConn.ProjectName.CleanFileName('-') + "__" + testSystemEntitySupport.Id + "_" + testSystemEntitySupport.Name.CleanFileName('-');
			string reportName = baseName + ".docx";
			int ctr = 0;
			// Deleting first clears an old report. File.Delete does not throw for a missing file,
			// so a free name ends the loop at once, while an IOException such as a file held open
			// moves on to baseName_1.docx, baseName_2.docx and so on.
			while (true)
			{
				try
				{
					System.IO.File.Delete(reportName);
				}
				catch (System.IO.PathTooLongException)
				{
					throw;
				}
				catch (System.IO.IOException)
				{
					ctr++;
					reportName = baseName + "_" + ctr.ToString() + ".docx";
					continue;
				}

				break;
			}
			
			IReport report = WordReportFactory.CreateWordReport();
			report.InitNewFile(reportName, true);

			TestReportOptions trptOptions = new TestReportOptions
			{
				otaTDConn = otaTDConn,
				almTestSystemEntitySupport = testSystemEntitySupport,
				rulesetEntity = test,
				lstHeaderLines = _ReportConsequence._lstHeaderLines,
				lstFooterLines = _ReportConsequence._lstFooterLines,
				lstAddlTestFields = _ReportConsequence._lstAddlTestFields,
				lstAddlStepFields = _ReportConsequence._lstAddlStepFields,
				watermark = _ReportConsequence.GetParamValueBool("watermark"),
			};

			_trh = new TestPlanReportHelper(trptOptions, report);

			// All three helper calls must run before report.Close, which ends writing to the
			// document.
			_trh.DoHeaderFooter(report);
			_trh.DoTestInfo(report, otaTest, 1);
			_trh.AddSteps(report, otaTest);

			report.Close(false, "Password");
			
			// The returned path may carry a counter suffix added by the loop above.
			return reportName;
		}
	}
}
