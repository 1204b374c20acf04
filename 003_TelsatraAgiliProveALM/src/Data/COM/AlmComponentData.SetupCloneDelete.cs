/*
 * Selects ALM component folders and component steps as COM objects held in shared fields, and
 * clones, inspects or deletes the selected component. Folder setup clears the component, step and
 * parameter selections and their new-item flags, then either marks a new folder or loads an
 * existing one. Step setup looks the step up through the selected component's step factory, so a
 * component must be selected first. Clone copies the selected component into its own folder, finds
 * the copy by name and returns its id. Deletion is carried out only for components; the other
 * sub-entity types throw.
 */
using Mercury.TD.Client.Ota.QC9;
using System;
using System.Collections.Generic;
using log4net;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.Core.API.Exceptions;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.InteropServices;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    /// <summary>
    /// Collects all of the data access logic for ALM Components
    /// </summary>
    ///
    /// <threadsafety instance="false"/>
    public partial class AlmComponentData : IAlmComponentData
    {

        /// <inheritdoc/>
        public void AlmComponentStepSetup(String componentStepId, bool doRefresh = false)
        {
            _logger.Trace("AlmComponentStepSetup::componentStepId(" + componentStepId.LogParam() + ")" + "  doRefresh(" + doRefresh.LogParam() + ")");

            var otaFactory = (ComponentStepFactory)otaComponent.ComponentStepFactory;
            // The cached step is kept when its ID, compared as a string, matches the requested id,
            // e.g. a cached ID 12 and "12"; otherwise it is fetched again from the factory.
            if ((otaComponentStep == null) || !otaComponentStep.ID.ToString().Equals(componentStepId))
            {
                otaComponentStep = (ComponentStep)otaFactory[componentStepId];
            }

        }


        /// <inheritdoc/>
        public void AlmComponentFolderSetup(string componentFolderId, bool doRefresh = false)
        {
            _logger.Trace("AlmComponentFolderSetup::componentFolderId(" + componentFolderId.LogParam() + ")" + "  doRefresh(" + doRefresh.LogParam() + ")");

            try
            {
                _logger.Info("AlmOtaTestFolderSetup :: testFolderId(" + componentFolderId.LogParam() + ")");

                // Child selections from a previously selected folder are dropped so that later
                // calls cannot act on a component, step or parameter outside the new folder.
                otaComponent = null;
                otaComponentStep = null;
                otaComponentParam = null;

                isNewComponent = false;
                isNewComponentStep = false;
                isNewComponentParam = false;


                // A null or empty id means a folder is about to be created, so no folder object is
                // held.
                if (string.IsNullOrEmpty(componentFolderId))
                {
                    isNewComponentFolder = true;
                    otaComponentFolder = null;
                }
                else
                {
                    isNewComponentFolder = false;
                    var ComponentFolderFactory = (ComponentFolderFactory)_almHelper.otaTDConn.ComponentFolderFactory;

                    otaComponentFolder = (ComponentFolder)ComponentFolderFactory[componentFolderId];
                    // The folder is reloaded only on request; otherwise the factory's object is
                    // used as returned.
                    if (doRefresh)
                        otaComponentFolder.Refresh();
                }

            }
            catch (UIActionResponseException)
            {
                throw;
            }
        }

        /// <inheritdoc/>
        public String Clone(String entType)
        {
            _logger.Trace("Clone::entType(" + entType.LogParam() + ")");

            // The comparison is ordinal and case-sensitive, so "component" is rejected.
            if (entType != "Component")
            {
                var ex = new ArgumentException("Invalid entity type for clone: " + entType + ".", "entType");
                _logger.Error(ex.Message, ex);
                throw ex;
            }

            // Clone works on the component chosen by an earlier setup call; without one there is
            // nothing to copy.
            if (otaComponent == null)
            {
                var invalidOpException = new InvalidOperationException("No component selected for clone.");
                _logger.Warn(invalidOpException.Message, invalidOpException);
                throw invalidOpException;
            }

            string reportedName = "";
            string currentName = otaComponent.Name;

            ComponentFolder cFolder = (ComponentFolder)otaComponent.Folder;

            ComponentFactory otaComponentFactory = (ComponentFactory)cFolder.ComponentFactory;
            ISupportCopyPaste copy = (ISupportCopyPaste)otaComponentFactory;

            // The copy is pasted back into the source component's own folder, so the clone lands
            // next to the original.
            String clipBoard = (String)copy.CopyToClipBoard(otaComponent.ID.ToString(), 0, "");

            try
            {
                copy.PasteFromClipBoard(clipBoard, cFolder.ID.ToString(), 0, -1);
            }
            catch (System.Runtime.InteropServices.COMException comEx)
            {
                // Only this COM error is treated as carrying the clone's name; any other paste
                // failure is wrapped in an InvalidOperationException and rethrown.
                if (comEx.ErrorCode == unchecked((int)0x80041B59))
                {
                    // The name is taken from the text after the first newline, e.g.
                    // "text\nLogin_Copy_1" gives "Login_Copy_1". Without a newline, IndexOf
                    // returns -1 and the whole message is used.
                    int end = comEx.Message.IndexOf('\n');
                    reportedName = comEx.Message.Substring(end + 1); 
                }
                else
                {
                    var ex = new InvalidOperationException("Error creating component clone.", comEx);
                    _logger.Error(ex.Message, ex);
                    throw ex;
                }
            }
            
            // When the paste did not raise that error, no new name was reported, so any name that
            // begins with the source name is looked up and the newest one is taken below. When a
            // name was reported but does not begin with the source name, the source name is kept
            // and only the "_Copy..." suffix is taken from it, e.g. "Login" with "Log_Copy_2"
            // gives "Login_Copy_2".
            if (reportedName.Length == 0)
                reportedName = currentName + "*";

            if (!reportedName.StartsWith(currentName))
            {
                // When the reported name holds no "_Copy", LastIndexOf returns -1 and Substring
                // throws ArgumentOutOfRangeException.
                int start = reportedName.LastIndexOf("_Copy");

                reportedName = currentName + reportedName.Substring(start);        
            }


            // The clone is looked up by name in the factory of the source component's folder; the
            // quotes make the filter match the whole name as a literal, and the newest id comes
            // first, so a trailing "*" finds the copy rather than the source.
            TDFilter cFilter = (TDFilter)otaComponentFactory.Filter;
            ((ITDFilter2)cFilter)["CO_NAME"] = "\"" + reportedName + "\"";
            cFilter.set_Order("CO_ID", 1);
            cFilter.set_OrderDirection("CO_ID", 1);

            List cComponents = cFilter.NewList();
            try
            {
                // Index 1 is the first entry of the list, which is the newest match under the
                // descending id order. An empty list or a failed cast is wrapped as "Could not
                // find cloned component."
                Component clonedComponent = (Component)cComponents[1];
                String newId = clonedComponent.ID.ToString();

                return newId;
            }
            catch (Exception ex)
            {
                var ex2 = new InvalidOperationException("Could not find cloned component.", ex);
                _logger.Error(ex2.Message, ex2);
                throw ex2;
            }
        }

        /// <inheritdoc/>
        public bool ComponentUsedByTest()
        {
            _logger.Trace("ComponentUsedByTest::");

            // With no component selected, the method reports unused instead of throwing.
            if (otaComponent == null)
                return false;

            else
                return ((ISupportAssetRelations3)otaComponent).UsedBy.Count > 0 ? true : false;
        }

        /// <inheritdoc/>
        public void DeleteCurrentEntity(string subEntityType = null)
        {
            _logger.Trace("DeleteCurrentEntity::subEntityType(" + subEntityType.LogParam() + ")");

            // A null subEntityType matches no case and ends in the ArgumentException below.
            switch (subEntityType)
            {
                case "ComponentFolder":
                    throw new NotImplementedException("DeleteCurrentEntity not implemented for subEntityType <" + subEntityType + ">");
                
                case "Component":
                    // The removal goes through the connection-level component factory rather than
                    // the folder's factory, and uses the Id property of this instance as the key.
                    var ComponentFactory = (ComponentFactory)_almHelper.otaTDConn.ComponentFactory;
                    ComponentFactory.RemoveItem(Id);
                    break;

                case "ComponentStep":
                    throw new NotImplementedException("DeleteCurrentEntity not implemented for subEntityType <" + subEntityType + ">");

                case "ComponentParam":
                    throw new NotImplementedException("DeleteCurrentEntity not implemented for subEntityType <" + subEntityType + ">");


                default:
                    throw new ArgumentException("Entity Type <" + subEntityType + "> is not valid for DeleteCurrentEntity in ComponentSystemEntitySupport");
            }

        }


    }
}
