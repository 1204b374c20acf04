/*
 * Names fourteen data extensions with explicit values zero to thirteen, so a stored or passed
 * number keeps mapping to the same member even if members are reordered.
 */
namespace Telsatra.AgiliProve.ALM.Data.Enums
{
   public enum DataExtensionName
   {
      RequirementReportOtaExtension = 0,
      RequirementReport2OtaExtension = 1,
      RunReport2OtaExtension = 2,
      RunReport2FromTestSetOtaExtension = 3,
      RunReport2FromTestSetFolderOtaExtension = 4,
      RunReportFromTestSetOtaExtension = 5,
      RunReportFromTestSetFolderOtaExtension = 6,
      RunReportOtaExtension = 7,
      TestPlanRiskFromReqsOtaExtension = 8,
      TestPlanFolderReport2OtaExtension = 9,
      TestPlanFolderReportOtaExtension = 10,
      TestPlanReport2OtaExtension = 11,
      TestPlanReportOtaExtension = 12,
      DocVerifyTreeOtaExtension = 13,
   }
}
