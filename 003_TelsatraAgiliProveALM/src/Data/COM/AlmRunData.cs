/*
 * Tracks the currently selected run and step from the Quality Center OTA COM API and converts a
 * run's steps into AgiliProve entity models. AlmRunSetup chooses the current run and step by id.
 * It reuses the cached OTA objects when the ids match, and it sets the new-run and new-step flags.
 * AlmOtaSetup and AlmOtaSetupStep inject OTA objects directly. GetRunSteps walks each step of a
 * given run and copies non-empty schema fields, attachment details and linked defects into
 * RunStepEntity objects, which it appends to the run entity. The connection, field formatting and
 * defect-link copying all come from the shared AlmHelperCOM.
 */
#define TRACE

using System;
using System.Collections.Generic;

#region QualityCenter Client References
using Mercury.TD.Client.Ota.QC9;
#endregion


using Telsatra.Analyzer.Log;

using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.Ruleset;

using log4net;

using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Helper;

using Telsatra.AgiliProve.Core.API.Interfaces.Factories;
using Telsatra.AgiliProve.Core.API.Factories;


namespace Telsatra.AgiliProve.ALM.Data.COM
{
    [AnalyzeLogging()]
    public partial class AlmRunData:IAlmRunData, ISystemEntitySupportLockable
    {
        private bool Stash_isNewRun;
        private bool Stash_isNewStep;
        private Run Stash_otaRun;
        private Step Stash_otaStep;

        private AlmHelperCOM _almHelper = null;


        //* Ruleset Based Implementation
        private IRulesetContext _rulesetContext = null;

        private IRulesetEntity runRulesetEntity = null;

        

        /// <summary>
        /// Cached current run and step. AlmRunSetup fetches a new one only when the requested id
        /// differs from the cached object's ID.
        /// </summary>
        private Run otaRun = null;
        private Step otaStep = null;
        


        /// <summary>
        /// isNewRun is set when AlmRunSetup gets an empty runId. isNewStep is set only when a run
        /// is present and stepId is empty, so an empty runId leaves isNewStep unchanged.
        /// </summary>
        private bool isNewRun = false;
        private bool isNewStep = false;

        private IModelFactory<IALMSchemaField> schemaFieldFactory = null;
        private IModelFactory<IRunEntity> runEntityFactory = null;
        private IModelFactory<IEntityField> entityFieldFactory = null;

        public AlmRunData(AlmHelperCOM almHelper)
        {
            _logger.Trace("<constructor>AlmRunData::almHelper(" + Log4NetExtensions.LogParam(almHelper) + ")");
            _almHelper = almHelper;

            schemaFieldFactory = new ModelFactory<ALMSchemaField>();
            runEntityFactory = new ModelFactory<RunEntity>();
            entityFieldFactory = new ModelFactory<EntityField>();
        }

        

        

        #region Properties

        /// <summary>
        /// Each assignment also looks up the "Run" ruleset entity from the new context, so
        /// runRulesetEntity always follows the latest context.
        /// </summary>
        public IRulesetContext RulesetContext { get { return _rulesetContext; } set { _rulesetContext = value; runRulesetEntity = value.GetRulesetEntity("Run"); } }

        /// <summary>
        /// Returns the current Run
        /// </summary>
        /// <returns></returns>
        public Run GetOtaRun()
        {
            _logger.Trace("GetOtaRun::");
            return otaRun;
        }
        /// <summary>
        /// Returns the current Step
        /// </summary>
        /// <returns></returns>
        public Step GetOtaStep()    
        {
            _logger.Trace("GetOtaStep::");
            return otaStep;
        }

        /// <summary>
        /// Returns true if we have a current Run
        /// </summary>
        /// <returns></returns>
        public bool IsRunSelected()
        {
            _logger.Trace("IsRunSelected::");
            return otaRun != null;
        }

        /// <summary>
        /// System Entity Lock
        /// </summary>
        public IVirtualFieldSupport VirtualFieldSupport { get; set; }

        public string EntityType { get { return "Run"; } }

        #endregion

        #region API Methods
  
        public void AlmOtaSetup(Run otaRun)
        {
            _logger.Trace("AlmOtaSetup::otaRun(" + Log4NetExtensions.LogParam(otaRun) + ")");
            // The step is not cleared here, so a step selected under a previous run stays current
            // until AlmOtaSetupStep or AlmRunSetup replaces it.
            isNewRun = false;
            this.otaRun = otaRun;
        }

        public void AlmOtaSetupStep(Step otaStep)
        {
            _logger.Trace("AlmOtaSetupStep::otaStep(" + Log4NetExtensions.LogParam(otaStep) + ")");
            this.otaStep = otaStep;
        }

        public void GetRunSteps(IRunEntity runEntity, Run otaRun)
        {
            _logger.Trace("GetRunSteps::runEntity(" + Log4NetExtensions.LogParam(runEntity) + ")  otaRun(" + Log4NetExtensions.LogParam(otaRun) + ")");

            // The Step schema decides which fields are read from each OTA step. Fields not listed
            // in it are never copied.
            var schema = GetSchema("Step");


            StepFactory otaStepFactory = otaRun.StepFactory as StepFactory;
            List otaSteps = otaStepFactory.NewList("[force_refresh]");

            // OTA collections are 1-based, so the index runs from 1 to Count inclusive.
            for(int i=1; i <= otaSteps.Count; i++)
            {
                Step otaStep = otaSteps[i] as Step;
            
                IRunStepEntity runStepEntity = new RunStepEntity();

                runStepEntity.AlmId = otaStep.ID;
                runStepEntity.Name = otaStep.Name;
 

                // Fields is created here for each step. Attachments and LinkedDefects are filled
                // on the collections the RunStepEntity already holds.
                runStepEntity.Fields = new List<IEntityField>();

                foreach(var schemaField in schema)
                {
                    // Any exception while reading or formatting one field is swallowed. Only that
                    // field is skipped, and the remaining fields and steps are still processed.
                    try
                    {
                        var rawValue = otaStep[schemaField.ALMFldName];

                        string value = _almHelper.GetFieldStringRepresentation(rawValue, schemaField.ALMType);

                        // Values whose string form is empty are left out, so Fields holds only
                        // populated fields.
                        if(value.Length > 0)
                        {
                           

                            try
                            {
                                runStepEntity.Fields.Add(GetNewEntityField(schemaField.ALMFldName, value));
                            }
                            catch(Exception e)
                            {
                                _logger.WarnFormat("Problem adding field to TSTest: FieldName({0}) Value ({1})", schemaField.ALMFldName, value);
                                _logger.Warn("Exception", e);
                            }
                        }

                    } 
                    catch(Exception e)
                    {
                    }
                }

                AttachmentFactory stepAttachmentFactory = otaStep.Attachments as AttachmentFactory;
                List stepAttachments = stepAttachmentFactory.NewList("");
                // This loop is 1-based as well. Size and modification time are stored as their
                // ToString text, and IsImage is judged from the attachment name alone.
                for (int a=1; a <= stepAttachments.Count; a++)
                {
                    Attachment attachment = stepAttachments[a] as Attachment;

                    IALMAttachment agiliATestAttachment = new ALMAttachment();

                    agiliATestAttachment.Name = attachment[0];
                    agiliATestAttachment.Size = attachment.FileSizeEx.ToString();
                    agiliATestAttachment.Modified = attachment.LastModified.ToString();
                    agiliATestAttachment.IsImage = ImageHelper.IsImage(agiliATestAttachment.Name);

                    runStepEntity.Attachments.Add(agiliATestAttachment);
                }

                LinkFactory otaLinkedDefectFactory = otaStep.BugLinkFactory as LinkFactory;
                // The helper adds the step's linked defects into runStepEntity.LinkedDefects in
                // place.
                _almHelper.AddDefectLinks(otaLinkedDefectFactory, runStepEntity.LinkedDefects);

                // Steps are appended in the order the OTA list returns them, after any steps
                // already in runEntity.Steps.
                runEntity.Steps.Add(runStepEntity);

            }
        }
        /// <summary>
        /// Method to check if a particular entity exists
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool AlmEntityExists(string id)
        {
            _logger.Trace("AlmEntityExists::id(" + Log4NetExtensions.LogParam(id) + ")");

            RunFactory runFactory = (RunFactory)_almHelper.otaTDConn.RunFactory;

            // Parsing the id and looking up the run happen outside the try, so a non-numeric id
            // throws to the caller instead of returning false.
            Run run = (Run)runFactory[Int64.Parse(id)];

            bool found = true;

            // Existence is probed by reading Name. If that access throws, the run is reported as
            // missing.
            try
            {
                string name = run.Name;
            }
            catch
            {
                found = false;
            }

            return found;
        }

        /// <summary>
        /// Example: the cached run has ID 42. Calling with "42" and "" keeps that run, clears
        /// otaStep and sets isNewStep. Calling with "43" and "7" fetches run 43, drops the old
        /// step, then fetches step 7 from run 43.
        /// </summary>
        public void AlmRunSetup(string runId, string stepId, bool doRefresh = false)
        {



            _logger.Trace("AlmRunSetup::runId(" + Log4NetExtensions.LogParam(runId) + ")  stepId(" + Log4NetExtensions.LogParam(stepId) + ")  doRefresh(" + Log4NetExtensions.LogParam(doRefresh) + ")");

            // If we don't have a runId then we must be creating a new run
            if(String.IsNullOrEmpty(runId))
            {
                isNewRun = true;
                otaRun = null;
                otaStep = null;
            }
            else
            {
                isNewRun = false;

                // The id is compared as text, so "042" does not match ID 42 and causes a refetch.
                if(otaRun == null || !otaRun.ID.ToString().Equals(runId))
                {
                    RunFactory otaRunFactory = _almHelper.otaTDConn.RunFactory;
                    otaRun = otaRunFactory[runId];

                    // The cached step belonged to the previous run, so it is cleared before any
                    // step lookup.
                    otaStep = null;
                }

                // The refresh applies to the cached run as well as a freshly fetched one.
                if(doRefresh) otaRun.Refresh();

                if (otaRun != null)
                {
                    if (String.IsNullOrEmpty(stepId))
                    {
                        otaStep = null;
                        isNewStep = true;
                    }
                    else
                    {
                        isNewStep = false;
                        // The step is fetched only when it differs from the cached one, and always
                        // from the current run's step factory.
                        if(otaStep == null || !otaStep.ID.ToString().Equals(stepId))
                        {
                            otaStep = otaRun.StepFactory[stepId];
                        }
                        
                    }
                }
            }
        }
        #endregion
    }
}
