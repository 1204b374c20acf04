/*
 * Reads values from an ALM component through the OTA client factories on the shared connection
 * held by _almHelper, choosing the component itself, one of its steps or one of its parameters by
 * the field name's prefix. It also gathers field values of the folders above the current
 * otaComponent, lists the ruleset actions whose rules pass, returns the Component, ComponentStep
 * and ComponentParam schemas in that order, and reports the component's ID. GetUIActions runs a
 * setup call for the requested entity type before it reads componentRulesetEntity.ActionList.
 */
using Telsatra.Analyzer.Log;
using System;
using System.Collections.Generic;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmComponentData : IAlmComponentData, ALM.API.Interfaces.Ruleset.ISystemEntitySupportLockable
    {
        public string GetFieldValue(string fieldName, int componentId, Nullable<int> componentStepId, Nullable<int> componentParamId)
        {
            _logger.Trace("GetFieldValue::fieldName(" + fieldName.LogParam() + ")" +
                                        "  componentId(" + componentId.LogParam() + ")" +
                                        "  componentStepId(" + componentStepId.LogParam() + ")" +
                                        "  componentParamId(" + componentParamId.LogParam() + ")");

            Mercury.TD.Client.Ota.QC9.ComponentFactory componentFactory = (Mercury.TD.Client.Ota.QC9.ComponentFactory)_almHelper.otaTDConn.ComponentFactory;

            Mercury.TD.Client.Ota.QC9.Component cmp = (Mercury.TD.Client.Ota.QC9.Component)componentFactory[componentId];
            // A null component raises a logged ArgumentException. This lookup sits outside the try
            // block, so its failures propagate, unlike the field reads below.
            if (cmp == null)
            {
                ArgumentException ex = new ArgumentException(string.Format("Unable to find component ID <{0}>", componentId), nameof(componentId));
                _logger.Error(ex.Message, ex);
                throw ex;
            }

            try
            {
                // The prefix picks the entity: CO_ reads the component, CS_ a step and FP_ a
                // parameter. Any other prefix yields an empty string, as does a null field value.
                // For example, a CS_ field with no componentStepId returns an empty string without
                // touching the step factory.
                if (fieldName.StartsWith("CO_"))
                {
                    if (cmp[fieldName] != null)
                        return _almHelper.GetFieldStringRepresentation(cmp[fieldName]);
                    else
                        return "";
                }
                else if (fieldName.StartsWith("CS_"))
                {
                    if (componentStepId.HasValue)
                    {
                        Mercury.TD.Client.Ota.QC9.ComponentStepFactory componentStepFact = (Mercury.TD.Client.Ota.QC9.ComponentStepFactory)cmp.ComponentStepFactory;

                        Mercury.TD.Client.Ota.QC9.ComponentStep cmpStp = (Mercury.TD.Client.Ota.QC9.ComponentStep)componentStepFact[componentStepId];

                        if (cmpStp != null && cmpStp[fieldName] != null)
                            return _almHelper.GetFieldStringRepresentation(cmpStp[fieldName]);
                        else
                            return "";
                    }
                    else
                        return "";
                }

                else if (fieldName.StartsWith("FP_"))
                {
                    if (componentParamId.HasValue)
                    {
                        Mercury.TD.Client.Ota.QC9.ComponentParamFactory componentParamFact = (Mercury.TD.Client.Ota.QC9.ComponentParamFactory)cmp.ComponentParamFactory;

                        Mercury.TD.Client.Ota.QC9.ComponentParam cmpParm = (Mercury.TD.Client.Ota.QC9.ComponentParam)componentParamFact[componentParamId];

                        if (cmpParm != null && cmpParm[fieldName] != null)
                            return _almHelper.GetFieldStringRepresentation(cmpParm[fieldName]);
                        else
                            return "";
                    }
                    else
                        return "";

                }
                else
                    return "";

            }
            catch
            {
                // Any exception while reading a field is swallowed and returned as an empty
                // string, so callers cannot tell a failure from an empty or absent value.
                return "";
            }
        }


        public Dictionary<string, Dictionary<string, string>> GetParentFolderFields(List<string> fieldNames)
        {
            _logger.Trace("GetParentFolderFields::fieldNames(" + fieldNames.LogParam() + ")");
            Dictionary<string, Dictionary<string, string>> grpFldCoF = new Dictionary<string, Dictionary<string, string>>();

            Mercury.TD.Client.Ota.QC9.ComponentFolderFactory componentFolderFactory = (Mercury.TD.Client.Ota.QC9.ComponentFolderFactory)_almHelper.otaTDConn.ComponentFolderFactory;

            // The walk starts from the folder of otaComponent, so that field must already be set.
            // The helper fills grpFldCoF in place, and this method returns that same dictionary.
            CollectParentFolderFieldValues(grpFldCoF, componentFolderFactory, fieldNames, otaComponent.Folder);

            return grpFldCoF;
        }

        public List<Core.API.Interfaces.IUIAction> GetUIActions(string entityType, Nullable<long> almId)
        {
            _logger.Trace("GetUIActions::entityType(" + entityType.LogParam() + ")" +
                                       "  almId(" + almId.LogParam() + ")");

            switch (entityType)
            {
                case "Component":
                    // A null almId becomes an empty string here, because Nullable<long>.ToString()
                    // returns an empty string when there is no value.
                    AlmComponentSetup(almId.ToString(), "", "", true);
                    break;
                case "ComponentFolder":
                    AlmComponentFolderSetup(almId.ToString(), true);
                    break;
                default:
                    // Only Component and ComponentFolder are accepted. Any other value throws
                    // before the action list is read.
                    ArgumentException ex = new ArgumentException("Invalid Entity Type : entType<" + entityType + ">", "entType");
                    throw ex;

            }

            List<Core.API.Interfaces.IUIAction> actList = new List<Core.API.Interfaces.IUIAction>();
            foreach (Core.API.Interfaces.Ruleset.IAction uiAct in this.componentRulesetEntity.ActionList)
            {
                // CheckRules is called with false for each action. Only actions that return true
                // are copied into UIAction models carrying the name and display text.
                if (uiAct.ExecutableSupport.CheckRules(false))
                    actList.Add(new Core.API.Models.UIAction { Name = uiAct.Name, DisplayText = uiAct.DisplayText });
            }

            return actList;
        }

        public List<List<ALM.API.Interfaces.IALMSchemaField>> GetSchemas()
        {
            _logger.Trace("GetSchemas::");
            // A missing connection or a disconnected project throws InvalidOperationException
            // before any schema is read.
            if (_almHelper.otaTDConn == null) throw new InvalidOperationException("No TDConnection for Service");
            if (!_almHelper.otaTDConn.Connected) throw new InvalidOperationException("Not connected to a project");

            List<List<ALM.API.Interfaces.IALMSchemaField>> outputSchemaLst = new List<List<ALM.API.Interfaces.IALMSchemaField>>();
            // Callers rely on position: index 0 holds the component schema, index 1 the step
            // schema and index 2 the parameter schema.
            outputSchemaLst.Add(GetSchema("Component"));
            outputSchemaLst.Add(GetSchema("ComponentStep"));
            outputSchemaLst.Add(GetSchema("ComponentParam"));


            return outputSchemaLst;
        }


        /// <summary>
        /// A new component reports an empty ID instead of reading otaComponent.ID.
        /// </summary>
        public string Id => isNewComponent ? "" : otaComponent.ID.ToString();
        public bool IsEntitySelected()
        {
            _logger.Trace("IsEntitySelected::");
            // Delegates to the overload with the fixed entity type Component.
            return IsEntitySelected("Component");
        }

    }
}
