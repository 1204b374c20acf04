/*
 * Picks which field collections of the test ruleset entity to refresh for an entity type name,
 * passing each chosen collection to AlmIntegrationHelper.UpdateUI_FieldsCollection. Test and
 * design-step collections are always passed with addlHideFields, while folder, configuration and
 * parameter collections are passed without it. The logger, ruleset entity and collections are
 * fields shared with other parts of the partial EntTestPlan class.
 */
using Telsatra.AgiliProve.ALM.API;
using Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service;

using Telsatra.Analyzer.Log;


namespace Telsatra.AgiliProve.ALM.Integration.Service
{

    public partial class EntTestPlan: IEntTestPlan, API.Interfaces.IVirtualFieldSupport
    {
        private void UpdateTestFieldsCollections(string entityType)
        {
            _logger.Trace("UpdateTestFieldsCollections::entityType(" + entityType.LogParam() + ")");

            // Matching is exact and case-sensitive, so a name that differs only in case falls
            // through to the default branch.
            switch (entityType) {
                case "TestFolder":
                {
                    AlmIntegrationHelper.UpdateUI_FieldsCollection(TestRulesetEntity, TestFolder_Fields);
                    break;
                }
                // A test refreshes all four of its collections, while each child type below
                // refreshes Test_Fields plus only its own collection.
                case "Test":
                {
                    AlmIntegrationHelper.UpdateUI_FieldsCollection(TestRulesetEntity, Test_Fields, addlHideFields);
                    AlmIntegrationHelper.UpdateUI_FieldsCollection(TestRulesetEntity, DesignStep_Fields, addlHideFields);
                    AlmIntegrationHelper.UpdateUI_FieldsCollection(TestRulesetEntity, TestConfig_Fields);
                    AlmIntegrationHelper.UpdateUI_FieldsCollection(TestRulesetEntity, TestParam_Fields);
                    break;
                }
                case "DesginStep":
                {
                    AlmIntegrationHelper.UpdateUI_FieldsCollection(TestRulesetEntity, Test_Fields, addlHideFields);
                    AlmIntegrationHelper.UpdateUI_FieldsCollection(TestRulesetEntity, DesignStep_Fields, addlHideFields);
                    break;
                }
                case "TestConfiguration":
                {
                    AlmIntegrationHelper.UpdateUI_FieldsCollection(TestRulesetEntity, Test_Fields, addlHideFields);
                    AlmIntegrationHelper.UpdateUI_FieldsCollection(TestRulesetEntity, TestConfig_Fields);
                    break;
                }
                case "TestParam":
                {
                    AlmIntegrationHelper.UpdateUI_FieldsCollection(TestRulesetEntity, Test_Fields, addlHideFields);
                    AlmIntegrationHelper.UpdateUI_FieldsCollection(TestRulesetEntity, TestParam_Fields);
                    break;
                }
                // Any unmatched name only logs a warning and leaves every collection unchanged.
                default:
                {
                    _logger.Warn("Invalid entity type for UpdateTestFieldsCollections:" + entityType.LogParam());
                    break;
                }
            }


        }
    }
}
