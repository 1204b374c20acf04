/*
 * Connects a test-set record to the ruleset engine. Most members write a trace line and pass the
 * call to the IAlmTestSetData object, which is read from ALMSystemSupport.AlmHelper on every
 * access. Lifecycle events run rule sets fetched from the cached "TestSet" ruleset entity; these
 * events are field edits, creation, moves, posting, deletion, module entry and exit, and adding or
 * removing tests. Each rule-driven method uses the same loop: run verifications and/or
 * consequences, and if a UIActionResponseException escapes, let
 * almSystemSupport.HandleUIActionResponse choose success, refusal or a full rerun. A null
 * sub-entity type means "TestSet", and the rule set name is chosen from the "TestLabFolder",
 * "TestSet" and "TSTest" variants.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Reflection;

using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;

using Telsatra.AgiliProve.ALM.Data;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using Telsatra.Analyzer.Log;


namespace Telsatra.AgiliProve.ALM.API.Ruleset
{


    [AnalyzeLoggingAttribute()]
    public class TestSetSystemEntitySupport : AbstractALMSystemEntitySupport, ITestSetSystemEntitySupport
    {
        /// <summary>
        /// One logger is shared by every instance and is assigned once in the static constructor.
        /// The instance code can therefore trace without a null check.
        /// </summary>
        private static ILog _logger;
        #region Constructors
        static TestSetSystemEntitySupport()
        {
            // Inside the static constructor the declaring type is this class, so the logger name
            // is the class's full type name. Log configuration can raise or silence this class's
            // trace output on its own.
            _logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
        }

        /// <summary>
        /// The ruleset context must already be usable here, because the "TestSet" ruleset entity is
        /// looked up at construction. If it were not, the cached field would hold whatever the
        /// context returns at this moment.
        /// </summary>
        public TestSetSystemEntitySupport(IALMSystemSupport almSystemSupport)
        {
            _logger.Trace("<constructor>TestSetSystemEntitySupport::almSystemSupport(" + Log4NetExtensions.LogParam(almSystemSupport) + ")");
            // The passed support object is stored before the lookup on the next line reads its
            // RulesetContext.
            this.almSystemSupport = almSystemSupport;
            testSetRulesetEntity = almSystemSupport.RulesetContext.GetRulesetEntity("TestSet");
        }
        #endregion Constructors

        /// <summary>
        /// The data object is fetched again on every read and never cached. If the helper switches
        /// to a different test-set data object, every forwarding member here acts on the new one.
        /// If the helper holds something that is not an IAlmTestSetData, the cast yields null and
        /// forwarding members throw NullReferenceException.
        /// </summary>
        public IAlmTestSetData AlmTestSetData
        {
            get { return (ALMSystemSupport.AlmHelper.AlmTestSetData as IAlmTestSetData); }
        }


        /// <summary>
        /// This is the "TestSet" ruleset entity that every rule-driven method reads field mappings
        /// and executable supports from. Only the constructor and ResetRulesetEntity assign it, so
        /// it stays stale until a reset.
        /// </summary>
        IRulesetEntity testSetRulesetEntity;

        /// <summary>
        /// Repeats the constructor's lookup so that later hooks use the definitions the ruleset
        /// context currently holds rather than the ones cached at construction.
        /// </summary>
        public override void ResetRulesetEntity()
        {
            _logger.Trace("ResetRulesetEntity::");
            testSetRulesetEntity = almSystemSupport.RulesetContext.GetRulesetEntity("TestSet");
        }

        #region ISystemEntitySupport Members

        #region Properties
        /// <summary>
        /// Returns the same type name whichever sub-entity (folder, test set or test instance) is
        /// selected in the data object.
        /// </summary>
        public override string EntityType
        {
            get
            {
                return "TestSet";
            }
        }

        /// <summary>
        /// Read from the data object at call time, so the value follows whichever record the data
        /// object currently points at.
        /// </summary>
        public override string Id
        {
            get { return AlmTestSetData.Id; }
        }

        /// <summary>
        /// Read from the data object at call time, like Id.
        /// </summary>
        public override string Name
        {
            get { return AlmTestSetData.Name; }
        }
        #endregion Properties

        /// <summary>
        /// Returns true for every field name, including null or unknown names. The ruleset is not
        /// consulted, and fieldName is used only for the trace line.
        /// </summary>
        public override bool IsFieldVisible(System.String fieldName)
        {
            _logger.Trace("IsFieldVisible::fieldName(" + Log4NetExtensions.LogParam(fieldName) + ")");
            return true;
        }

        /// <summary>
        /// Writes straight to the data object without running FieldCanChange or FieldChange rules.
        /// Those run only if the caller invokes them around this write.
        /// </summary>
        public override void SetFieldValue(System.String fieldName, System.String value)
        {
            _logger.Trace("SetFieldValue::fieldName(" + Log4NetExtensions.LogParam(fieldName) + ")  value(" + Log4NetExtensions.LogParam(value) + ")");
            AlmTestSetData.SetFieldValue(fieldName, value);
        }

        /// <summary>
        /// Same as the two-argument overload, but also passes the schema field description to the
        /// data object unchanged.
        /// </summary>
        public override void SetFieldValue(System.String fieldName, System.String value, IALMSchemaField schemaField)
        {
            _logger.Trace("SetFieldValue::fieldName(" + Log4NetExtensions.LogParam(fieldName) + ")  value(" + Log4NetExtensions.LogParam(value) + ")  schemaField(" + Log4NetExtensions.LogParam(schemaField) + ")");
            AlmTestSetData.SetFieldValue(fieldName, value, schemaField);
        }

        /// <summary>
        /// Reads the value from the data object; no ruleset logic is involved.
        /// </summary>
        public override string GetFieldValue(System.String fieldName)
        {
            _logger.Trace("GetFieldValue::fieldName(" + Log4NetExtensions.LogParam(fieldName) + ")");
            return AlmTestSetData.GetFieldValue(fieldName);
        }

        /// <summary>
        /// Overload that passes the schema field description along with the name.
        /// </summary>
        public override string GetFieldValue(System.String fieldName, IALMSchemaField schemaField)
        {
            _logger.Trace("GetFieldValue::fieldName(" + Log4NetExtensions.LogParam(fieldName) + ")  schemaField(" + Log4NetExtensions.LogParam(schemaField) + ")");
            return AlmTestSetData.GetFieldValue(fieldName, schemaField);
        }

        /// <summary>
        /// Returns the id of the selected item of the given sub-entity type as a string.
        /// CreateFolderStructure relies on this with "TestLabFolder" and parses the result as an
        /// int.
        /// </summary>
        public override string GetEntityId(System.String subEntityType)
        {
            _logger.Trace("GetEntityId::subEntityType(" + Log4NetExtensions.LogParam(subEntityType) + ")");
            return AlmTestSetData.GetEntityId(subEntityType);
        }

        /// <summary>
        /// Ordinary lock state from the data object, queried separately from the hard-lock methods
        /// below.
        /// </summary>
        public override bool IsLocked()
        {
            _logger.Trace("IsLocked::");
            return AlmTestSetData.IsLocked();
        }

        /// <summary>
        /// AddHardLock, RemoveHardLock and IsHardLocked pass straight to the matching data-object
        /// methods; this class keeps no lock state of its own.
        /// </summary>
        public void AddHardLock()
        {
            _logger.Trace("AddHardLock::");
            AlmTestSetData.AddHardLock();
        }

        public void RemoveHardLock()
        {
            _logger.Trace("RemoveHardLock::");
            AlmTestSetData.RemoveHardLock();
        }

        public bool IsHardLocked()
        {
            _logger.Trace("IsHardLocked::");
            return AlmTestSetData.IsHardLocked();
        }

        /// <summary>
        /// Only writes a trace line. No rule runs before a field is modified for this entity.
        /// </summary>
        public override void PreFieldModifyHook(System.String fieldName)
        {
            _logger.Trace("PreFieldModifyHook::fieldName(" + Log4NetExtensions.LogParam(fieldName) + ")");
        }


        /// <summary>
        /// Asks the data object to reload. The cached ruleset entity is left alone, so use
        /// ResetRulesetEntity for that.
        /// </summary>
        public override void Refresh()
        {
            _logger.Trace("Refresh::");
            AlmTestSetData.Refresh();
        }

        /// <summary>
        /// The parameterless form checks the "TestSet" sub-entity by delegating to the overload
        /// below.
        /// </summary>
        public override bool IsEntitySelected()
        {
            _logger.Trace("IsEntitySelected::");
            return IsEntitySelected("TestSet");
        }

        /// <summary>
        /// Delegates the selection check to the data object. verifyEntitySelected uses it to guard
        /// operations that need a selected item of a given type.
        /// </summary>
        public override bool IsEntitySelected(System.String subEntityType)
        {
            _logger.Trace("IsEntitySelected::subEntityType(" + Log4NetExtensions.LogParam(subEntityType) + ")");
            return AlmTestSetData.IsEntitySelected(subEntityType);
        }

        /// <summary>
        /// Decides whether a field may take newValue. An unmapped field falls back to the
        /// entity-wide editable flag. A mapped field that is not editable is refused without
        /// running any rule. A mapped, editable field is allowed only if its FieldCanChange
        /// verifications and consequences both complete, or if the UI-response handler settles the
        /// outcome.
        /// </summary>
        public override bool FieldCanChange(System.String fieldName, System.String newValue)
        {
            _logger.Trace("FieldCanChange::fieldName(" + Log4NetExtensions.LogParam(fieldName) + ")  newValue(" + Log4NetExtensions.LogParam(newValue) + ")");
            // The proposed value is published as the local ruleset variable "NewValue" before any
            // rule runs, so verifications can test it. A null value becomes an empty string, so
            // rules always read a string.
            almSystemSupport.RulesetContext.SetVariable("NewValue", newValue??"", RulesetVarType.Local);
            IField field = null;
            // TryGetValue leaves field null when fieldName has no mapping; the next line relies on
            // that.
            testSetRulesetEntity.FieldMapping.Fields.TryGetValue(fieldName, out field);
            // An unmapped field gets the mapping-wide answer; for example, if
            // FieldMapping.isEditable() is true, any unknown field name is reported as changeable.
            if (field == null) return testSetRulesetEntity.FieldMapping.isEditable();

            if (field.isEditable())
            {
                // Each pass reruns verifications and then consequences from the start. The loop
                // ends only through a return or a throw, so a handler that keeps answering
                // CONTINUE keeps it going.
                while (true)
                {
                    try
                    {
                        // Verifications run first. If one throws, this pass's consequences are
                        // skipped and control goes to the catch.
                        field.FieldCanChange.ExecuteVerifications();
                        field.FieldCanChange.ExecuteConsequences();
                        return true;
                    }
                    // Catch and Handle UI Action Exceptions
                    catch (UIActionResponseException exception)
                    {
                        // The handler's answer becomes the result. TRUE allows the change even
                        // though a rule raised a UI response, FALSE refuses it, and CONTINUE
                        // restarts the pass, for example after the user has answered a prompt.
                        switch (almSystemSupport.HandleUIActionResponse(exception, "TestSet"))
                        {
                            case HandleUIActionResult.TRUE:
                                return true;
                            case HandleUIActionResult.FALSE:
                                return false;
                            case HandleUIActionResult.CONTINUE:
                                continue;
                            default:
                                // Any other handler result ends the call with
                                // InvalidOperationException. The message carries the response
                                // status, and the UI exception is kept as the inner exception.
                                throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + exception.UIActionResponse.Status.ToString() + ")", exception);
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Runs the FieldChange consequences for a mapped field and does nothing for an unmapped
        /// one. Unlike FieldCanChange there is no verification step and no editable check.
        /// </summary>
        public override void FieldChange(System.String fieldName)
        {
            _logger.Trace("FieldChange::fieldName(" + Log4NetExtensions.LogParam(fieldName) + ")");
            IField field = null;
            testSetRulesetEntity.FieldMapping.Fields.TryGetValue(fieldName, out field);
            if (field == null) return;

            // Same retry loop as FieldCanChange. Because the method returns nothing, TRUE and
            // FALSE both simply end it, and only CONTINUE reruns the consequences.
            while (true)
            {
                try
                {
                    field.FieldChange.ExecuteConsequences();
                    return;
                }
                // Catch and Handle UI Action Exceptions
                catch (UIActionResponseException exception)
                {
                    switch (almSystemSupport.HandleUIActionResponse(exception, "TestSet"))
                    {
                        case HandleUIActionResult.TRUE:
                            return;
                        case HandleUIActionResult.FALSE:
                            return;
                        case HandleUIActionResult.CONTINUE:
                            continue;
                        default:
                            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + exception.UIActionResponse.Status.ToString() + ")", exception);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the creation rules for a sub-entity. The type picks the executable name by
        /// suffixing "New", so null or "TestSet" gives "TestSetNew" and "TSTest" gives "TSTestNew".
        /// </summary>
        public override void New(System.String subEntityType = null)
        {
            _logger.Trace("New::subEntityType(" + Log4NetExtensions.LogParam(subEntityType) + ")");

            IExecutableSupport executableSupport = null;

            // A null type is treated as "TestSet". Any string other than the three cases leaves
            // executableSupport null.
            switch (subEntityType ?? "TestSet")
            {
                case "TestLabFolder":
                    executableSupport = testSetRulesetEntity.GetExecutableSupport("TestLabFolderNew");
                    break;

                case "TestSet":
                    executableSupport = testSetRulesetEntity.GetExecutableSupport("TestSetNew");
                    break;

                case "TSTest":
                    executableSupport = testSetRulesetEntity.GetExecutableSupport("TSTestNew");
                    break;
            }

            // When no executable is found, creation rules are skipped and the method returns
            // quietly.
            if (executableSupport == null) return;

            while (true)
            {
                try
                {
                    // Only consequences run for creation; there is no verification step that could
                    // veto it.
                    executableSupport.ExecuteConsequences();
                    return;
                }
                // Catch and Handle UI Action Exceptions
                catch (UIActionResponseException exception)
                {
                    // TRUE and FALSE both end the call because nothing is returned; CONTINUE
                    // reruns the consequences.
                    switch (almSystemSupport.HandleUIActionResponse(exception, "TestSet"))
                    {
                        case HandleUIActionResult.TRUE:
                            return;
                        case HandleUIActionResult.FALSE:
                            return;
                        case HandleUIActionResult.CONTINUE:
                            continue;
                        default:
                            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + exception.UIActionResponse.Status.ToString() + ")", exception);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the move rules for a sub-entity. The name is built by suffixing "MoveTo", so null
        /// becomes "TestSetMoveTo" and "TestLabFolder" becomes "TestLabFolderMoveTo".
        /// </summary>
        public override void MoveTo(System.String subEntityType = null)
        {
            _logger.Trace("MoveTo::subEntityType(" + Log4NetExtensions.LogParam(subEntityType) + ")");

            IExecutableSupport executableSupport = null;

            switch (subEntityType ?? "TestSet")
            {
                case "TestLabFolder":
                    executableSupport = testSetRulesetEntity.GetExecutableSupport("TestLabFolderMoveTo");
                    break;

                case "TestSet":
                    executableSupport = testSetRulesetEntity.GetExecutableSupport("TestSetMoveTo");
                    break;

                case "TSTest":
                    executableSupport = testSetRulesetEntity.GetExecutableSupport("TSTestMoveTo");
                    break;
            }

            while (true)
            {
                try
                {
                    // Consequences only; the UI-response handling that follows matches the other
                    // void hooks.
                    executableSupport.ExecuteConsequences();
                    return;
                }
                // Catch and Handle UI Action Exceptions
                catch (UIActionResponseException exception)
                {
                    switch (almSystemSupport.HandleUIActionResponse(exception, "TestSet"))
                    {
                        case HandleUIActionResult.TRUE:
                            return;
                        case HandleUIActionResult.FALSE:
                            return;
                        case HandleUIActionResult.CONTINUE:
                            continue;
                        default:
                            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + exception.UIActionResponse.Status.ToString() + ")", exception);
                    }
                }
            }
        }

        /// <summary>
        /// Reports whether saving is allowed. The "CanPost" executable for the sub-entity must
        /// complete its verifications and consequences, or the handler must return TRUE. For
        /// example, CanPost("TSTest") runs "TSTestCanPost" and returns false only if the handler
        /// answers FALSE.
        /// </summary>
        public override bool CanPost(System.String subEntityType = null)
        {
            _logger.Trace("CanPost::subEntityType(" + Log4NetExtensions.LogParam(subEntityType) + ")");
            IExecutableSupport executableSupport = null;

            switch (subEntityType ?? "TestSet")
            {
                case "TestLabFolder":
                    executableSupport = testSetRulesetEntity.GetExecutableSupport("TestLabFolderCanPost");
                    break;

                case "TestSet":
                    executableSupport = testSetRulesetEntity.GetExecutableSupport("TestSetCanPost");
                    break;

                case "TSTest":
                    executableSupport = testSetRulesetEntity.GetExecutableSupport("TSTestCanPost");
                    break;
            }

            while (true)
            {
                try
                {
                    // Verifications run before consequences, so a failing check stops the
                    // consequences of that pass.
                    executableSupport.ExecuteVerifications();
                    executableSupport.ExecuteConsequences();
                    return true;
                }
                // Catch and Handle UI Action Exceptions
                catch (UIActionResponseException exception)
                {
                    switch (almSystemSupport.HandleUIActionResponse(exception, "TestSet"))
                    {
                        case HandleUIActionResult.TRUE:
                            return true;
                        case HandleUIActionResult.FALSE:
                            return false;
                        case HandleUIActionResult.CONTINUE:
                            continue;
                        default:
                            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + exception.UIActionResponse.Status.ToString() + ")", exception);
                    }
                }
            }
        }

        /// <summary>
        /// Saves through the data object without running any rule. The rule hooks around saving are
        /// the separate CanPost and AfterPost methods. subEntityType and keepLocked pass through
        /// unchanged, so null here reaches the data object as null, not "TestSet".
        /// </summary>
        public override void Post(string subEntityType = null, bool keepLocked = false)
        {
            _logger.Trace("Post::subEntityType(" + Log4NetExtensions.LogParam(subEntityType) + ")  keepLocked(" + Log4NetExtensions.LogParam(keepLocked) + ")");
            AlmTestSetData.Post(subEntityType, keepLocked);
        }

        /// <summary>
        /// Runs the "AfterPost" consequences for the sub-entity, for example "TestSetAfterPost"
        /// when the type is null. It has no verification step.
        /// </summary>
        public override void AfterPost(System.String subEntityType = null)
        {
            _logger.Trace("AfterPost::subEntityType(" + Log4NetExtensions.LogParam(subEntityType) + ")");
            IExecutableSupport executableSupport = null;

            switch (subEntityType ?? "TestSet")
            {
                case "TestLabFolder":
                    executableSupport = testSetRulesetEntity.GetExecutableSupport("TestLabFolderAfterPost");
                    break;

                case "TestSet":
                    executableSupport = testSetRulesetEntity.GetExecutableSupport("TestSetAfterPost");
                    break;

                case "TSTest":
                    executableSupport = testSetRulesetEntity.GetExecutableSupport("TSTestAfterPost");
                    break;
            }

            while (true)
            {
                try
                {
                    executableSupport.ExecuteConsequences();
                    return;
                }
                // Catch and Handle UI Action Exceptions
                catch (UIActionResponseException exception)
                {
                    switch (almSystemSupport.HandleUIActionResponse(exception, "TestSet"))
                    {
                        case HandleUIActionResult.TRUE:
                            return;
                        case HandleUIActionResult.FALSE:
                            return;
                        case HandleUIActionResult.CONTINUE:
                            continue;
                        default:
                            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + exception.UIActionResponse.Status.ToString() + ")", exception);
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern as CanPost with the "CanDelete" executables: true when verifications and
        /// consequences both complete, otherwise whatever the UI-response handler decides.
        /// </summary>
        public override bool CanDelete(System.String subEntityType = null)
        {
            _logger.Trace("CanDelete::subEntityType(" + Log4NetExtensions.LogParam(subEntityType) + ")");
            IExecutableSupport executableSupport = null;

            switch (subEntityType ?? "TestSet")
            {
                case "TestLabFolder":
                    executableSupport = testSetRulesetEntity.GetExecutableSupport("TestLabFolderCanDelete");
                    break;

                case "TestSet":
                    executableSupport = testSetRulesetEntity.GetExecutableSupport("TestSetCanDelete");
                    break;

                case "TSTest":
                    executableSupport = testSetRulesetEntity.GetExecutableSupport("TSTestCanDelete");
                    break;
            }

            while (true)
            {
                try
                {
                    // Verifications first; a thrown UI response skips this pass's consequences and
                    // goes to the handler.
                    executableSupport.ExecuteVerifications();
                    executableSupport.ExecuteConsequences();
                    return true;
                }
                // Catch and Handle UI Action Exceptions
                catch (UIActionResponseException exception)
                {
                    switch (almSystemSupport.HandleUIActionResponse(exception, "TestSet"))
                    {
                        case HandleUIActionResult.TRUE:
                            return true;
                        case HandleUIActionResult.FALSE:
                            return false;
                        case HandleUIActionResult.CONTINUE:
                            continue;
                        default:
                            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + exception.UIActionResponse.Status.ToString() + ")", exception);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes through the data object. No CanDelete rule runs here, so the caller must ask
        /// CanDelete first if a rule veto is wanted.
        /// </summary>
        public override void DeleteCurrentEntity(System.String subEntityType = null)
        {
            _logger.Trace("DeleteCurrentEntity::subEntityType(" + Log4NetExtensions.LogParam(subEntityType) + ")");
            AlmTestSetData.DeleteCurrentEntity(subEntityType);
        }

        public override bool CanAddComment(System.String subEntityType = null)
        {
            _logger.Trace("CanAddComment::subEntityType(" + Log4NetExtensions.LogParam(subEntityType) + ")");
            throw new NotImplementedException("ALM Add Comment not yet implemented.");
        }

        /// <summary>
        /// Passes the action name to the data object and returns its response unchanged.
        /// </summary>
        public override IUIActionResponse DoUIAction(string UIActionName)
        {
            _logger.Trace("DoUIAction::UIActionName(" + Log4NetExtensions.LogParam(UIActionName) + ")");
            return AlmTestSetData.DoUIAction(UIActionName);
        }



        /// <summary>
        /// Every dialog name uses the single "TestSetDialog" executable. The name and open flag go
        /// with it to the inherited HandleDialogBox.
        /// </summary>
        public override void DialogBox(System.String name, System.Boolean isOpen)
        {
            _logger.Trace("DialogBox::name(" + Log4NetExtensions.LogParam(name) + ")  isOpen(" + Log4NetExtensions.LogParam(isOpen) + ")");
            IExecutableSupport executableSupport = testSetRulesetEntity.GetExecutableSupport("TestSetDialog");
            HandleDialogBox(name, isOpen, executableSupport);
        }

        /// <summary>
        /// Runs the "TestSetEnterModule" consequences. The lookup sits inside the loop, so each
        /// CONTINUE retry fetches the executable again from the cached ruleset entity.
        /// </summary>
        public void EnterModule()
        {
            _logger.Trace("EnterModule::");
            while (true)
            {
                IExecutableSupport executableSupport = testSetRulesetEntity.GetExecutableSupport("TestSetEnterModule");
                try
                {
                    executableSupport.ExecuteConsequences();
                    // Success leaves the loop with break. The handler's TRUE and FALSE answers
                    // return directly, which has the same effect for this void method.
                    break;
                }
                catch (UIActionResponseException exception)
                {
                    switch (almSystemSupport.HandleUIActionResponse(exception, "TestSet"))
                    {
                        case HandleUIActionResult.TRUE:
                            return;
                        case HandleUIActionResult.FALSE:
                            return;
                        case HandleUIActionResult.CONTINUE:
                            continue;
                        default:
                            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + exception.UIActionResponse.Status.ToString() + ")", exception);
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of EnterModule using "TestSetExitModule", with the same per-pass lookup and the
        /// same handler outcomes.
        /// </summary>
        public void ExitModule()
        {
            _logger.Trace("ExitModule::");
            while (true)
            {
                IExecutableSupport executableSupport = testSetRulesetEntity.GetExecutableSupport("TestSetExitModule");
                try
                {
                    executableSupport.ExecuteConsequences();
                    break;
                }
                catch (UIActionResponseException exception)
                {
                    switch (almSystemSupport.HandleUIActionResponse(exception, "TestSet"))
                    {
                        case HandleUIActionResult.TRUE:
                            return;
                        case HandleUIActionResult.FALSE:
                            return;
                        case HandleUIActionResult.CONTINUE:
                            continue;
                        default:
                            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + exception.UIActionResponse.Status.ToString() + ")", exception);
                    }
                }
            }
        }
        #endregion ISystemEntitySupport Members

        #region IALMSystemEntitySupport Members
        /// <summary>
        /// Does nothing when VirtualFieldSupport is null, so calling it without virtual field
        /// support raises no error. ignoreError defaults to true and is passed through.
        /// </summary>
        public void ClearFieldReqd(string fldName, bool ignoreError = true)
        {
            _logger.Trace("ClearFieldReqd::fldName(" + Log4NetExtensions.LogParam(fldName) + ")  ignoreError(" + Log4NetExtensions.LogParam(ignoreError) + ")");
            if (null != VirtualFieldSupport)
            {
                VirtualFieldSupport.ClearFieldReqd(fldName, ignoreError);
            }
        }

        /// <summary>
        /// Counterpart of ClearFieldReqd with the same null guard and the same ignoreError
        /// pass-through.
        /// </summary>
        public void SetFieldReqd(string fldName, bool ignoreError = true)
        {
            _logger.Trace("SetFieldReqd::fldName(" + Log4NetExtensions.LogParam(fldName) + ")  ignoreError(" + Log4NetExtensions.LogParam(ignoreError) + ")");
            if (null != VirtualFieldSupport)
            {
                VirtualFieldSupport.SetFieldReqd(fldName, ignoreError);
            }
        }

        /// <summary>
        /// IsVersionControl, IsCheckedOut and GetCheckedOutByUser report the data object's
        /// version-control state; this class caches none of it.
        /// </summary>
        public bool IsVersionControl()
        {
            _logger.Trace("IsVersionControl::");
            return AlmTestSetData.IsVersionControl();
        }

        public bool IsCheckedOut()
        {
            _logger.Trace("IsCheckedOut::");
            return AlmTestSetData.IsCheckedOut();
        }

        public string GetCheckedOutByUser()
        {
            _logger.Trace("GetCheckedOutByUser::");
            return AlmTestSetData.GetCheckedOutByUser();
        }

        /// <summary>
        /// Check-in is passed through unchanged, including whether an item that is already checked
        /// in is acceptable.
        /// </summary>
        public void CheckIn(string comment, bool allowAlreadyCheckedIn)
        {
            _logger.Trace("CheckIn::comment(" + Log4NetExtensions.LogParam(comment) + ")  allowAlreadyCheckedIn(" + Log4NetExtensions.LogParam(allowAlreadyCheckedIn) + ")");
            AlmTestSetData.CheckIn(comment, allowAlreadyCheckedIn);
        }

        /// <summary>
        /// checkOutPerformed is assigned by the data object. The caller learns from it whether a
        /// check-out really happened, which matters when allowAlreadyCheckedOut lets an existing
        /// check-out pass.
        /// </summary>
        public void CheckOut(string comment, bool allowAlreadyCheckedOut, out bool checkOutPerformed)
        {
            _logger.Trace("CheckOut::comment(" + Log4NetExtensions.LogParam(comment) + ")  allowAlreadyCheckedOut(" + Log4NetExtensions.LogParam(allowAlreadyCheckedOut) + ")");
            AlmTestSetData.CheckOut(comment, allowAlreadyCheckedOut, out checkOutPerformed);
        }

        /// <summary>
        /// Passes the undo request through, with allowAlreadyCheckedIn controlling whether an item
        /// that is not checked out is tolerated.
        /// </summary>
        public void UndoCheckOut(bool allowAlreadyCheckedIn)
        {
            _logger.Trace("UndoCheckOut::allowAlreadyCheckedIn(" + Log4NetExtensions.LogParam(allowAlreadyCheckedIn) + ")");
            AlmTestSetData.UndoCheckOut(allowAlreadyCheckedIn);
        }

        /// <summary>
        /// LockObject and UnlockObject pass straight through to the data object's object-level lock
        /// calls.
        /// </summary>
        public void LockObject()
        {
            _logger.Trace("LockObject::");
            AlmTestSetData.LockObject();
        }

        public void UnlockObject()
        {
            _logger.Trace("UnlockObject::");
            AlmTestSetData.UnlockObject();
        }

        /// <summary>
        /// The three setup methods differ only in which identifiers they forward. This one passes a
        /// test set id and a test-instance id, AlmOtaSetup passes only a test set id, and
        /// AlmOtaTestLabFolderSetup passes a folder id; doRefresh defaults to false in each.
        /// </summary>
        public void AlmOtaTestSetSetup(string testSetId, string tsTestId, bool doRefresh = false)
        {
            _logger.Trace("AlmOtaTestSetSetup::testSetId(" + Log4NetExtensions.LogParam(testSetId) + ")  tsTestId(" + Log4NetExtensions.LogParam(tsTestId) + ")  doRefresh(" + Log4NetExtensions.LogParam(doRefresh) + ")");
            AlmTestSetData.AlmTestSetSetup(testSetId, tsTestId, doRefresh);
        }

        public void AlmOtaSetup(string testSetId, bool doRefresh = false)
        {
            _logger.Trace("AlmOtaSetup::testSetId(" + Log4NetExtensions.LogParam(testSetId) + ")  doRefresh(" + Log4NetExtensions.LogParam(doRefresh) + ")");
            AlmTestSetData.AlmSetup(testSetId, doRefresh);
        }

        public void AlmOtaTestLabFolderSetup(string testLabFolderId, bool doRefresh = false)
        {
            _logger.Trace("AlmOtaTestLabFolderSetup::testLabFolderId(" + Log4NetExtensions.LogParam(testLabFolderId) + ")  doRefresh(" + Log4NetExtensions.LogParam(doRefresh) + ")");
            AlmTestSetData.AlmTestLabFolderSetup(testLabFolderId, doRefresh);
        }

        /// <summary>
        /// parentAlmId is nullable and passed as is; interpreting null is left to the data object.
        /// </summary>
        public ITestSetTreeItems GetTestLabChildren(long? parentAlmId)
        {
            _logger.Trace("GetTestLabChildren::parentAlmId(" + Log4NetExtensions.LogParam(parentAlmId) + ")");
            return AlmTestSetData.GetTestLabChildren(parentAlmId);
        }

        /// <summary>
        /// Filtered variant of GetTestLabChildren; the filter dictionary is passed unchanged.
        /// </summary>
        public ITestSetTreeItems GetTestLabChildrenFilter(long? parentAlmId, Dictionary<string, string> filter)
        {
            _logger.Trace("GetTestLabChildrenFilter::parentAlmId(" + Log4NetExtensions.LogParam(parentAlmId) + ")  filter(" + Log4NetExtensions.LogParam(filter) + ")");
            return AlmTestSetData.GetTestLabChildrenFilter(parentAlmId, filter);
        }

        /// <summary>
        /// Sends the filter to the data object for checking; any rejection comes from there.
        /// </summary>
        public void VerifyFilter(Dictionary<string, string> filter)
        {
            _logger.Trace("VerifyFilter::filter(" + Log4NetExtensions.LogParam(filter) + ")");
            AlmTestSetData.VerifyFilter(filter);
        }

        /// <summary>
        /// Returns the data object's list of test-instance items for the given test set id.
        /// </summary>
        public List<ITestSetTestInstanceItem> GetTestSetTestInstanceItems(int testSetId)
        {
            _logger.Trace("GetTestSetTestInstanceItems::testSetId(" + Log4NetExtensions.LogParam(testSetId) + ")");
            return AlmTestSetData.GetTestSetTestInstanceItems(testSetId);
        }

        /// <summary>
        /// Returns the runs recorded for one test instance, identified by its int id.
        /// </summary>
        public List<IRunTestInstanceItem> GetRunsForTestSetTest(int tsTestId)
        {
            _logger.Trace("GetRunsForTestSetTest::tsTestId(" + Log4NetExtensions.LogParam(tsTestId) + ")");
            return AlmTestSetData.GetRunsForTestSetTest(tsTestId);
        }

        /// <summary>
        /// Builds the test-instance entity through the data object rather than through this class.
        /// </summary>
        public ITSTestEntity GetTSTestEntity(int tsTestId)
        {
            _logger.Trace("GetTSTestEntity::tsTestId(" + Log4NetExtensions.LogParam(tsTestId) + ")");
            return AlmTestSetData.GetTSTestEntity(tsTestId);
        }

        /// <summary>
        /// Path of the current record as the data object reports it.
        /// </summary>
        public string GetPath()
        {
            _logger.Trace("GetPath::");
            return AlmTestSetData.GetPath();
        }

        /// <summary>
        /// Returns one schema field list per entry of the outer list, as produced by the data
        /// object.
        /// </summary>
        public List<List<IALMSchemaField>> GetTestSetSchmas()
        {
            _logger.Trace("GetTestSetSchmas::");
            return AlmTestSetData.GetTestSetSchmas();
        }

        /// <summary>
        /// Schema for a single entity type named by the caller.
        /// </summary>
        public List<IALMSchemaField> GetSchema(string entityType)
        {
            _logger.Trace("GetSchema::entityType(" + Log4NetExtensions.LogParam(entityType) + ")");
            return AlmTestSetData.GetSchema(entityType);
        }

        /// <summary>
        /// Looks up a test-set entity by its id string through the data object.
        /// </summary>
        public ITestSetEntity GetTestSetEntity(string almId)
        {
            _logger.Trace("GetTestSetEntity::almId(" + Log4NetExtensions.LogParam(almId) + ")");
            return AlmTestSetData.GetTestSetEntity(almId);
        }

        /// <summary>
        /// Attachment location for a test-set attachment; the overload below adds a test-instance
        /// id.
        /// </summary>
        public string GetAttachmentFileLocation(int testSetId, string attachmentName)
        {
            _logger.Trace("GetAttachmentFileLocation::testSetId(" + Log4NetExtensions.LogParam(testSetId) + ")  attachmentName(" + Log4NetExtensions.LogParam(attachmentName) + ")");
            return AlmTestSetData.GetAttachmentFileLocation(testSetId, attachmentName);
        }

        public string GetAttachmentFileLocation(int testSetId, int tsTestId, string attachmentName)
        {
            _logger.Trace("GetAttachmentFileLocation::testSetId(" + Log4NetExtensions.LogParam(testSetId) + ")  tsTestId(" + Log4NetExtensions.LogParam(tsTestId) + ")  attachmentName(" + Log4NetExtensions.LogParam(attachmentName) + ")");
            return AlmTestSetData.GetAttachmentFileLocation(testSetId, tsTestId, attachmentName);
        }

        /// <summary>
        /// Passes test set id, test-instance id and attachment name through to the data object.
        /// </summary>
        public string GetTSTestAttachment(int testSetId, int tsTestId, string attachmentName)
        {
            _logger.Trace("GetTSTestAttachment::testSetId(" + Log4NetExtensions.LogParam(testSetId) + ")  tsTestId(" + Log4NetExtensions.LogParam(tsTestId) + ")  attachmentName(" + Log4NetExtensions.LogParam(attachmentName) + ")");
            return AlmTestSetData.GetTSTestAttachment(testSetId, tsTestId, attachmentName);
        }

        /// <summary>
        /// UI actions for an entity type; almId is nullable and passed unchanged.
        /// </summary>
        public List<IUIAction> GetUIActions(string entityType, long? almId)
        {
            _logger.Trace("GetUIActions::entityType(" + Log4NetExtensions.LogParam(entityType) + ")  almId(" + Log4NetExtensions.LogParam(almId) + ")");
            return AlmTestSetData.GetUIActions(entityType, almId);
        }



        /// <summary>
        /// Breadcrumb list for an entity id, with the filter passed through.
        /// </summary>
        public List<string> GetTestSetBreadcrumb(string entityId, Dictionary<string, string> filter)
        {
            _logger.Trace("GetTestSetBreadcrumb::entityId(" + Log4NetExtensions.LogParam(entityId) + ")  filter(" + Log4NetExtensions.LogParam(filter) + ")");
            return AlmTestSetData.GetTestSetBreadcrumb(entityId, filter);
        }

        /// <summary>
        /// IsFolder, FolderHasContents, TestSetHasRuns and TSTestHasRuns are plain forwards
        /// reflecting the data object's current selection.
        /// </summary>
        public bool IsFolder()
        {
            _logger.Trace("IsFolder::");
            return AlmTestSetData.IsFolder();
        }

        public Boolean FolderHasContents()
        {
            _logger.Trace("FolderHasContents::");
            return AlmTestSetData.FolderHasContents();
        }

        public Boolean TestSetHasRuns()
        {
            _logger.Trace("TestSetHasRuns::");
            return AlmTestSetData.TestSetHasRuns();
        }

        public Boolean TSTestHasRuns()
        {
            _logger.Trace("TSTestHasRuns::");
            return AlmTestSetData.TSTestHasRuns();
        }

        /// <summary>
        /// Returns run fields nested by an outer key with field-name-to-value dictionaries inside.
        /// lastRunOnly is passed through to restrict the result.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> GetAllRunFields(List<string> fieldNames, bool lastRunOnly)
        {
            _logger.Trace("GetAllRunFields::fieldNames(" + Log4NetExtensions.LogParam(fieldNames) + ")  lastRunOnly(" + Log4NetExtensions.LogParam(lastRunOnly) + ")");
            return AlmTestSetData.GetAllRunFields(fieldNames, lastRunOnly);
        }

        /// <summary>
        /// Runs "TestSetCanAddTests" verifications and consequences once per pass. The executable
        /// is fetched a single time before the loop, so a CONTINUE reuses it.
        /// </summary>
        public bool CanAddTests()
        {
            _logger.Trace("CanAddTests::");
            var executableSupport = testSetRulesetEntity.GetExecutableSupport("TestSetCanAddTests");
            while (true)
            {
                try
                {
                    executableSupport.ExecuteVerifications();
                    executableSupport.ExecuteConsequences();
                    return true;
                }
                // Catch and Handle UI Action Exceptions
                catch (UIActionResponseException exception)
                {
                    // TRUE allows adding tests, FALSE refuses, and CONTINUE reruns both steps.
                    switch (almSystemSupport.HandleUIActionResponse(exception, "TestSet"))
                    {
                        case HandleUIActionResult.TRUE:
                            return true;
                        case HandleUIActionResult.FALSE:
                            return false;
                        case HandleUIActionResult.CONTINUE:
                            continue;
                        default:
                            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + exception.UIActionResponse.Status.ToString() + ")", exception);
                    }
                }
            }
        }

        /// <summary>
        /// Same structure as CanAddTests, using the "TestSetCanRemoveTests" executable.
        /// </summary>
        public bool CanRemoveTests()
        {
            _logger.Trace("CanRemoveTests::");
            var executableSupport = testSetRulesetEntity.GetExecutableSupport("TestSetCanRemoveTests");
            while (true)
            {
                try
                {
                    executableSupport.ExecuteVerifications();
                    executableSupport.ExecuteConsequences();
                    return true;
                }
                // Catch and Handle UI Action Exceptions
                catch (UIActionResponseException exception)
                {
                    switch (almSystemSupport.HandleUIActionResponse(exception, "TestSet"))
                    {
                        case HandleUIActionResult.TRUE:
                            return true;
                        case HandleUIActionResult.FALSE:
                            return false;
                        case HandleUIActionResult.CONTINUE:
                            continue;
                        default:
                            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + exception.UIActionResponse.Status.ToString() + ")", exception);
                    }
                }
            }
        }

        /// <summary>
        /// Test-instance ids of the current test set, as strings.
        /// </summary>
        public List<string> GetTSTestIds()
        {
            _logger.Trace("GetTSTestIds::");
            return AlmTestSetData.GetTSTestIds();
        }

        /// <summary>
        /// Linked defect fields keyed like the other nested field results; directOnly is passed
        /// through.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> GetLinkedDefectFields(List<string> fieldNames, bool directOnly)
        {
            _logger.Trace("GetLinkedDefectFields::fieldNames(" + Log4NetExtensions.LogParam(fieldNames) + ")  directOnly(" + Log4NetExtensions.LogParam(directOnly) + ")");
            return AlmTestSetData.GetLinkedDefectFields(fieldNames, directOnly);
        }


        /// <summary>
        /// GetParentFolderFields and the child-folder and child-test-set variants return nested
        /// field dictionaries. The child variants pass their depth, default 0, through unchanged.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> GetParentFolderFields(List<string> fieldNames)
        {
            _logger.Trace("GetParentFolderFields::fieldNames(" + Log4NetExtensions.LogParam(fieldNames) + ")");
            return AlmTestSetData.GetParentFolderFields(fieldNames);
        }

        public Dictionary<string, Dictionary<string, string>> GetChildFolderFields(List<string> fieldNames, int depth = 0)
        {
            _logger.Trace("GetChildFolderFields::fieldNames(" + Log4NetExtensions.LogParam(fieldNames) + ")  depth(" + Log4NetExtensions.LogParam(depth) + ")");
            return AlmTestSetData.GetChildFolderFields(fieldNames, depth);
        }

        public Dictionary<string, Dictionary<string, string>> GetChildTestSetFields(List<string> fieldNames, int depth = 0)
        {
            _logger.Trace("GetChildTestSetFields::fieldNames(" + Log4NetExtensions.LogParam(fieldNames) + ")  depth(" + Log4NetExtensions.LogParam(depth) + ")");
            return AlmTestSetData.GetChildTestSetFields(fieldNames, depth);
        }

        public Dictionary<string, Dictionary<string, string>> GetTSTestFields(List<string> fieldNames)
        {
            _logger.Trace("GetTSTestFields::fieldNames(" + Log4NetExtensions.LogParam(fieldNames) + ")");
            return AlmTestSetData.GetTSTestFields(fieldNames);
        }

        /// <summary>
        /// Returns one flat name-to-value dictionary for a single test set id.
        /// </summary>
        public Dictionary<string, string> GetTestSetFields(int testSetId, List<string> fieldNames)
        {
            _logger.Trace("GetTestSetFields::testSetId(" + Log4NetExtensions.LogParam(testSetId) + ")  fieldNames(" + Log4NetExtensions.LogParam(fieldNames) + ")");
            return AlmTestSetData.GetTestSetFields(testSetId, fieldNames);
        }

        /// <summary>
        /// Overload of GetTSTestFields that names the test set explicitly instead of using the
        /// current one.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> GetTSTestFields(int testSetId, List<string> fieldNames)
        {
            _logger.Trace("GetTSTestFields::testSetId(" + Log4NetExtensions.LogParam(testSetId) + ")  fieldNames(" + Log4NetExtensions.LogParam(fieldNames) + ")");
            return AlmTestSetData.GetTSTestFields(testSetId, fieldNames);
        }
        /// <summary>
        /// StashState and RecoverStash are a pair: stash before moving the data object elsewhere,
        /// then recover to return to the stashed state.
        /// </summary>
        public void StashState()
        {
            _logger.Trace("StashState::");
            AlmTestSetData.StashState();
        }

        public void RecoverStash()
        {
            _logger.Trace("RecoverStash::");
            AlmTestSetData.RecoverStash();
        }

        /// <summary>
        /// Moves through the data object directly; the MoveTo rule hooks are not run here.
        /// </summary>
        public void MoveToFolder(string testSetId, string folderId)
        {
            _logger.Trace("MoveToFolder::testSetId(" + Log4NetExtensions.LogParam(testSetId) + ")  folderId(" + Log4NetExtensions.LogParam(folderId) + ")");
            AlmTestSetData.MoveToFolder(testSetId, folderId);
        }
        #endregion IALMSystemEntitySupport Members

        #region Entity Signature and Clone functions.

        /// <summary>
        /// Fills the signature entity from the data object's current record.
        /// </summary>
        public override void FillDBEntity(ISignatureEntity entity)
        {
            _logger.Trace("FillDBEntity::entity(" + Log4NetExtensions.LogParam(entity) + ")");
            AlmTestSetData.FillDBEntity(entity);
        }

        /// <summary>
        /// Clone is passed through and returns the data object's result string.
        /// </summary>
        public override string Clone(string entType)
        {
            _logger.Trace("Clone::entType(" + Log4NetExtensions.LogParam(entType) + ")");
            return AlmTestSetData.Clone(entType);
        }
        #endregion Cloning

        #region Event Support
        #region AfterLoad Stuff
        /// <summary>
        /// Only adds a trace line before running the inherited AfterLoad.
        /// </summary>
        public override void AfterLoad()
        {
            _logger.Trace("AfterLoad::");
            base.AfterLoad();
        }
        #endregion AfterLoad Stuff
        #endregion Event Support

        #region Folder Support

        /// <summary>
        /// Creates the given folder structure beneath the selected test-lab folder. If no folder is
        /// selected, verifyEntitySelected throws ArgumentException before any id is read.
        /// </summary>
        public override void CreateFolderStructure(IFolderStructure folderStructure)
        {
            _logger.Trace("CreateFolderStructure::folderStructure(" + Log4NetExtensions.LogParam(folderStructure) + ")");
            verifyEntitySelected("TestLabFolder");
            // The folder id must be a decimal integer string. For example "42" gives parentId 42,
            // while a non-numeric id throws FormatException and one beyond int range throws
            // OverflowException.
            int parentId = int.Parse(AlmTestSetData.GetEntityId("TestLabFolder"));
            FolderStructureSupport.CreateFolderStructure(folderStructure, parentId, "TestLabFolder");
        }
        #endregion Folder Support

        #region Email Support
        /// <summary>
        /// All mail parameters, including queue and maxCount, are passed to the data object
        /// unchanged.
        /// </summary>
        public override void SendEmail(string subject, string comment, string toUsers, string ccUsers, string groups, string addAttachments, bool queue, int maxCount)
        {
            _logger.Trace("SendEmail::subject(" + Log4NetExtensions.LogParam(subject) + ")  comment(" + Log4NetExtensions.LogParam(comment) + ")  toUsers(" + Log4NetExtensions.LogParam(toUsers) + ")  ccUsers(" + Log4NetExtensions.LogParam(ccUsers) + ")  groups(" + Log4NetExtensions.LogParam(groups) + ")  addAttachments(" + Log4NetExtensions.LogParam(addAttachments) + ")  queue(" + Log4NetExtensions.LogParam(queue) + ")  maxCount(" + Log4NetExtensions.LogParam(maxCount) + ")");
            AlmTestSetData.SendEmail(subject, comment, toUsers, ccUsers, groups, addAttachments, queue, maxCount);
        }

        #endregion Email Support


        /// <summary>
        /// Guard used before reading a selected item's id. For entType "TestLabFolder" with nothing
        /// selected it throws ArgumentException with message "No TestLabFolder Selected" and
        /// parameter name "entType".
        /// </summary>
        private void verifyEntitySelected(string entType)
        {
            _logger.Trace("verifyEntitySelected::entType(" + Log4NetExtensions.LogParam(entType) + ")");
            if (!IsEntitySelected(entType))
            {
                throw new ArgumentException("No " + entType.ToString() + " Selected", "entType");
            }
        }

        #region Approver View Functions
        /// <summary>
        /// Two overloads with different paging inputs. This one takes a limit, first and last keys
        /// and a direction; the next takes a field list, a page size and a page number. Both pass
        /// every argument through unchanged.
        /// </summary>
        public override List<IApproverViewEntityItem> GetApproverList(string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues, int limit,
            string firstKey, string lastKey, int direction, string uiActionName)
        {
            _logger.Trace("GetApproverList::approvalPendingFieldName(" + Log4NetExtensions.LogParam(approvalPendingFieldName) + ")  approvalStatusFieldName(" + Log4NetExtensions.LogParam(approvalStatusFieldName) + ")  FieldValues(" + Log4NetExtensions.LogParam(FieldValues) + ")  limit(" + Log4NetExtensions.LogParam(limit) + ")  firstKey(" + Log4NetExtensions.LogParam(firstKey) + ")  lastKey(" + Log4NetExtensions.LogParam(lastKey) + ")  direction(" + Log4NetExtensions.LogParam(direction) + ")  uiActionName(" + Log4NetExtensions.LogParam(uiActionName) + ")");
            return AlmTestSetData.GetApproverList(approvalPendingFieldName, approvalStatusFieldName, FieldValues, limit,
            firstKey, lastKey, direction, uiActionName);
        }

        public override List<IApproverViewEntityItem> GetApproverList(List<string> fields, string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues, int perPage,
            int pageNumber, string uiActionName)
        {
            _logger.Trace("GetApproverList::fields(" + Log4NetExtensions.LogParam(fields) + ")  approvalPendingFieldName(" + Log4NetExtensions.LogParam(approvalPendingFieldName) + ")  approvalStatusFieldName(" + Log4NetExtensions.LogParam(approvalStatusFieldName) + ")  FieldValues(" + Log4NetExtensions.LogParam(FieldValues) + ")  perPage(" + Log4NetExtensions.LogParam(perPage) + ")  pageNumber(" + Log4NetExtensions.LogParam(pageNumber) + ")  uiActionName(" + Log4NetExtensions.LogParam(uiActionName) + ")");
            return AlmTestSetData.GetApproverList(fields, approvalPendingFieldName, approvalStatusFieldName, FieldValues, perPage,
            pageNumber, uiActionName);
        }

        /// <summary>
        /// Count to pair with GetApproverList, filtered by the same pending and status field names
        /// and field values.
        /// </summary>
        public override int GetApproverListCount(string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues)
        {
            _logger.Trace("GetApproverListCount::approvalPendingFieldName(" + Log4NetExtensions.LogParam(approvalPendingFieldName) + ")  approvalStatusFieldName(" + Log4NetExtensions.LogParam(approvalStatusFieldName) + ")  FieldValues(" + Log4NetExtensions.LogParam(FieldValues) + ")");
            return AlmTestSetData.GetApproverListCount(approvalPendingFieldName, approvalStatusFieldName, FieldValues);
        }
        #endregion Approver View Functions

        /// <summary>
        /// Reads the field definition from AlmHelper itself rather than from AlmTestSetData, so it
        /// works without the test-set data cast.
        /// </summary>
        public override IOtaField GetOtaFieldDefinition(string fieldName)
        {
            _logger.Trace("GetOtaFieldDefinition::fieldName(" + Log4NetExtensions.LogParam(fieldName) + ")");
            return (ALMSystemSupport.AlmHelper.GetOtaField(fieldName));
        }

        /// <summary>
        /// GetAttachmentCount, GetAttachmentList and GetDefectCount take the entity type to count
        /// for and pass it through.
        /// </summary>
        public override int GetAttachmentCount(string entityType)
        {
            _logger.Trace("GetAttachmentCount::entityType(" + Log4NetExtensions.LogParam(entityType) + ")");
            return AlmTestSetData.GetAttachmentCount(entityType);
        }

        public override string GetAttachmentList(string entityType)
        {
            _logger.Trace("GetAttachmentList::entityType(" + Log4NetExtensions.LogParam(entityType) + ")");
            return AlmTestSetData.GetAttachmentList(entityType);
        }

        public override int GetDefectCount(string entityType)
        {
            _logger.Trace("GetDefectCount::entityType(" + Log4NetExtensions.LogParam(entityType) + ")");
            return AlmTestSetData.GetDefectCount(entityType);
        }

        /// <summary>
        /// Existence check by id, answered by the data object.
        /// </summary>
        public override bool AlmEntityExists(string id)
        {
            _logger.Trace("AlmEntityExists::id(" + Log4NetExtensions.LogParam(id) + ")");
            return AlmTestSetData.AlmEntityExists(id);
        }

    }
}
