/*
 * Records a component's and a component folder's dynamic field collections on this instance and
 * reads their ID values through AlmIntegrationHelper.GetCollectionFieldValue. Step and parameter
 * collections are kept only when their own component-ID field matches the component's CO_ID value;
 * otherwise the matching instance field and out ID stay null.
 */
#pragma warning disable 108
#pragma warning disable 114
#region Imports

using System;

using log4net;

using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.Integration.ClientDialog;

using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.ALM.Integration.Service;
#endregion

namespace Telsatra.AgiliProve.ALM.Integration.Service
{
	#region Service SmartPart class
    
	public partial class EntBusComp : Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service.IEntBusComp, IVirtualFieldSupport {
		#region Public Service Methods
		/// <summary>
		/// The step and parameter arguments are accepted only if they belong to the component, so a
		/// mismatched row never lands in the instance fields.
		/// </summary>
		private void SetupComponentFields(dynamic Component_Fields, dynamic ComponentStep_Fields, dynamic ComponentParam_Fields, out string componentId, out string componentStepId, out string componentParamId)
        {
			_logger.Trace("SetupComponentFields::Component_Fields(Component_Fields-dynamic)  ComponentStep_Fields(ComponentStep_Fields-dynamic)  ComponentParam_Fields(ComponentParam_Fields-dynamic)");
			this.Component_Fields = Component_Fields;
			// Clearing both fields first means leftovers from an earlier call are dropped whenever
			// the new rows don't match.
			this.ComponentStep_Fields = null;
			this.ComponentParam_Fields = null;
			componentStepId = null;
			componentParamId = null;
			
			componentId = AlmIntegrationHelper.GetCollectionFieldValue(Component_Fields, "CO_ID", null);
			// With no CO_ID, neither step nor parameter data can be linked, so both stay null.
			if (componentId != null)
			{
				if (ComponentStep_Fields != null)
				{
					string componentIdStp = AlmIntegrationHelper.GetCollectionFieldValue(ComponentStep_Fields, "CS_COMPONENT_ID", null);
					// string.Equals returns false for a null CS_COMPONENT_ID, so such a step is
					// skipped.
					if (componentId.Equals(componentIdStp))
					{
						this.ComponentStep_Fields = ComponentStep_Fields;
						componentStepId = AlmIntegrationHelper.GetCollectionFieldValue(ComponentStep_Fields, "CS_STEP_ID", null);
					}
				}
				if (ComponentParam_Fields != null)
				{
					string componentIdPrm = AlmIntegrationHelper.GetCollectionFieldValue(ComponentParam_Fields, "FP_COMPONENT_ID", null);
					// Like the step check, but matched on FP_COMPONENT_ID and read through FP_ID.
					if (componentId.Equals(componentIdPrm))
					{
						this.ComponentParam_Fields = ComponentParam_Fields;
						componentParamId = AlmIntegrationHelper.GetCollectionFieldValue(ComponentParam_Fields, "FP_ID", null);
					}
				}
			}
        }
		#endregion

		#region Public Service Methods
		private void SetupComponentFolderFields(dynamic ComponentFolder_Fields, out string componentFolderId)
        {
			_logger.Trace("SetupComponentFolderFields::ComponentFolder_Fields(ComponentFolder_Fields-dynamic)");
			// The folder collection is stored without any check against the component.
			this.ComponentFolder_Fields = ComponentFolder_Fields;
			
			componentFolderId = AlmIntegrationHelper.GetCollectionFieldValue(ComponentFolder_Fields, "FC_ID", null);
        }
		#endregion
	}
	#endregion
}
