/*
 * Adapts the test-plan entity of the ALM integration to the ruleset engine's entity-support
 * contract. Most members write a trace line and forward to AlmTestData, which is fetched through
 * the ALM helper on every call. Lifecycle and permission members work differently. They look up a
 * named executable support on the cached "Test" ruleset entity and run its verifications and/or
 * consequences. They then let almSystemSupport.HandleUIActionResponse turn any
 * UIActionResponseException raised by a rule into accept, reject or rerun. The cached ruleset
 * entity is set in the constructor and replaced only by ResetRulesetEntity, and
 * VirtualFieldSupport is kept in step between the base class and AlmTestData.
 */
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.Data;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using System;
using System.Collections.Generic;

namespace  Telsatra.AgiliProve.ALM.API.Ruleset
{
    /// <summary>
    /// Apart from inherited members, the only instance state of its own is the cached ruleset
    /// entity. Every entity read and write goes to whatever AlmTestData the helper returns at the
    /// moment of the call.
    /// </summary>
    [AnalyzeLogging]
    public class TestSystemEntitySupport : AbstractALMSystemEntitySupport, ISystemEntitySupportLockable, ITestSystemEntitySupport
    {
        /// <summary>
        /// Cached result of RulesetContext.GetRulesetEntity("Test"). Many members take their field
        /// mappings and executable supports from it: FieldCanChange, FieldChange, New, MoveTo,
        /// CanPost, AfterPost, CanDelete, DialogBox, EnterModule, ExitModule and the component and
        /// flow checks. If the context's ruleset is replaced, these keep using the old entity until
        /// ResetRulesetEntity is called.
        /// </summary>
        private IRulesetEntity testRulesetEntity;

        /// <summary>
        /// Resolved through ALMSystemSupport.AlmHelper on each access rather than stored, so every
        /// call reaches the data object the helper holds at that moment. It reads the inherited
        /// ALMSystemSupport property, not the almSystemSupport field assigned in the constructor.
        /// </summary>
        public IAlmTestData AlmTestData
        {
            get
            {
                return ALMSystemSupport.AlmHelper.AlmTestData;
            }
        }

        /// <summary>
        /// The trace line only formats the argument and is written before the field is assigned.
        /// The ruleset entity is then looked up once from the argument's RulesetContext and kept in
        /// testRulesetEntity.
        /// </summary>
        public TestSystemEntitySupport(IALMSystemSupport almSystemSupport)
        {
            _logger.Trace($"<constructor>TestSystemEntitySupport::almSystemSupport({almSystemSupport.LogParam()})");
            this.almSystemSupport = almSystemSupport;
            testRulesetEntity = almSystemSupport.RulesetContext.GetRulesetEntity("Test");
        }

        #region IALMSystemEntitySupport


        /// <summary>
        /// Repeats the constructor's lookup so the cached entity follows a reloaded or replaced
        /// ruleset context. No other member of this class refreshes testRulesetEntity.
        /// </summary>
        override public void ResetRulesetEntity()
        {
            _logger.Trace("ResetRulesetEntity::");
            testRulesetEntity = almSystemSupport.RulesetContext.GetRulesetEntity("Test");
        }

        /// <summary>
        /// Constant "Test". New, CanPost, AfterPost and CanDelete substitute it when they get a
        /// null sub-entity type, so those calls pick the Test* executables.
        /// </summary>
        override public string EntityType
        {
            get
            {
                return "Test";
            }
        }

        /// <summary>
        /// Id and Name are read from AlmTestData at each access; nothing is cached here.
        /// </summary>
        override public string Id
        {
            get
            {
                return AlmTestData.Id;
            }
        }

        override public string Name
        {
            get
            {
                return AlmTestData.Name;
            }
        }


        /// <summary>
        /// Returns true for every field name, including names absent from the ruleset field
        /// mapping, so no rule can hide a field of this entity.
        /// </summary>
        override public bool IsFieldVisible(string fieldName)
        {
            _logger.Trace($"IsFieldVisible::fieldName({fieldName.LogParam()})");
            return true;
        }

        /// <summary>
        /// Both SetFieldValue overloads write straight to AlmTestData without running any
        /// FieldCanChange or FieldChange rules. Rule checks happen only if the caller invokes
        /// FieldCanChange before the write and FieldChange after it.
        /// </summary>
        override public void SetFieldValue(string fieldName, string value)
        {
            _logger.Trace($"SetFieldValue::fieldName({fieldName.LogParam()})  value({value.LogParam()})");
            AlmTestData.SetFieldValue(fieldName, value);
        }

        /// <summary>
        /// Behaves like the two-argument overload but also hands schemaField on to AlmTestData.
        /// </summary>
        override public void SetFieldValue(string fieldName, string value, IALMSchemaField schemaField)
        {
            _logger.Trace($"SetFieldValue::fieldName({fieldName.LogParam()})  value({value.LogParam()})  schemaField({schemaField.LogParam()})");
            AlmTestData.SetFieldValue(fieldName, value, schemaField);
        }

        override public string GetFieldValue(string fieldName)
        {
            _logger.Trace($"GetFieldValue::fieldName({fieldName.LogParam()})");
            return AlmTestData.GetFieldValue(fieldName);
        }

        override public string GetFieldValue(string fieldName, IALMSchemaField schemaField)
        {
            _logger.Trace($"GetFieldValue::fieldName({fieldName.LogParam()})  schemaField({schemaField.LogParam()})");
            return AlmTestData.GetFieldValue(fieldName, schemaField);
        }

        /// <summary>
        /// subEntityType names a part of the test context, for example "TestFolder" as
        /// CreateFolderStructure uses it. The id comes back as a string.
        /// </summary>
        override public string GetEntityId(string subEntityType)
        {
            _logger.Trace($"GetEntityId::subEntityType({subEntityType.LogParam()})");
            return AlmTestData.GetEntityId(subEntityType);
        }

        /// <summary>
        /// IsLocked comes from the inherited contract and IsHardLocked from
        /// ISystemEntitySupportLockable. Each asks AlmTestData separately, and neither consults the
        /// other here.
        /// </summary>
        override public bool IsLocked()
        {
            _logger.Trace("IsLocked::");
            return AlmTestData.IsLocked();
        }

        /// <summary>
        /// AddHardLock and RemoveHardLock only forward to AlmTestData. No ruleset executable runs
        /// and no UI response is handled, so rules cannot veto them here.
        /// </summary>
        public void AddHardLock()
        {
            _logger.Trace("AddHardLock::");
            AlmTestData.AddHardLock();
        }

        public void RemoveHardLock()
        {
            _logger.Trace("RemoveHardLock::");
            AlmTestData.RemoveHardLock();
        }

        public bool IsHardLocked()
        {
            _logger.Trace("IsHardLocked::");
            return AlmTestData.IsHardLocked();
        }

        /// <summary>
        /// Only traces; no rule runs before a field of this entity is edited.
        /// </summary>
        override public void PreFieldModifyHook(string fieldName)
        {
            _logger.Trace($"PreFieldModifyHook::fieldName({fieldName.LogParam()})");
        }

        /// <summary>
        /// Reloads the entity in AlmTestData and leaves testRulesetEntity untouched, so a ruleset
        /// change still needs ResetRulesetEntity.
        /// </summary>
        override public void Refresh()
        {
            _logger.Trace("Refresh::");
            AlmTestData.Refresh();
        }

        override public bool IsEntitySelected()
        {
            _logger.Trace("IsEntitySelected::");
            return AlmTestData.IsEntitySelected();
        }

        /// <summary>
        /// Asks whether a particular part, such as "TestFolder", is selected. verifyEntitySelected
        /// relies on this overload.
        /// </summary>
        override public bool IsEntitySelected(string subEntityType)
        {
            _logger.Trace($"IsEntitySelected::subEntityType({subEntityType.LogParam()})");
            return AlmTestData.IsEntitySelected(subEntityType);
        }

        /// <summary>
        /// Decides whether fieldName may take newValue. A field missing from the mapping falls back
        /// to the mapping-wide editable flag without running rules. A mapped field that is not
        /// editable yields false, also without rules. A mapped editable field runs its
        /// FieldCanChange verifications, then its consequences. Example: the rules pass, giving
        /// true; a rule raises a response that the handler resolves as FALSE, giving false.
        /// </summary>
        override public bool FieldCanChange(string fieldName, string newValue)
        {
            _logger.Trace($"FieldCanChange::fieldName({fieldName.LogParam()})  newValue({newValue.LogParam()})");
            // Publishes the proposed value as the local ruleset variable NewValue before any rule
            // runs, storing null as "". It is set even when the field turns out to be unmapped or
            // read-only.
            almSystemSupport.RulesetContext.SetVariable("NewValue", newValue != null ? newValue : "", RulesetVarType.Local);

            IField f = null;
            // TryGetValue leaves f null when the name is absent; the match follows whatever
            // comparer the Fields dictionary was built with.
            testRulesetEntity.FieldMapping.Fields.TryGetValue(fieldName, out f);

            if (f == null)
                return testRulesetEntity.FieldMapping.isEditable();

            if (f.isEditable())
            {
                // The loop exists only for CONTINUE. Apply reruns verifications and
                // consequences from the start. OK accepts the change even though a rule raised a
                // response. Cancel rejects it. Any other result is a programming error and is
                // rethrown with the original exception attached.
                for (; ; )
                {
                    try
                    {
                        // When a verification raises a response, the consequences of that pass do
                        // not run. Any consequence that ran before a later throw is not rolled
                        // back here before a rerun.
                        f.FieldCanChange.ExecuteVerifications();
                        f.FieldCanChange.ExecuteConsequences();
                        return true;
                    }
                    catch (UIActionResponseException uiException)
                    {
                        // "Test" tells the handler which entity raised the response; every handler
                        // call in this class passes the same literal.
                        switch (almSystemSupport.HandleUIActionResponse(uiException, "Test"))
                        {
                            case HandleUIActionResult.TRUE:
                                return true;
                            case HandleUIActionResult.FALSE:
                                return false;
                            case HandleUIActionResult.CONTINUE:
                                continue;
                            default:
                                throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + uiException.UIActionResponse.Status.ToString() + ")", uiException);
                        }
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// Runs the FieldChange consequences of a mapped field after its value has changed, and
        /// returns silently for unmapped fields. No verifications run here and NewValue is not set.
        /// </summary>
        override public void FieldChange(string fieldName)
        {
            _logger.Trace($"FieldChange::fieldName({fieldName.LogParam()})");
            IField f = null;
            testRulesetEntity.FieldMapping.Fields.TryGetValue(fieldName, out f);

            if (f == null)
                return;

            // Loops only while the handler answers CONTINUE, rerunning every consequence from the
            // first. TRUE and FALSE both end the call with no result, so a caller cannot tell a
            // rejected response from success. Any other answer throws InvalidOperationException
            // carrying the response status in its message and the rule's exception as inner
            // exception.
            for (; ; )
            {
                try
                {
                    f.FieldChange.ExecuteConsequences();
                    return;
                }
                catch (UIActionResponseException uiException)
                {
                    switch (almSystemSupport.HandleUIActionResponse(uiException, "Test"))
                    {
                        case HandleUIActionResult.TRUE:
                        case HandleUIActionResult.FALSE:
                            return;
                        case HandleUIActionResult.CONTINUE:
                            continue;
                        default:
                            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + uiException.UIActionResponse.Status.ToString() + ")", uiException);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the consequences of a "…New" executable; no verifications run, and nothing is
        /// created in AlmTestData here. Null selects EntityType, so New() runs "TestNew". Example:
        /// New("TestParam") fetches "TestParamNew".
        /// </summary>
        override public void New(string subEntityType = null)
        {
            _logger.Trace($"New::subEntityType({subEntityType.LogParam()})");
            IExecutableSupport e = null;
            switch (subEntityType ?? EntityType)
            {
                case "TestFolder":
                    e = testRulesetEntity.GetExecutableSupport("TestFolderNew");
                    break;

                case "Test":
                    e = testRulesetEntity.GetExecutableSupport("TestNew");
                    break;

                // The key matched is "DesginStep", exactly as written, and it selects
                // "DesignStepNew". MoveTo, CanPost, AfterPost and CanDelete match the same key.
                case "DesginStep":
                    e = testRulesetEntity.GetExecutableSupport("DesignStepNew");
                    break;

                case "TestConfiguration":
                    e = testRulesetEntity.GetExecutableSupport("TestConfigurationNew");
                    break;

                case "TestParam":
                    e = testRulesetEntity.GetExecutableSupport("TestParamNew");
                    break;

            }

            // Same retry handling as FieldChange. The executable chosen above is reused on every
            // pass.
            for (; ; )
            {
                try
                {
                    e.ExecuteConsequences();
                    return;
                }
                catch (UIActionResponseException uiException)
                {
                    switch (almSystemSupport.HandleUIActionResponse(uiException, "Test"))
                    {
                        case HandleUIActionResult.TRUE:
                        case HandleUIActionResult.FALSE:
                            return;
                        case HandleUIActionResult.CONTINUE:
                            continue;
                        default:
                            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + uiException.UIActionResponse.Status.ToString() + ")", uiException);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike New, a null subEntityType is not replaced by EntityType and falls to the default
        /// case. Example: MoveTo() throws ArgumentException, while MoveTo("Test") runs the
        /// "TestMoveTo" consequences. Only rules run here; MoveToFolder is the member that asks
        /// AlmTestData to move a test.
        /// </summary>
        override public void MoveTo(string subEntityType = null)
        {
            _logger.Trace($"MoveTo::subEntityType({subEntityType.LogParam()})");
            IExecutableSupport e = null;
            switch (subEntityType)
            {
                case "TestFolder":
                    e = testRulesetEntity.GetExecutableSupport("TestFolderMoveTo");
                    break;

                case "Test":
                    e = testRulesetEntity.GetExecutableSupport("TestMoveTo");
                    break;

                case "DesginStep":
                    e = testRulesetEntity.GetExecutableSupport("DesignStepMoveTo");
                    break;

                case "TestConfiguration":
                    e = testRulesetEntity.GetExecutableSupport("TestConfigurationMoveTo");
                    break;

                case "TestParam":
                    e = testRulesetEntity.GetExecutableSupport("TestParamMoveTo");
                    break;

                // Any key not listed, null included, throws before a rule runs, so the loop below
                // always gets an executable.
                default:
                    throw new ArgumentException("TestSystemEntitySupport.MoveTo: subEntityType wasn't valid <" + (subEntityType ?? "<null>"));
            }

            for (; ; )
            {
                try
                {
                    e.ExecuteConsequences();
                    return;
                }
                catch (UIActionResponseException uiException)
                {
                    switch (almSystemSupport.HandleUIActionResponse(uiException, "Test"))
                    {
                        case HandleUIActionResult.TRUE:
                        case HandleUIActionResult.FALSE:
                            return;
                        case HandleUIActionResult.CONTINUE:
                            continue;
                        default:
                            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + uiException.UIActionResponse.Status.ToString() + ")", uiException);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the verifications and consequences of a "…CanPost" executable, with null selecting
        /// "TestCanPost". Returns true when both finish or the handler answers TRUE, and false when
        /// it answers FALSE. Post does not call this itself.
        /// </summary>
        override public bool CanPost(string subEntityType = null)
        {
            _logger.Trace($"CanPost::subEntityType({subEntityType.LogParam()})");
            IExecutableSupport e = null;
            switch (subEntityType ?? EntityType)
            {
                case "TestFolder":
                    e = testRulesetEntity.GetExecutableSupport("TestFolderCanPost");
                    break;

                case "Test":
                    e = testRulesetEntity.GetExecutableSupport("TestCanPost");
                    break;

                case "DesginStep":
                    e = testRulesetEntity.GetExecutableSupport("DesignStepCanPost");
                    break;

                case "TestConfiguration":
                    e = testRulesetEntity.GetExecutableSupport("TestConfigurationCanPost");
                    break;

                case "TestParam":
                    e = testRulesetEntity.GetExecutableSupport("TestParamCanPost");
                    break;


            }

            for (; ; )
            {
                try
                {
                    e.ExecuteVerifications();
                    e.ExecuteConsequences();
                    return true;
                }
                catch (UIActionResponseException uiException)
                {
                    switch (almSystemSupport.HandleUIActionResponse(uiException, "Test"))
                    {
                        case HandleUIActionResult.TRUE:
                            return true;
                        case HandleUIActionResult.FALSE:
                            return false;
                        case HandleUIActionResult.CONTINUE:
                            continue;
                        default:
                            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + uiException.UIActionResponse.Status.ToString() + ")", uiException);
                    }
                }
            }
        }


        /// <summary>
        /// Saves through AlmTestData, passing subEntityType and keepLocked unchanged, with no rules
        /// run here. CanPost and AfterPost are separate calls; nothing in this class makes Post
        /// wait for one or trigger the other.
        /// </summary>
        override public void Post(string subEntityType = null, bool keepLocked = false)
        {
            _logger.Trace($"Post::subEntityType({subEntityType.LogParam()})  keepLocked({keepLocked.LogParam()})");
            AlmTestData.Post(subEntityType, keepLocked);
        }

        /// <summary>
        /// Runs only the consequences of a "…AfterPost" executable, with null meaning "Test". Like
        /// FieldChange, it ends quietly on both TRUE and FALSE answers.
        /// </summary>
        override public void AfterPost(string subEntityType = null)
        {
            _logger.Trace($"AfterPost::subEntityType({subEntityType.LogParam()})");
            IExecutableSupport e = null;
            switch (subEntityType ?? EntityType)
            {
                case "TestFolder":
                    e = testRulesetEntity.GetExecutableSupport("TestFolderAfterPost");
                    break;

                case "Test":
                    e = testRulesetEntity.GetExecutableSupport("TestAfterPost");
                    break;

                case "DesginStep":
                    e = testRulesetEntity.GetExecutableSupport("DesignStepAfterPost");
                    break;

                case "TestConfiguration":
                    e = testRulesetEntity.GetExecutableSupport("TestConfigurationAfterPost");
                    break;

                case "TestParam":
                    e = testRulesetEntity.GetExecutableSupport("TestParamAfterPost");
                    break;

            }

            for (; ; )
            {
                try
                {
                    e.ExecuteConsequences();
                    return;
                }
                catch (UIActionResponseException uiException)
                {
                    switch (almSystemSupport.HandleUIActionResponse(uiException, "Test"))
                    {
                        case HandleUIActionResult.TRUE:
                        case HandleUIActionResult.FALSE:
                            return;
                        case HandleUIActionResult.CONTINUE:
                            continue;
                        default:
                            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + uiException.UIActionResponse.Status.ToString() + ")", uiException);
                    }
                }
            }

        }

        /// <summary>
        /// Same shape and results as CanPost but uses "…CanDelete" executables. DeleteCurrentEntity
        /// does not call it.
        /// </summary>
        override public bool CanDelete(string subEntityType = null)
        {
            _logger.Trace($"CanDelete::subEntityType({subEntityType.LogParam()})");
            IExecutableSupport e = null;
            switch (subEntityType ?? EntityType)
            {
                case "TestFolder":
                    e = testRulesetEntity.GetExecutableSupport("TestFolderCanDelete");
                    break;

                case "Test":
                    e = testRulesetEntity.GetExecutableSupport("TestCanDelete");
                    break;

                case "DesginStep":
                    e = testRulesetEntity.GetExecutableSupport("DesignStepCanDelete");
                    break;

                case "TestConfiguration":
                    e = testRulesetEntity.GetExecutableSupport("TestConfigurationCanDelete");
                    break;

                case "TestParam":
                    e = testRulesetEntity.GetExecutableSupport("TestParamCanDelete");
                    break;


            }

            for (; ; )
            {
                try
                {
                    e.ExecuteVerifications();
                    e.ExecuteConsequences();
                    return true;
                }
                catch (UIActionResponseException uiException)
                {
                    switch (almSystemSupport.HandleUIActionResponse(uiException, "Test"))
                    {
                        case HandleUIActionResult.TRUE:
                            return true;
                        case HandleUIActionResult.FALSE:
                            return false;
                        case HandleUIActionResult.CONTINUE:
                            continue;
                        default:
                            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + uiException.UIActionResponse.Status.ToString() + ")", uiException);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes through AlmTestData without running the CanDelete rules.
        /// </summary>
        override public void DeleteCurrentEntity(string subEntityType = null)
        {
            _logger.Trace($"DeleteCurrentEntity::subEntityType({subEntityType.LogParam()})");
            AlmTestData.DeleteCurrentEntity(subEntityType);
        }

        override public bool CanAddComment(string subEntityType = null)
        {
            _logger.Trace($"CanAddComment::subEntityType({subEntityType.LogParam()})");
            // Not ready to do this with ALM integration
            throw new NotImplementedException("ALM Add Comment not yet implemented.");
        }

        /// <summary>
        /// The returned response comes from AlmTestData, not from a ruleset executable here.
        /// </summary>
        override public IUIActionResponse DoUIAction(string UIActionName)
        {
            _logger.Trace($"DoUIAction::UIActionName({UIActionName.LogParam()})");
            return AlmTestData.DoUIAction(UIActionName);
        }

        /// <summary>
        /// Every dialog, whatever its name, uses the single "TestDialog" executable. The inherited
        /// HandleDialogBox receives name and isOpen to act on.
        /// </summary>
        override public void DialogBox(string name, bool isOpen)
        {
            _logger.Trace($"DialogBox::name({name.LogParam()})  isOpen({isOpen.LogParam()})");
            IExecutableSupport es = testRulesetEntity.GetExecutableSupport("TestDialog");
            HandleDialogBox(name, isOpen, es);

        }

        #endregion


        /// <summary>
        /// Runs the "TestEnterModule" consequences. The executable is fetched inside the try on
        /// every pass, so each CONTINUE looks it up again from the cached ruleset entity. TRUE and
        /// FALSE both end silently.
        /// </summary>
        public void EnterModule()
        {
            _logger.Trace("EnterModule::");

            for (; ; )
            {
                try
                {
                    this.testRulesetEntity.GetExecutableSupport("TestEnterModule").ExecuteConsequences();
                    return;
                }
                catch (UIActionResponseException uiException)
                {
                    switch (almSystemSupport.HandleUIActionResponse(uiException, "Test"))
                    {
                        case HandleUIActionResult.TRUE:
                        case HandleUIActionResult.FALSE:
                            return;
                        case HandleUIActionResult.CONTINUE:
                            continue;
                        default:
                            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + uiException.UIActionResponse.Status.ToString() + ")", uiException);
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors EnterModule with "TestExitModule"; nothing here tracks whether EnterModule ran
        /// first.
        /// </summary>
        public void ExitModule()
        {
            _logger.Trace("ExitModule::");

            for (; ; )
            {
                try
                {
                    this.testRulesetEntity.GetExecutableSupport("TestExitModule").ExecuteConsequences();
                    return;
                }
                catch (UIActionResponseException uiException)
                {
                    switch (almSystemSupport.HandleUIActionResponse(uiException, "Test"))
                    {
                        case HandleUIActionResult.TRUE:
                        case HandleUIActionResult.FALSE:
                            return;
                        case HandleUIActionResult.CONTINUE:
                            continue;
                        default:
                            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + uiException.UIActionResponse.Status.ToString() + ")", uiException);
                    }
                }
            }
        }

        /// <summary>
        /// Reads this class's VirtualFieldSupport property, which returns the base value. With none
        /// set the call does nothing, and ignoreError defaults to true.
        /// </summary>
        public void ClearFieldReqd(string fldName, bool ignoreError = true)
        {
            _logger.Trace($"ClearFieldReqd::fldName({fldName.LogParam()})  ignoreError({ignoreError.LogParam()})");
            if (VirtualFieldSupport != null)
                VirtualFieldSupport.ClearFieldReqd(fldName, ignoreError);
        }

        /// <summary>
        /// Same null guard as ClearFieldReqd: without a virtual field support, required flags stay
        /// unchanged and no error is raised.
        /// </summary>
        public void SetFieldReqd(string fldName, bool ignoreError = true)
        {
            _logger.Trace($"SetFieldReqd::fldName({fldName.LogParam()})  ignoreError({ignoreError.LogParam()})");
            if (VirtualFieldSupport != null)
                VirtualFieldSupport.SetFieldReqd(fldName, ignoreError);
        }


        #region aSystemEntitySupport implementation

        /// <summary>
        /// The version-control members below forward every argument to AlmTestData unchanged and
        /// run no ruleset executables.
        /// </summary>
        public bool IsVersionControl()
        {
            _logger.Trace("IsVersionControl::");
            return AlmTestData.IsVersionControl();
        }

        public bool IsCheckedOut()
        {
            _logger.Trace("IsCheckedOut::");
            return AlmTestData.IsCheckedOut();
        }

        public string GetCheckedOutByUser()
        {
            _logger.Trace("GetCheckedOutByUser::");
            return AlmTestData.GetCheckedOutByUser();
        }

        public void CheckIn(string comment, bool allowAlreadyCheckedIn)
        {
            _logger.Trace($"CheckIn::comment({comment.LogParam()})  allowAlreadyCheckedIn({allowAlreadyCheckedIn.LogParam()})");
            AlmTestData.CheckIn(comment, allowAlreadyCheckedIn);
        }

        /// <summary>
        /// checkOutPerformed is assigned by AlmTestData.CheckOut through the out argument. It has
        /// no value yet when the trace line is written, so it is not logged.
        /// </summary>
        public void CheckOut(string comment, bool allowAlreadyCheckedOut, out bool checkOutPerformed)
        {
            _logger.Trace($"CheckOut::comment({comment.LogParam()})  allowAlreadyCheckedOut({allowAlreadyCheckedOut.LogParam()})");
            AlmTestData.CheckOut(comment, allowAlreadyCheckedOut, out checkOutPerformed);
        }

        public void UndoCheckOut(bool allowAlreadyCheckedIn)
        {
            _logger.Trace($"UndoCheckOut::allowAlreadyCheckedIn({allowAlreadyCheckedIn.LogParam()})");
            AlmTestData.UndoCheckOut(allowAlreadyCheckedIn);
        }


        /// <summary>
        /// LockObject and UnlockObject are separate calls from AddHardLock and RemoveHardLock; each
        /// pair reaches its own AlmTestData methods.
        /// </summary>
        public void LockObject()
        {
            _logger.Trace("LockObject::");
            AlmTestData.LockObject();
        }

        public void UnlockObject()
        {
            _logger.Trace("UnlockObject::");
            AlmTestData.UnlockObject();
        }


        #endregion

        #region AlmHelper like methods for TestSystemEntitySupport

        /// <summary>
        /// The three setup members differ only in which ids they hand to AlmTestData. In each,
        /// doRefresh defaults to false and passes through unchanged.
        /// </summary>
        public void AlmOtaTestSetup(string testId, string designStepId, string testConfigId, string testParameterId, bool doRefresh = false)
        {
            _logger.Trace($"AlmOtaTestSetup::testId({testId.LogParam()})  designStepId({designStepId.LogParam()})  testConfigId({testConfigId.LogParam()})  testParameterId({testParameterId.LogParam()})  doRefresh({doRefresh.LogParam()})");
            AlmTestData.AlmTestSetup(testId, designStepId, testConfigId, testParameterId, doRefresh);
        }

        public void AlmOtaSetup(string testId, bool doRefresh = false)
        {
            _logger.Trace($"AlmOtaSetup::testId({testId.LogParam()})  doRefresh({doRefresh.LogParam()})");
            AlmTestData.AlmSetup(testId, doRefresh);
        }

        public void AlmOtaTestFolderSetup(string testFolderId, bool doRefresh = false)
        {
            _logger.Trace($"AlmOtaTestFolderSetup::testFolderId({testFolderId.LogParam()})  doRefresh({doRefresh.LogParam()})");
            AlmTestData.AlmTestFolderSetup(testFolderId, doRefresh);
        }

        #endregion

        #region TestModule support

        /// <summary>
        /// parentAlmId is nullable and passed as is; AlmTestData decides what a null parent
        /// selects.
        /// </summary>
        public ITestTreeItems GetTestPlanChildren(long? parentAlmId)
        {
            _logger.Trace($"GetTestPlanChildren::parentAlmId({parentAlmId.LogParam()})");
            return AlmTestData.GetTestPlanChildren(parentAlmId);
        }

        /// <summary>
        /// The filter is handed over as the same Dictionary instance. VerifyFilter below takes the
        /// same shape, so a filter can be checked before it is used here.
        /// </summary>
        public ITestTreeItems GetTestChildrenFilter(long? parentAlmId, Dictionary<string, string> filter)
        {
            _logger.Trace($"GetTestChildrenFilter::parentAlmId({parentAlmId.LogParam()})  filter({filter.LogParam()})");
            return AlmTestData.GetTestChildrenFilter(parentAlmId, filter);
        }

        public void VerifyFilter(Dictionary<string, string> filter)
        {
            _logger.Trace($"VerifyFilter::filter({filter.LogParam()})");
            AlmTestData.VerifyFilter(filter);
        }


        #endregion


        /// <summary>
        /// Returns AlmTestData's list of schema-field lists without change.
        /// </summary>
        public List<List<IALMSchemaField>> GetTestSchemas()
        {
            _logger.Trace("GetTestSchemas::");
            return AlmTestData.GetTestSchemas();
        }


        public ITestEntity GetTestEntity(string almId)
        {
            _logger.Trace($"GetTestEntity::almId({almId.LogParam()})");
            return AlmTestData.GetTestEntity(almId);
        }

        /// <summary>
        /// The other GetFieldValue overloads take only a field name. This one names the test by
        /// integer id and the design step, configuration and parameter by nullable ids.
        /// </summary>
        public string GetFieldValue(string fieldName, int testId, int? designStepId, int? configId, int? paramId)
        {
            _logger.Trace($"GetFieldValue::fieldName({fieldName.LogParam()})  testId({testId.LogParam()})  designStepId({designStepId.LogParam()})  configId({configId.LogParam()})  paramId({paramId.LogParam()})");
            return AlmTestData.GetFieldValue(fieldName, testId, designStepId, configId, paramId);
        }

        public string GetAttachmentFileLocation(int testId, string attachmentName)
        {
            _logger.Trace($"GetAttachmentFileLocation::testId({testId.LogParam()})  attachmentName({attachmentName.LogParam()})");
            return AlmTestData.GetAttachmentFileLocation(testId, attachmentName);
        }

        /// <summary>
        /// Design-step variant of GetAttachmentFileLocation. The overloads are told apart by the
        /// int desStepId argument.
        /// </summary>
        public string GetAttachmentFileLocation(int testId, int desStepId, string attachmentName)
        {
            _logger.Trace($"GetAttachmentFileLocation::testId({testId.LogParam()})  desStepId({desStepId.LogParam()})  attachmentName({attachmentName.LogParam()})");
            return AlmTestData.GetAttachmentFileLocation(testId, desStepId, attachmentName);
        }

        /// <summary>
        /// Takes the entity type and id from the arguments rather than from EntityType or Id.
        /// </summary>
        public List<IUIAction> GetUIActions(string entityType, long? almId)
        {
            _logger.Trace($"GetUIActions::entityType({entityType.LogParam()})  almId({almId.LogParam()})");
            return AlmTestData.GetUIActions(entityType, almId);
        }


        public List<string> GetTestBreadcrumb(string entityId, Dictionary<string, string> filter)
        {
            _logger.Trace($"GetTestBreadcrumb::entityId({entityId.LogParam()})  filter({filter.LogParam()})");
            return AlmTestData.GetTestBreadcrumb(entityId, filter);
        }


        /// <summary>
        /// This query and the ones after it take no arguments, so they answer for whatever
        /// AlmTestData currently holds.
        /// </summary>
        public bool IsFolder()
        {
            _logger.Trace("IsFolder::");
            return AlmTestData.IsFolder();
        }

        public bool FolderHasContents()
        {
            _logger.Trace("FolderHasContents::");
            return AlmTestData.FolderHasContents();
        }

        public bool TestHasRuns()
        {
            _logger.Trace("TestHasRuns::");
            return AlmTestData.TestHasRuns();
        }

        public bool TestIncludedInTestSet()
        {
            _logger.Trace("TestIncludedInTestSet::");
            return AlmTestData.TestIncludedInTestSet();
        }

        public bool TestConfigIncludedInTestSet()
        {
            _logger.Trace("TestConfigIncludedInTestSet::");
            return AlmTestData.TestConfigIncludedInTestSet();
        }

        /// <summary>
        /// Moves a test by ids through AlmTestData without running the MoveTo rules.
        /// </summary>
        public void MoveToFolder(string testId, string folderId)
        {
            _logger.Trace($"MoveToFolder::testId({testId.LogParam()})  folderId({folderId.LogParam()})");
            AlmTestData.MoveToFolder(testId, folderId);
        }

        public void AddReqCoverage(string id)
        {
            _logger.Trace($"AddReqCoverage::id({id.LogParam()})");
            AlmTestData.AddReqCoverage(id);
        }

        /// <summary>
        /// addComment and prepend pass through unchanged.
        /// </summary>
        public void RemoveReqCoverage(bool addComment, bool prepend)
        {
            _logger.Trace($"RemoveReqCoverage::addComment({addComment.LogParam()})  prepend({prepend.LogParam()})");
            AlmTestData.RemoveReqCoverage(addComment, prepend);
        }

        public bool ConfigHasRuns()
        {
            _logger.Trace("ConfigHasRuns::");
            return AlmTestData.ConfigHasRuns();
        }

        /// <summary>
        /// Uses the same verify-then-consequence pattern and results as CanPost, fixed to
        /// "TestCanAddComponentsToTest". The executable is fetched once before the loop, unlike in
        /// EnterModule. The next three permission checks differ only in executable name.
        /// </summary>
        public bool CanAddComponentsToTest()
        {
            _logger.Trace("CanAddComponentsToTest::");
            IExecutableSupport es = testRulesetEntity.GetExecutableSupport("TestCanAddComponentsToTest");

            for (; ; )
            {
                try
                {
                    es.ExecuteVerifications();
                    es.ExecuteConsequences();
                    return true;
                }
                catch (UIActionResponseException uiException)
                {
                    switch (almSystemSupport.HandleUIActionResponse(uiException, "Test"))
                    {
                        case HandleUIActionResult.TRUE:
                            return true;
                        case HandleUIActionResult.FALSE:
                            return false;
                        case HandleUIActionResult.CONTINUE:
                            continue;
                        default:
                            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + uiException.UIActionResponse.Status.ToString() + ")", uiException);
                    }
                }
            }
        }

        public bool CanRemoveComponentsFromTest()
        {
            _logger.Trace("CanRemoveComponentsFromTest::");
            IExecutableSupport es = testRulesetEntity.GetExecutableSupport("TestCanRemoveComponentsFromTest");

            for (; ; )
            {
                try
                {
                    es.ExecuteVerifications();
                    es.ExecuteConsequences();
                    return true;
                }
                catch (UIActionResponseException uiException)
                {
                    switch (almSystemSupport.HandleUIActionResponse(uiException, "Test"))
                    {
                        case HandleUIActionResult.TRUE:
                            return true;
                        case HandleUIActionResult.FALSE:
                            return false;
                        case HandleUIActionResult.CONTINUE:
                            continue;
                        default:
                            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + uiException.UIActionResponse.Status.ToString() + ")", uiException);
                    }
                }
            }
        }

        public bool CanAddFlowsToTest()
        {
            _logger.Trace("CanAddFlowsToTest::");
            IExecutableSupport es = testRulesetEntity.GetExecutableSupport("TestCanAddFlowsToTest");

            for (; ; )
            {
                try
                {
                    es.ExecuteVerifications();
                    es.ExecuteConsequences();
                    return true;
                }
                catch (UIActionResponseException uiException)
                {
                    switch (almSystemSupport.HandleUIActionResponse(uiException, "Test"))
                    {
                        case HandleUIActionResult.TRUE:
                            return true;
                        case HandleUIActionResult.FALSE:
                            return false;
                        case HandleUIActionResult.CONTINUE:
                            continue;
                        default:
                            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + uiException.UIActionResponse.Status.ToString() + ")", uiException);
                    }
                }
            }
        }

        public bool CanRemoveFlowsFromTest()
        {
            _logger.Trace("CanRemoveFlowsFromTest::");
            IExecutableSupport es = testRulesetEntity.GetExecutableSupport("TestCanRemoveFlowsFromTest");

            for (; ; )
            {
                try
                {
                    es.ExecuteVerifications();
                    es.ExecuteConsequences();
                    return true;
                }
                catch (UIActionResponseException uiException)
                {
                    switch (almSystemSupport.HandleUIActionResponse(uiException, "Test"))
                    {
                        case HandleUIActionResult.TRUE:
                            return true;
                        case HandleUIActionResult.FALSE:
                            return false;
                        case HandleUIActionResult.CONTINUE:
                            continue;
                        default:
                            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + uiException.UIActionResponse.Status.ToString() + ")", uiException);
                    }
                }
            }
        }

        /// <summary>
        /// The field-set getters below take a list of field names and return AlmTestData's nested
        /// dictionaries without reshaping them.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> GetCoveredRequirementFields(List<string> fieldNames)
        {
            _logger.Trace($"GetCoveredRequirementFields::fieldNames({fieldNames.LogParam()})");
            return AlmTestData.GetCoveredRequirementFields(fieldNames);
        }

        public Dictionary<string, Dictionary<string, string>> GetContainingTestSetFields(List<string> fieldNames)
        {
            _logger.Trace($"GetContainingTestSetFields::fieldNames({fieldNames.LogParam()})");
            return AlmTestData.GetContainingTestSetFields(fieldNames);
        }

        public Dictionary<string, Dictionary<string, string>> GetContainingTestSetFields_ByConfig(List<string> fieldNames)
        {
            _logger.Trace($"GetContainingTestSetFields_ByConfig::fieldNames({fieldNames.LogParam()})");
            return AlmTestData.GetContainingTestSetFields_ByConfig(fieldNames);
        }

        public Dictionary<string, Dictionary<string, string>> GetStepFields(List<string> fieldNames)
        {
            _logger.Trace($"GetStepFields::fieldNames({fieldNames.LogParam()})");
            return AlmTestData.GetStepFields(fieldNames);
        }

        public Dictionary<string, string> GetTestFields(int testId, List<string> fieldNames)
        {
            _logger.Trace($"GetTestFields::testId({testId.LogParam()})  fieldNames({fieldNames.LogParam()})");
            return AlmTestData.GetTestFields(testId, fieldNames);
        }

        /// <summary>
        /// Like GetTestFields but with a specific version number added.
        /// </summary>
        public Dictionary<string, string> GetTestFieldsForVersion(int testId, int version, List<string> fieldNames)
        {
            _logger.Trace($"GetTestFieldsForVersion::testId({testId.LogParam()})  version({version.LogParam()})  fieldNames({fieldNames.LogParam()})");
            return AlmTestData.GetTestFieldsForVersion(testId, version, fieldNames);
        }

        /// <summary>
        /// Each tuple pairs a type string with an id string, as AlmTestData returns them.
        /// </summary>
        public List<(string type, string id)> GetComponentStepIds()
        {
            _logger.Trace("GetComponentStepIds::");
            return AlmTestData.GetComponentStepIds();
        }

        public Dictionary<string, Dictionary<string, string>> GetConfigFields(List<string> fieldNames)
        {
            _logger.Trace($"GetConfigFields::fieldNames({fieldNames.LogParam()})");
            return AlmTestData.GetConfigFields(fieldNames);
        }

        /// <summary>
        /// depth defaults to 0 and passes through unchanged, as it does in GetChildTestFields.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> GetChildFolderFields(List<string> fieldNames, int depth = 0)
        {
            _logger.Trace($"GetChildFolderFields::fieldNames({fieldNames.LogParam()})  depth({depth.LogParam()})");
            return AlmTestData.GetChildFolderFields(fieldNames, depth);
        }

        public Dictionary<string, Dictionary<string, string>> GetChildTestFields(List<string> fieldNames, int depth = 0)
        {
            _logger.Trace($"GetChildTestFields::fieldNames({fieldNames.LogParam()})  depth({depth.LogParam()})");
            return AlmTestData.GetChildTestFields(fieldNames, depth);
        }

        /// <summary>
        /// directOnly passes through unchanged.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> GetLinkedDefectFields(List<string> fieldNames, bool directOnly)
        {
            _logger.Trace($"GetLinkedDefectFields::fieldNames({fieldNames.LogParam()})  directOnly({directOnly.LogParam()})");
            return AlmTestData.GetLinkedDefectFields(fieldNames, directOnly);
        }

        public Dictionary<string, Dictionary<string, string>> GetParentFolderFields(List<string> fieldNames)
        {
            _logger.Trace($"GetParentFolderFields::fieldNames({fieldNames.LogParam()})");
            return AlmTestData.GetParentFolderFields(fieldNames);
        }

        /// <summary>
        /// The called test is given by integer id.
        /// </summary>
        public int GetCalledTestStepCount(int calledTestId)
        {
            _logger.Trace($"GetCalledTestStepCount::calledTestId({calledTestId.LogParam()})");
            return AlmTestData.GetCalledTestStepCount(calledTestId);
        }

        /// <summary>
        /// StashState and RecoverStash only forward; this class keeps no copy of the stashed state.
        /// </summary>
        public void StashState()
        {
            _logger.Trace("StashState::");
            AlmTestData.StashState();
        }

        public void RecoverStash()
        {
            _logger.Trace("RecoverStash::");
            AlmTestData.RecoverStash();
        }

        /// <summary>
        /// GetUsingTests and GetUsingResources return AlmTestData's string lists without change.
        /// </summary>
        public List<string> GetUsingTests()
        {
            _logger.Trace("GetUsingTests::");
            return AlmTestData.GetUsingTests();
        }

        public List<string> GetUsingResources()
        {
            _logger.Trace("GetUsingResources::");
            return AlmTestData.GetUsingResources();
        }



        /// <summary>
        /// Fills the passed entity through AlmTestData and returns nothing.
        /// </summary>
        override public void FillDBEntity(ISignatureEntity entity)
        {
            _logger.Trace($"FillDBEntity::entity({entity.LogParam()})");
            AlmTestData.FillDBEntity(entity);
        }

        /// <summary>
        /// Returns the string AlmTestData.Clone produces for the given entity type.
        /// </summary>
        override public string Clone(string entType)
        {
            _logger.Trace($"Clone::entType({entType.LogParam()})");
            return AlmTestData.Clone(entType);
        }

        public string GetPath()
        {
            _logger.Trace("GetPath::");
            return AlmTestData.GetPath();
        }

        public List<int> GetCalledTests()
        {
            _logger.Trace("GetCalledTests::");
            return AlmTestData.GetCalledTests();
        }

        public List<int> GetCallingTests()
        {
            _logger.Trace("GetCallingTests::");
            return AlmTestData.GetCallingTests();
        }

        /// <summary>
        /// Ids are strings, and doPost passes through, so any posting after the copy happens inside
        /// AlmTestData.
        /// </summary>
        public void CopyReqCoverage(string sourceTestId, string targetTestId, bool doPost)
        {
            _logger.Trace($"CopyReqCoverage::sourceTestId({sourceTestId.LogParam()})  targetTestId({targetTestId.LogParam()})  doPost({doPost.LogParam()})");
            AlmTestData.CopyReqCoverage(sourceTestId, targetTestId, doPost);
        }


        /// <summary>
        /// Creates a folder structure under the selected test folder. verifyEntitySelected runs
        /// first, so a missing selection throws ArgumentException before the id is parsed. Example:
        /// a folder id "57" becomes 57 and goes to FolderStructureSupport with the type
        /// "TestFolder". A non-numeric id makes int.Parse throw FormatException.
        /// </summary>
        override public void CreateFolderStructure(IFolderStructure folderStructure)
        {
            _logger.Trace($"CreateFolderStructure::folderStructure({folderStructure.LogParam()})");
            verifyEntitySelected("TestFolder");

            int folderId = int.Parse(AlmTestData.GetEntityId("TestFolder"));
            FolderStructureSupport.CreateFolderStructure(folderStructure, folderId, "TestFolder");
        }

        /// <summary>
        /// Every argument passes to AlmTestData unchanged.
        /// </summary>
        override public void SendEmail(string subject, string comment, string toUsers, string ccUsers, string groups, string addAttachments, bool queue, int maxCount)
        {
            _logger.Trace($"SendEmail::subject({subject.LogParam()})  comment({comment.LogParam()})  toUsers({toUsers.LogParam()})  ccUsers({ccUsers.LogParam()})  groups({groups.LogParam()})  addAttachments({addAttachments.LogParam()})  queue({queue.LogParam()})  maxCount({maxCount.LogParam()})");
            AlmTestData.SendEmail(subject, comment, toUsers, ccUsers, groups, addAttachments, queue, maxCount);
        }

        /// <summary>
        /// Returns normally when the part is selected. Otherwise it throws ArgumentException with
        /// paramName "entType" and a message such as "No TestFolder Selected".
        /// </summary>
        private void verifyEntitySelected(string entType)
        {
            _logger.Trace($"verifyEntitySelected::entType({entType.LogParam()})");
            if (!AlmTestData.IsEntitySelected(entType))
            {
                throw new ArgumentException("No " + entType.ToString() + " Selected", "entType");
            }
        }

        override public List<IApproverViewEntityItem> GetApproverList(string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues, int limit, string firstKey, string lastKey, int direction, string uiActionName)
        {
            _logger.Trace($"GetApproverList::approvalPendingFieldName({approvalPendingFieldName.LogParam()})  approvalStatusFieldName({approvalStatusFieldName.LogParam()})  FieldValues({FieldValues.LogParam()})  limit({limit.LogParam()})  firstKey({firstKey.LogParam()})  lastKey({lastKey.LogParam()})  direction({direction.LogParam()})  uiActionName({uiActionName.LogParam()})");
            throw new NotImplementedException("First GetApproverList is not implemented");
        }

        /// <summary>
        /// Page-based overload; fields, perPage and pageNumber go to AlmTestData unchanged.
        /// </summary>
        override public List<IApproverViewEntityItem> GetApproverList(List<string> fields, string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues, int perPage, int pageNumber, string uiActionName)
        {
            _logger.Trace($"GetApproverList::fields({fields.LogParam()})  approvalPendingFieldName({approvalPendingFieldName.LogParam()})  approvalStatusFieldName({approvalStatusFieldName.LogParam()})  FieldValues({FieldValues.LogParam()})  perPage({perPage.LogParam()})  pageNumber({pageNumber.LogParam()})  uiActionName({uiActionName.LogParam()})");
            return AlmTestData.GetApproverList(fields, approvalPendingFieldName, approvalStatusFieldName, FieldValues, perPage, pageNumber, uiActionName);
        }



        /// <summary>
        /// Takes the same approval filters as the paged list.
        /// </summary>
        override public int GetApproverListCount(string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues)
        {
            _logger.Trace($"GetApproverListCount::approvalPendingFieldName({approvalPendingFieldName.LogParam()})  approvalStatusFieldName({approvalStatusFieldName.LogParam()})  FieldValues({FieldValues.LogParam()})");
            return AlmTestData.GetApproverListCount(approvalPendingFieldName, approvalStatusFieldName, FieldValues);
        }

        /// <summary>
        /// Asks the ALM helper directly rather than AlmTestData.
        /// </summary>
        override public IOtaField GetOtaFieldDefinition(string fieldName)
        {
            _logger.Trace($"GetOtaFieldDefinition::fieldName({fieldName.LogParam()})");
            return ALMSystemSupport.AlmHelper.GetOtaField(fieldName);
        }

        /// <summary>
        /// entityType passes through here, as it does for GetAttachmentList and GetDefectCount.
        /// </summary>
        override public int GetAttachmentCount(string entityType)
        {
            _logger.Trace($"GetAttachmentCount::entityType({entityType.LogParam()})");
            return AlmTestData.GetAttachmentCount(entityType);
        }

        override public string GetAttachmentList(string entityType)
        {
            _logger.Trace($"GetAttachmentList::entityType({entityType.LogParam()})");
            return AlmTestData.GetAttachmentList(entityType);
        }

        override public int GetDefectCount(string entityType)
        {
            _logger.Trace($"GetDefectCount::entityType({entityType.LogParam()})");
            return AlmTestData.GetDefectCount(entityType);
        }

        /// <summary>
        /// Forwards to AlmTestData.EntityExists.
        /// </summary>
        override public bool AlmEntityExists(string id)
        {
            _logger.Trace($"AlmEntityExists::id({id.LogParam()})");
            return AlmTestData.EntityExists(id);
        }

        /// <summary>
        /// Hides the base property with new rather than overriding it, and the setter stores the
        /// value in both the base class and AlmTestData. An assignment made through a reference
        /// typed as the base class reaches only the base setter.
        /// </summary>
        new public IVirtualFieldSupport VirtualFieldSupport
        {
            get => base.VirtualFieldSupport;
            set
            {
                base.VirtualFieldSupport = value;
                // The value is copied to whichever AlmTestData the helper returns now. A data
                // object the helper returns later holds it only after the property is set again.
                AlmTestData.VirtualFieldSupport = value;
            }
        }

        /// <summary>
        /// Static logger named after the declaring type's full name. It is initialised before any
        /// instance exists, so the constructor's trace line can use it.
        /// </summary>
        static log4net.ILog _logger = log4net.LogManager.GetLogger(
                    System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName
                );
    }
}
