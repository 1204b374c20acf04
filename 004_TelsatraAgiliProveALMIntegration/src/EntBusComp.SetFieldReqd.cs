/*
 * Sets the IsRequired property to true on one named field, in either the component-step field
 * collection or the component field collection, chosen by a prefix on the field name.
 */
#region System
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Windows.Forms;
#endregion

#region Log4Net
using log4net;
#endregion

#region Telsatra.Logging.Support
using Telsatra.Analyzer.Log;
#endregion

#region AgiliProve
using Telsatra.AgiliProve.Core.API;
using Telsatra.AgiliProve.ALM.API;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service;
using Telsatra.AgiliProve.ALM.Integration.ClientDialog;
#endregion

namespace Telsatra.AgiliProve.ALM.Integration.Service
{
    public partial class EntBusComp : IEntBusComp, IVirtualFieldSupport
    {
        /// <summary>
        /// One static logger, named after the declaring type's full name, is shared by all
        /// instances of this partial class.
        /// </summary>
        private static ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);

        public void SetFieldReqd(string fldName, bool ignoreError = true)
        {
            _logger.Trace($"SetFieldReqd::fldName({fldName.LogParam()})  ignoreError({ignoreError.LogParam()})");
            try
            {
                // A "CS_" prefix routes to the step fields, so "CS_Name" goes to
                // ComponentStep_Fields while "Name" goes to Component_Fields.
                if (fldName.StartsWith("CS_"))
                    AlmIntegrationHelper.SetCollectionFieldPropertyValue(ComponentStep_Fields, fldName, "IsRequired", true);
                else
                    AlmIntegrationHelper.SetCollectionFieldPropertyValue(Component_Fields, fldName, "IsRequired", true);
            }
            catch (Exception ex)
            {
                // Any exception from the property update is logged and not rethrown, so callers
                // are not told of a failure.
                _logger.Error($"Error Clearing Required Flag: fldName={fldName}", ex);
            }
        }
    }
}
