/*
 * Handles component events (moving to a component and checking whether a field may change) for an
 * ALM integration, using the context and ruleset entity given to the constructor. Each handler
 * logs the four incoming field collections and reads the component, step and parameter ids from
 * them. It then sets up the component on the system entity support, resets ruleset local variables
 * and runs the action. Finally it refreshes the field collections and runs post-processing. UI
 * action response exceptions and all other exceptions go to separate helper handlers, so neither
 * handler lets an exception escape.
 */
using System;
using System.Diagnostics;
using System.Dynamic;
using System.Net.Http;
using System.Windows.Forms;
using Telsatra.AgiliProve.ALM.API;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Interfaces.UI;
using Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service;
using Telsatra.AgiliProve.ALM.API.Ruleset;
using Telsatra.AgiliProve.ALM.Data;
using Telsatra.AgiliProve.ALM.Integration;
using Telsatra.AgiliProve.ALM.Integration.Helpers;
using Telsatra.AgiliProve.Core.API;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using System.Web;

namespace Telsatra.AgiliProve.ALM.Integration.Service
{
    using System;
    using System.Diagnostics;
    using System.Dynamic;
    using System.Net.Http;
    using System.Windows.Forms;
    using Telsatra.AgiliProve.ALM.API;
    using Telsatra.AgiliProve.ALM.API.Interfaces;
    using Telsatra.AgiliProve.ALM.API.Interfaces.UI;
    using Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service;
    using Telsatra.AgiliProve.ALM.Data;
    using Telsatra.AgiliProve.ALM.Integration;
    using Telsatra.AgiliProve.ALM.Integration.Helpers;
    using Telsatra.AgiliProve.Core.API;
    using Telsatra.AgiliProve.Core.API.Exceptions;
    using Telsatra.AgiliProve.Core.API.Extensions;
    using System.Web;
    using Telsatra.Analyzer.Log;

    [AnalyzeLogging]
    public partial class EntBusComp : IEntBusComp, IVirtualFieldSupport
    {
        public object ActiveTreeSelection { protected get; set; }
        private AlmContext almContext = null;
        /// <summary>
        /// Assigned once by the constructor. It supplies the system entity support used by
        /// Component_MoveTo and the ruleset context reset in Component_FieldCanChange.
        /// </summary>
        internal ComponentRulesetEntity ComponentRulesetEntity = null;
        private bool isFolder = false;
        private bool isNewComponentDialog = false;
        private bool isDefectForward = false;
        string[] addlHideFields = null;

        /// <summary>
        /// Both handlers have parameters with these same names, which hide these fields. Inside
        /// those methods the names refer to the arguments, not to these fields.
        /// </summary>
        private dynamic Component_Fields = null;
        private dynamic ComponentStep_Fields = null;
        private dynamic ComponentParam_Fields = null;
        private dynamic ComponentFolder_Fields = null;

        /// <summary>
        /// Logs both arguments and then stores them. No other setup happens, so both handlers
        /// depend on these two references.
        /// </summary>
        public EntBusComp(AlmContext almContext, ComponentRulesetEntity rulesetEntityBusComp)
        {
            _logger.Trace("<constructor>EntBusComp::almContext(" + almContext.LogParam() + ")" +
               "  rulesetEntityBusComp(" + rulesetEntityBusComp.LogParam() + ")");
            this.almContext = almContext;
            this.ComponentRulesetEntity = rulesetEntityBusComp;
        }

        /// <summary>
        /// The attribute names the four dynamic collections in the same order and spelling as the
        /// parameters below.
        /// </summary>
        [FieldsParameter("ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParam_Fields")]
        public void Component_MoveTo(dynamic ComponentFolder_Fields,
                                  dynamic Component_Fields,
                                  dynamic ComponentStep_Fields,
                                  dynamic ComponentParam_Fields)
        {
            _logger.Trace(string.Format("Component_MoveTo::ComponentFolder_Fields({0})  Component_Fields({1})  ComponentStep_Fields({2})  ComponentParam_Fields({3})",
                new object[]
                {
                    ObjectExtensions.LogFields(ComponentFolder_Fields),
                    ObjectExtensions.LogFields(Component_Fields),
                    ObjectExtensions.LogFields(ComponentStep_Fields),
                    ObjectExtensions.LogFields(ComponentParam_Fields)
                }));
            try
            {
                // Cleared at the start of every move, so that state from an earlier call is not
                // carried into this one.
                isFolder = false;

                string componentId = null;
                string componentStepId = null;
                string componentParamId = null;

                // This reads the component, step and parameter ids from the incoming field
                // collections. They identify the component for the setup call that follows.
                SetupComponentFields(Component_Fields,
                                     ComponentStep_Fields,
                                     ComponentParam_Fields,
                                     out componentId,
                                     out componentStepId,
                                     out componentParamId);

                ((IComponentSystemEntitySupport)ComponentRulesetEntity.SystemEntitySupport).AlmOtaComponentSetup(componentId, componentStepId, componentParamId, false);

                // Runs after the component setup and before MoveTo, so the move starts with
                // freshly reset local variables.
                almContext.RulesetContext.ResetLocalVariables();

                almContext.ComponentSystemEntitySupport.MoveTo("Component");

                // Refreshes the "Component" field collections after the move, so the caller's
                // collections reflect any changes the move made.
                UpdateComponentFieldsCollections("Component");

                // Runs only when every earlier step succeeded. Any exception skips it and goes to
                // a catch below.
                IntegrationHelper.DoPostProcessing(almContext);
            }
            catch (UIActionResponseException ex)
            {
                // Neither catch rethrows, so this void handler always returns normally after
                // reporting the failure.
                AlmIntegrationHelper.HandleUIActionResponseException(ex);
            }
            catch (Exception ex)
            {
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "Component_MoveTo Failed");
            }
        }

        [FieldsParameter("ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParam_Fields")]
        public bool Component_FieldCanChange(dynamic ComponentFolder_Fields,
                                          dynamic Component_Fields,
                                          dynamic ComponentStep_Fields,
                                          dynamic ComponentParam_Fields,
                                          System.String fieldName,
                                          dynamic newDynamicValue)
        {
            _logger.Trace(string.Format("Component_FieldCanChange::ComponentFolder_Fields({0})  Component_Fields({1})" +
                "  ComponentStep_Fields({2})  ComponentParam_Fields({3})  fieldName({4})  newDynamicValue(newDynamicValue-dynamic)",
                new object[]
                {
                    ObjectExtensions.LogFields(ComponentFolder_Fields),
                    ObjectExtensions.LogFields(Component_Fields),
                    ObjectExtensions.LogFields(ComponentStep_Fields),
                    ObjectExtensions.LogFields(ComponentParam_Fields),
                    fieldName.LogParam()
                }));

            // Declared before the try so that the failure message in the final catch can include
            // it. If conversion of the value fails, that message shows the empty string.
            string newValue = "";

            try
            {
                // A null new value is checked as an empty string. If ToString throws, the error
                // becomes a generic "UnHandledType" exception, which the outer catch turns into a
                // false result.
                if (newDynamicValue == null)
                {
                    newValue = "";
                }
                else
                {
                    try
                    {
                        newValue = newDynamicValue.ToString();
                    }
                    catch
                    {
                        throw new Exception("UnHandledType");
                    }
                }
                string componentId;
                string componentStepId;
                string componentParamId;

                SetupComponentFields(Component_Fields,
                                     ComponentStep_Fields,
                                     ComponentParam_Fields,
                                     out componentId,
                                     out componentStepId,
                                     out componentParamId);

                almContext.ComponentSystemEntitySupport.AlmOtaComponentSetup(componentId, componentStepId, componentParamId, false);

                // A version-controlled component is checked out before the check runs, except when
                // the field is CO_FOLDER_ID. For example, a check on CO_NAME triggers the
                // checkout, but a folder move does not. The reserved flag returned by the checkout
                // is not used afterwards.
                if (almContext.ComponentSystemEntitySupport.IsVersionControl() && !fieldName.Equals("CO_FOLDER_ID"))
                {
                    bool isComponentReserved = false;
                    almContext.ComponentSystemEntitySupport.CheckOut("", true, out isComponentReserved);
                }

                ComponentRulesetEntity.RulesetContext.ResetLocalVariables();

                // The result is cast straight to bool. A non-bool result throws
                // InvalidCastException, which the general catch turns into false.
                bool isValid = (bool)almContext.ComponentSystemEntitySupport.FieldCanChange(fieldName, newValue);

                // The collections are refreshed even when the answer is false, so any changes made
                // while checking reach the caller.
                UpdateComponentFieldsCollections("Component");

                IntegrationHelper.DoPostProcessing(almContext);

                return isValid;
            }
            catch (UIActionResponseException ex)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(ex);
                // Every failure path returns false, so an error reads to the caller the same as a
                // refused change.
                return false;
            }
            catch (Exception ex)
            {
                // The message names both the field and the value. For fieldName "CO_NAME" and
                // value "abc" it reads "Component_FieldCanChange failed to change <CO_NAME> to
                // <abc>".
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "Component_FieldCanChange failed to change <" + fieldName + "> to <" + newValue + ">");
                return false;
            }
        }
    }
}
