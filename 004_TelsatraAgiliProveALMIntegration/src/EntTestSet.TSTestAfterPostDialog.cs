using System;
using System.Runtime.CompilerServices;
using log4net;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service;
using Telsatra.AgiliProve.ALM.API.Ruleset;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.Analyzer.Log;
using Microsoft.CodeAnalysis.Emit;
using Telsatra.AgiliProve.ALM.Integration.Helpers;
using Telsatra.AgiliProve.Core.API.Interfaces.System;

namespace Telsatra.AgiliProve.ALM.Integration.Service
{
    /// <summary>
    /// Code that handles events in TestSet Module.
    /// This is the Gateway between the GUI and the APIs.
    /// </summary>
    partial class EntTestSet : IEntTestSet, IVirtualFieldSupport
    {
        #region Events Area
        #region public void TSTest_AfterPost(object TestLabFolder_Fields, object TestSet_Fields, object TSTest_Fields)

        /// <summary>
        /// Occurs after a new TSTest (test instance) has been created and saved to the project. 
        /// </summary>
        /// <param name="TestLabFolder_Fields">This is the current Test Lab Folder</param>
        /// <param name="TestSet_Fields">This is the current Test Set Fields</param>
        /// <param name="TSTest_Fields">This is the current test instance</param>
        [FieldsParameter("TestLabFolder_Fields,TestSet_Fields,TSTest_Fields")]
        public void TSTest_AfterPost(object TestLabFolder_Fields, object TestSet_Fields, object TSTest_Fields)
        {
            // The trace logs all three field sets before any processing, so the input is still
            // recorded if setup fails.
            _logger.Trace($"TSTest_AfterPost::TestLabFolder_Fields({TestLabFolder_Fields.LogFields()})  TestSet_Fields({TestSet_Fields.LogFields()})  TSTest_Fields({TSTest_Fields.LogFields()})");

            try
            {
                string testSetId = null;
                string tsTestId = null;
                SetupTestSetFields(TestSet_Fields, TSTest_Fields, out testSetId, out tsTestId);
                almContext.TestSetSystemEntitySupport.AlmOtaTestSetSetup(testSetId, tsTestId);

                // Local variables are cleared after the field data is loaded and before the
                // AfterPost rules run, so each event starts without leftover values.
                almContext.RulesetContext.ResetLocalVariables();
                almContext.TestSetSystemEntitySupport.AfterPost("TSTest");
                //UpdateTestLabFieldsCollections should be called after SetupTestLabFolderFields ans SetupTestSetFields fields.
                UpdateTestLabFieldsCollections("TSTest");
                // Post-processing comes last so it works on the refreshed field collections.
                IntegrationHelper.DoPostProcessing(almContext);
            }
            catch (UIActionResponseException ex)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(ex);
            }
            catch (Exception ex)
            {
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "TSTest_AfterPost Failed");
            }
        }
        #endregion

        #region public void DialogBox(object TestLabFolder_Fields, object TestSet_Fields, object TSTest_Fields, string name, bool isOpen)

        /// <summary>
        /// This is called when a modal window is opened or closed. Example DialogBoxes are the File dialog and “New Favorites”. 
        /// This event does not fire for a modeless window such as the Design Steps editor.
        /// </summary>
        /// <param name="TestLabFolder_Fields">This is the current Test Lab Folder</param>
        /// <param name="TestSet_Fields">This is the current Test Set Fields</param>
        /// <param name="TSTest_Fields">This is the current test instance</param>
        /// <param name="name">Name of the dialog that is opening or closing</param>
        /// <param name="isOpen">True indicating dialog is being opened; False if dialog is being closed.</param>
        [FieldsParameter("TestLabFolder_Fields,TestSet_Fields,TSTest_Fields")]
        public void DialogBox(object TestLabFolder_Fields, object TestSet_Fields, object TSTest_Fields, string name, bool isOpen)
        {
            _logger.Trace($"DialogBox::TestLabFolder_Fields({TestLabFolder_Fields.LogFields()})  TestSet_Fields({TestSet_Fields.LogFields()})  TSTest_Fields({TSTest_Fields.LogFields()})  name({name.LogParam()})  isOpen({isOpen.LogParam()})");

            try
            {
                // The flag is updated before the branch below reads it, so the New TestSet
                // dialog's own open event already takes the test set path and its close event
                // already returns to the folder path.
                if (name.Equals("New TestSet"))
                {
                    isNewTestSetDialog = isOpen;
                }
                // The flag is true while either defect dialog is open and false once a close event
                // for either arrives.
                if ((name.Equals("Bug Details") || name.Equals("New Bug")))
                {
                    isDefectForward = isOpen;
                }

                // The folder-only setup runs only when a folder is selected and no New TestSet
                // dialog is open. While that dialog is open, test set and test instance fields are
                // collected even if a folder is selected.
                if (isFolder && !isNewTestSetDialog)
                {
                    string testSetFolderId = null;
                    SetupTestLabFolderFields(TestLabFolder_Fields, out testSetFolderId);
                    almContext.TestSetSystemEntitySupport.AlmOtaTestLabFolderSetup(testSetFolderId);
                }
                else
                {
                    string testSetId = null;
                    string tsTestId = null;
                    SetupTestSetFields(TestSet_Fields, TSTest_Fields, out testSetId, out tsTestId);
                    almContext.TestSetSystemEntitySupport.AlmOtaTestSetSetup(testSetId, tsTestId);
                }

                // Local variables are cleared before the rules run, so values left over from an
                // earlier event are not seen by this dialog's rules.
                almContext.RulesetContext.ResetLocalVariables();
                almContext.TestSetSystemEntitySupport.DialogBox(name, isOpen);

                // This must test the same condition as the setup branch above, so the collection
                // that is refreshed matches the fields that were just loaded.
                if (isFolder && !isNewTestSetDialog)
                {
                    UpdateTestLabFieldsCollections("TestLabFolder");
                }
                else
                {
                    UpdateTestLabFieldsCollections("TestSet");
                }
            }
            catch (UIActionResponseException ex)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(ex);
            }
            catch (Exception ex)
            {
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "TestPlan DialogBox Failed");
            }
        }
        #endregion
        #endregion

        #region Common Area
        /// <summary>
        /// This ignores the parameters and always returns true, whatever callName is given.
        /// </summary>
        public bool GenericCall(string callName, object parameters)
        {
            _logger.Trace($"GenericCall::callName({callName.LogParam()})  parameters(parameters-dynamic)");

            return true;
        }
        #endregion
    }
}
