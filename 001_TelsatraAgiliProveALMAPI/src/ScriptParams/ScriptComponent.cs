using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Ruleset;
using Telsatra.AgiliProve.ALM.Data.COM;
using Telsatra.AgiliProve.Core.API.Tools;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Telsatra.AgiliProve.ALM.API.ScriptParams
{
    /// <summary>
    /// Containes a set of commands to manipulate Components in ALM when writing Rule Scripts
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Always)]
    public class ScriptComponent
    {
        /// <summary>
        /// Every member works through this global's component support, so the component loaded
        /// there is shared by all calls made in the script.
        /// </summary>
        private AP_Global _AP_Global = null;

        /// <summary>
        /// Internal class constructor
        /// Not intended for general consumption
        /// </summary>
        /// <param name="apGlobal"></param>
        public ScriptComponent(AP_Global apGlobal)
        {
            // No null check is made here. A null global fails on the first member call instead.
            _AP_Global = apGlobal;
        }

        /// <summary>
        /// Checks the loaded Component in to ALM, if it is checked out
        /// </summary>
        /// <param name="comment">Version control comment to check in with</param>
        [ApiMemberVersion("2013.1.0.4814", "8.10.6634.0")]
        public void CheckIn(string comment)
        {
            var systemEntity = _AP_Global._ALMSystemSupport.ComponentSystemEntitySupport;

            // Check in only when checked out, so calling this on a component that is not checked
            // out does nothing but log.
            if (systemEntity.IsCheckedOut())
                systemEntity.CheckIn(comment, true);

            // Logged whether or not a check-in took place, so the log line does not show that one
            // happened.
            if (_AP_Global._autoLog)
                _AP_Global.AP_Helper.LogData("AL:  Component.CheckIn()");
        }

        /// <summary>
        /// Checks a specific Component in to ALM, if it is checked out.
        /// NOTE: This operation will not change the current working Component, so it is backed up and restored afterwards.
        /// </summary>
        /// <param name="componentId">
        /// The ID of the Component that needs to be checked in.
        /// Cannot be a Component Template.
        /// </param>
        /// <param name="comment">Version control comment to check in with</param>
        [ApiMemberVersion("8.10.6635.0", "8.10.6665.0")]
        public void CheckIn(string componentId, string comment)
        {
            var systemEntity = _AP_Global._ALMSystemSupport.ComponentSystemEntitySupport;

            // Stash before AlmOtaSetup replaces the loaded component, so RecoverStash can bring
            // back the component the script was working on.
            systemEntity.StashState();
            systemEntity.AlmOtaSetup(componentId, false);

            if (systemEntity.IsCheckedOut())
                systemEntity.CheckIn(comment, true);

            // The log text is the same as the single-argument CheckIn and does not name
            // componentId.
            if (_AP_Global._autoLog)
                _AP_Global.AP_Helper.LogData("AL:  Component.CheckIn()");

            // Restore after logging. The stash is popped once per StashState, so each stash here
            // has exactly one matching recover.
            systemEntity.RecoverStash();
        }

        /// <summary>
        /// Checks the loaded Component out of ALM, if it is not already checked out.
        /// </summary>
        /// <param name="comment">Version control comment to call the checkout with</param>
        /// <returns>Returns true if requested Component was checked out, false if not</returns>
        [ApiMemberVersion("2013.1.0.4814", "8.10.6666.0")]
        public bool CheckOut(string comment)
        {
            var systemEntity = _AP_Global._ALMSystemSupport.ComponentSystemEntitySupport;

            bool isCheckedOut = false;

            // The out flag reports whether this call checked the component out. It stays false
            // when no check-out happened.
            systemEntity.CheckOut(comment, true, out isCheckedOut);

            if (_AP_Global._autoLog)
                _AP_Global.AP_Helper.LogData(string.Format("AL:  Component.CheckOut(comment) = {0}", isCheckedOut));

            return isCheckedOut;
        }

        /// <summary>
        /// Checks a specific Component out of ALM, if it is not already checked out.
        /// NOTE: This operation will not change the current working Component, so it is backed up and restored afterwards.
        /// </summary>
        /// <param name="componentId">
        /// The ID of the Component that needs to be checked out.
        /// Cannot be a Component Template.
        /// </param>
        /// <param name="comment">Version control comment to call the checkout with</param>
        /// <returns>Returns true if requested Component was checked out, false if not</returns>
        [ApiMemberVersion("8.10.6667.0")]
        public bool CheckOut(string componentId, string comment)
        {
            var systemEntity = _AP_Global._ALMSystemSupport.ComponentSystemEntitySupport;

            systemEntity.StashState();
            systemEntity.AlmOtaSetup(componentId, false);

            bool isCheckedOut = false;

            // Checks out the component named by componentId, not the one loaded before the call.
            // RecoverStash below returns to that one.
            systemEntity.CheckOut(comment, true, out isCheckedOut);

            if (_AP_Global._autoLog)
                _AP_Global.AP_Helper.LogData(string.Format("AL:  Component.CheckOut(comment) = {0}", isCheckedOut));

            // Restore before returning the result so the caller sees its original component
            // loaded.
            systemEntity.RecoverStash();

            return isCheckedOut;
        }

        /// <summary>
        /// Clears the required flag on the specified field
        /// </summary>
        /// <param name="fldName">Name of the field</param>
        /// <param name="ignoreError">Flag to ignore errors or not</param>
        [ApiMemberVersion("2013.1.0.4814", "8.10.5983.0")]
        public void ClearFieldReqd(string fldName, bool ignoreError = true)
        {
            var systemEntity = _AP_Global._ALMSystemSupport.ComponentSystemEntitySupport;

            // ignoreError defaults to true, so scripts that omit it have errors ignored unless
            // they pass false.
            systemEntity.ClearFieldReqd(fldName, ignoreError);
        }

        /// <summary>
        /// Turns required flag on for the specified field
        /// </summary>
        /// <param name="fldName">Name of the field</param>
        /// <param name="ignoreError">Flag to ignore errors or not</param>
        [ApiMemberVersion("2013.1.0.4814", "8.10.5983.0")]
        public void SetFieldReqd(string fldName, bool ignoreError = true)
        {
            var systemEntity = _AP_Global._ALMSystemSupport.ComponentSystemEntitySupport;

            // Same default as ClearFieldReqd: errors are ignored unless the script passes false.
            systemEntity.SetFieldReqd(fldName, ignoreError);
        }

        /// <summary>
        /// Gets a dictionary of the values of the specified fields for the specified Component ID.
        /// Supports all ALM Component fields.
        /// </summary>
        /// <param name="componentId">Id of the Component to retrieve the field data for</param>
        /// <param name="fieldNames">A list of field names to retrieve the field data for</param>
        /// <returns>A dictionary of field names/data for the requested field names for the specified Component ID</returns>
        [ApiMemberVersion("8.10.5211.0")]
        public Dictionary<string, string> GetComponentFields(string componentId, List<string> fieldNames)
        {
            // int.Parse throws FormatException for non-numeric text, ArgumentNullException for
            // null and OverflowException outside the Int32 range. For example, "42" works, while
            // "C42" fails before any lookup.
            var fieldValues = _AP_Global._ALMSystemSupport.ComponentSystemEntitySupport.GetComponentFields(int.Parse(componentId), fieldNames);

            if (_AP_Global._autoLog)
                _AP_Global.AP_Helper.LogData(string.Format("AL:  Component.GetComponentFields(# of Fields: {0}) for Component {1}", fieldNames.Count, componentId));

            return fieldValues;
        }

       /// <summary>
        /// Gets a dictionary of the values of the specified fields for the specified Component ID and Version.
        /// THIS IS NOT A SNAPSHOT OF THE COMPONENT VERSION.
        /// Supports all ALM Component fields.
        /// </summary>
        /// <param name="componentId">Id of the Component to retrieve the field data for</param>
        /// <param name="version">Version of the Component to retrieve the data for</param>
        /// <param name="fieldNames">A list of field names to retrieve the field data for</param>
        /// <returns>A dictionary of field names/data for the requested field names for the specified Component ID and Component Version</returns>
        [ApiMemberVersion("8.10.5951.0")]
        public Dictionary<string, string> GetComponentFieldsForVersion(string componentId, string version, List<string> fieldNames)
        {
            // Both the component ID and the version must parse as Int32, e.g. "42" and "3". Either
            // failing throws before the lookup.
            var fieldValues = _AP_Global._ALMSystemSupport.ComponentSystemEntitySupport.GetComponentFieldsForVersion(int.Parse(componentId),
                                                                                                                     int.Parse(version),
                                                                                                                     fieldNames);

            if (_AP_Global._autoLog)
                _AP_Global.AP_Helper.LogData(string.Format("AL:  Component.GetComponentFieldsForVersion(# of Fields: {0}) for Component {1} / {2}",
                                                           fieldNames.Count,
                                                           componentId,
                                                           version));

            return fieldValues;
        }

        /// <summary>
        /// Gets the current value of a specified Component field
        /// </summary>
        /// <param name="fieldName">Internal name of Component field to get data</param>
        /// <returns>Value of field if Component was loaded, otherwise empty string.</returns>
        [ApiMemberVersion("2013.1.0.4814")]
        public string GetFieldValue(string fieldName)
        {
            var comment = _AP_Global._ALMSystemSupport.ComponentSystemEntitySupport.GetFieldValue(fieldName);

            if (_AP_Global._autoLog)
                _AP_Global.AP_Helper.LogData("AL:  Component.GetFieldValue(\"" + fieldName + "\") = '" + comment + "'");

            return comment;
        }

        /// <summary>
        /// Gets the values specified parent folder fields of the currently loaded component.
        /// </summary>
        /// <param name="fieldNames">A list of folder field names to retrieve the field data for</param>
        /// <returns>
        /// A dictionary, keyed by folder Id number,
        /// of dictionaries of the values of the specified field names.
        /// </returns>
        [ApiMemberVersion("8.10.5213.0")]
        public Dictionary<string, Dictionary<string, string>> GetParentFolderFields(List<string> fieldNames)
        {
            var folderValues = _AP_Global._ALMSystemSupport.ComponentSystemEntitySupport.GetParentFolderFields(fieldNames);

            if (_AP_Global._autoLog)
                _AP_Global.AP_Helper.LogData(string.Format("AL:  Component.GetParentFolderFields(# of Fields: {0}) = # of Folders: {1}", fieldNames.Count, folderValues.Count));

            return folderValues;
        }

        /// <summary>
        /// Gets the values specified parent folder fields of the specified component.
        /// </summary>
        /// <param name="componentId">Id of the Component to retrieve the folder field data for</param>
        /// <param name="fieldNames">A list of folder field names to retrieve the field data for</param>
        /// <returns>
        /// A dictionary, keyed by folder Id number, 
        /// of dictionaries of the values of the specified field names.
        /// </returns>
        [ApiMemberVersion("8.10.6635.0", "8.10.6666.0")]
        public Dictionary<string, Dictionary<string, string>> GetParentFolderFields(string componentId, List<string> fieldNames)
        {
            var systemEntity = _AP_Global._ALMSystemSupport.ComponentSystemEntitySupport;

            systemEntity.StashState();
            // The parent folders are those of componentId, read while it is loaded. They are
            // collected before RecoverStash restores the earlier component.
            systemEntity.AlmOtaSetup(componentId, false);

            var folderValues = systemEntity.GetParentFolderFields(fieldNames);

            if (_AP_Global._autoLog)
                _AP_Global.AP_Helper.LogData(
                    string.Format("AL:  Component.GetParentFolderFields(# of Fields: {0}) = # of Folders: {1}",
                                                           fieldNames.Count,
                                                           folderValues.Count));

            systemEntity.RecoverStash();

            return folderValues;
        }

        /// <summary>
        /// Gets the values specified child folder fields of the currently loaded component.
        /// </summary>
        /// <param name="fieldNames">A list of folder field names to retrieve the folder data for</param>
        /// <param name="depth">
        /// Depth into each of the child folders to traverse while collecting 
        /// folder field values. If '0' (the default), will just collect 
        /// values from the immidiate child folders.
        /// </param>
        /// <returns>
        /// A dictionary, keyed by folder Id number, 
        /// of dictionaries of the values of the specified field names.
        /// </returns>
        [ApiMemberVersion("8.10.5213.0")]
        public Dictionary<string, Dictionary<string, string>> GetChildFolderFields(List<string> fieldNames, int depth = 0)
        {
            // A depth of 0 collects only the immediate child folders. Larger values go that many
            // levels further down.
            var folderValues = _AP_Global._ALMSystemSupport.ComponentSystemEntitySupport.GetChildFolderFields(fieldNames, depth);

            if (_AP_Global._autoLog)
                _AP_Global.AP_Helper.LogData(
                    string.Format("AL:  Component.GetChildFolderFields(# of Fields: {0}) = # of Component Folders: {1}",
                                                           fieldNames.Count,
                                                           folderValues.Count));

            return folderValues;
        }

        /// <summary>
        /// Gets the values specified child folder fields of the specified Component Folder.
        /// </summary>
        /// <param name="folderId">ID of the folder to start looking for folders fields</param>
        /// <param name="fieldNames">A list of folder field names to retrieve the folder data for</param>
        /// <param name="depth">
        /// Depth into each of the child folders to traverse while collecting 
        /// folder field values. If '0' (the default), will just collect
        /// values from the immidiate child folders.
        /// </param>
        /// <returns>
        /// A dictionary, keyed by folder Id number, 
        /// of dictionaries of the values of the specified field names.
        /// </returns>
        [ApiMemberVersion("8.10.6635.0", "8.10.6666.0")]
        public Dictionary<string, Dictionary<string, string>> GetChildFolderFields(string folderId, List<string> fieldNames, int depth = 0)
        {
            var systemEntity = _AP_Global._ALMSystemSupport.ComponentSystemEntitySupport;

            systemEntity.StashState();
            // Unlike the component overloads, this loads a folder as the working entity, so child
            // folders are found from folderId.
            systemEntity.AlmOtaComponentFolderSetup(folderId, false);

            // This is the same support object as systemEntity, so it reads from the folder loaded
            // just above.
            Dictionary<string, Dictionary<string, string>> folderValues = _AP_Global._ALMSystemSupport.ComponentSystemEntitySupport.GetChildFolderFields(fieldNames, depth);

            if (_AP_Global._autoLog)
                _AP_Global.AP_Helper.LogData(
                    string.Format("AL:  Component.GetChildFolderFields(# of Fields: {0}) = # of Component Folders: {1}",
                                                           fieldNames.Count,
                                                           folderValues.Count));

            systemEntity.RecoverStash();

            return folderValues;
        }

        /// <summary>
        /// Gets the values specified component fields of the specified child component folder.
        /// </summary>
        /// <param name="fieldNames">A list of component field names to retrieve the folder data for</param>
        /// <param name="depth">
        /// Depth into each of the child folders to traverse while collecting 
        /// folder field values. If '0' (the default), will just collect 
        /// values from the immidiate child folders.
        /// </param>
        /// <returns>
        /// A dictionary, keyed by component Id number, 
        /// of dictionaries of the values of the specified field names.
        /// </returns>
        [ApiMemberVersion("8.10.5213.0")]
        public Dictionary<string, Dictionary<string, string>> GetChildComponentFields(List<string> fieldNames, int depth = 0)
        {
            // The result is keyed by component ID, so its Count is the number of components found,
            // not the number of folders.
            var componentValues = _AP_Global._ALMSystemSupport.ComponentSystemEntitySupport.GetChildComponentFields(fieldNames, depth);

            if (_AP_Global._autoLog)
                _AP_Global.AP_Helper.LogData(
                    string.Format("AL:  Component.GetChildComponentFields(# of Fields: {0}) = # of Components: {1}",
                                                           fieldNames.Count,
                                                           componentValues.Count));

            return componentValues;
        }

        /// <summary>
        /// Tests whether or not the loaded Component is checked out of ALM
        /// </summary>
        /// <returns>Returns true if requested Component is checked out, otherwise false</returns>
        [ApiMemberVersion("2013.1.0.4814", "8.10.5213.7")]
        public bool IsCheckedOut()
        {
            var systemEntity = _AP_Global._ALMSystemSupport.ComponentSystemEntitySupport;

            // Reads the state of whichever component is loaded at call time. Nothing is loaded or
            // restored here.
            bool isCheckedOut = systemEntity.IsCheckedOut();

            if (_AP_Global._autoLog)
                _AP_Global.AP_Helper.LogData(string.Format("AL:  Component.IsCheckedOut() = {0}", isCheckedOut));

            return isCheckedOut;
        }

        /// <summary>
        /// Tests whether or not a specific Component is checked out of ALM.
        /// NOTE: This operation will not change the current working Component, so it is backed up and restored afterwards.
        /// </summary>
        /// <returns>Returns true if requested Component is checked out, otherwise false</returns>
        [ApiMemberVersion("8.10.5213.0", "8.10.6666.0")]
        public bool IsCheckedOut(string componentId)
        {
            var systemEntity = _AP_Global._ALMSystemSupport.ComponentSystemEntitySupport;

            systemEntity.StashState();
            // Only the check-out state of componentId is read here. The earlier working component
            // comes back at RecoverStash.
            systemEntity.AlmOtaSetup(componentId, false);

            bool isCheckedOut = systemEntity.IsCheckedOut();

            if (_AP_Global._autoLog)
                _AP_Global.AP_Helper.LogData(string.Format("AL:  Component.IsCheckedOut() = {0}", isCheckedOut));

            systemEntity.RecoverStash();

            return isCheckedOut;
        }

        /// <summary>
        /// Moves the specified Component to the speciifed Component Folder
        /// in ALM
        /// </summary>
        /// <param name="componentId">ID of Component to move</param>
        /// <param name="folderId">ID of folder to move Component to</param>
        [ApiMemberVersion("2013.1.0.4814")]
        public void MoveToFolder(string componentId, string folderId)
        {
            var systemEntity = _AP_Global._ALMSystemSupport.ComponentSystemEntitySupport;

            // IDs are passed as strings, unparsed. Any validation of componentId or folderId
            // happens in MoveToFolder.
            systemEntity.MoveToFolder(componentId, folderId);

            if (_AP_Global._autoLog)
                _AP_Global.AP_Helper.LogData("AL:  Component.MoveToFolder(\"" + componentId + "\", \"" + folderId + "\")");
        }

        /// <summary>
        /// Parses the Tokens on a specified field value
        /// </summary>
        /// <param name="data">Text containing the tokens to parse</param>
        /// <returns>The text with its tokens replaced</returns>
        [ApiMemberVersion("2013.1.0.5167")]
        public string ParseTokens(string data)
        {
            // Token parsing goes through the ruleset entity registered under "Component", not
            // through the component support object.
            var rulesetEntity = _AP_Global._ALMSystemSupport.RulesetContext.GetRulesetEntity("Component");

            string pTokenVal = rulesetEntity.ParseTokens(data);

            if (_AP_Global._autoLog)
                _AP_Global.AP_Helper.LogData("AL:  Component.ParseTokens(\"" + data + "\") = '" + pTokenVal + "'");

            return pTokenVal;
        }

        /// <summary>
        /// Sets the value of a specified Component field
        /// </summary>
        /// <param name="fieldName">Internal name of Component field to set</param>
        /// <param name="newValue">New value of the specified field</param>
        /// <param name="force">Force the field to be set regardless of whether it is allowed to change</param>
        [ApiMemberVersion("2013.1.0.4814")]
        public bool SetFieldValue(string fieldName, string newValue, bool force = false)
        {
            var systemEntity = _AP_Global._ALMSystemSupport.ComponentSystemEntitySupport;

            // No logging happens in this method, even with auto-logging on. The bool result is the
            // only sign of whether the write happened.
            if (force || systemEntity.FieldCanChange(fieldName, newValue))
            {
                systemEntity.SetFieldValue(fieldName, newValue);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sets the value of a specified ComponentStep field
        /// </summary>
        /// <param name="stepId">Step ID to set the specified field</param>
        /// <param name="fieldName">Internal name of Component Step field to set</param>
        /// <param name="newValue">New value of the specified field</param>
        /// <param name="force">Force the field to be set regardless of whether it is allowed to change</param>
        [ApiMemberVersion("2013.1.0.4814", "2013.1.0.5852")]
        public bool SetStepFieldValue(string stepId, string fieldName, string newValue, bool force = false)
        {
            var systemEntity = _AP_Global._ALMSystemSupport.ComponentSystemEntitySupport;
            // The cast needs the support object to be a ComponentSystemEntitySupport. Any other
            // type throws InvalidCastException before the stash is taken.
            AlmComponentData componentStep = (AlmComponentData)((ComponentSystemEntitySupport)systemEntity).AlmComponentData;

            systemEntity.StashState();

            // Loads the step with the given ID into the component data so SetFieldValue and Post
            // below act on that step.
            componentStep.AlmComponentStepSetup(stepId, false);

            bool isChanged = false;

            if (force || systemEntity.FieldCanChange(fieldName, newValue))
            {
                componentStep.SetFieldValue(fieldName, newValue);
                isChanged = true;
            }
            
            // Post runs whether or not a value was set, so an unchanged step is posted as well.
            componentStep.Post("ComponentStep", false);

            // Restore after posting the step so the loaded component is the one from before the
            // call.
            systemEntity.RecoverStash();

            return isChanged;
        }

        /// <summary>
        /// Sets the value of a specified Component field for a specified Component.
        /// NOTE: This operation will not change the current working Component, so it is backed up and restored afterwards.
        /// </summary>
        /// <param name="componentId">Component ID to set the specified field</param>
        /// <param name="fieldName">Internal name of Component field to set</param>
        /// <param name="newValue">New value of the specified field</param>
        /// <param name="force">Force the field to be set regardless of whether it is allowed to change</param>
        [ApiMemberVersion("2013.1.0.5167", "8.10.5852.0")]
        public bool SetFieldValue(string componentId, string fieldName, string newValue, bool force = false)
        {
            bool stateChanged = false;
            bool checkedOutHere = false;
            var systemEntity = _AP_Global._ALMSystemSupport.ComponentSystemEntitySupport;

            bool isVersionControl = systemEntity.IsVersionControl();
            // This is the raw token text. It is replaced with the parsed comment only under
            // version control. Without version control no check-out or check-in happens, so the
            // unparsed text is never sent.
            string comment = "#ScriptVersionControlComment#";

            if (isVersionControl)
                comment = systemEntity.RulesetContext.ParseTokens("#ScriptVersionControlComment#");

            // Stash only when the target differs from the component already loaded. Reloading the
            // current component needs no restore, so stateChanged stays false and the exit paths
            // skip RecoverStash.
            if (!systemEntity.GetEntityId("Component").Equals(componentId))
            {
                systemEntity.StashState();
                stateChanged = true;
            }

            // The setup runs even when the target is already the loaded component, so the field
            // write and Post below always act on componentId.
            systemEntity.AlmOtaSetup(componentId, false);

            // With force set, FieldCanChange is not consulted. Otherwise a refused change returns
            // false and nothing is written, checked out or posted.
            if (force || systemEntity.FieldCanChange(fieldName, newValue))
            {
                if (isVersionControl)
                {
                    // NOTE: this check-out can fail!
                    systemEntity.CheckOut(comment, true, out checkedOutHere);
                }

                systemEntity.SetFieldValue(fieldName, newValue);
                systemEntity.Post("Component", false);

                // Check in only when this call made the check-out. A component the user had
                // already checked out stays checked out after the write.
                if (isVersionControl & checkedOutHere)
                    systemEntity.CheckIn(comment, true);

                // Restore before returning so the caller's loaded component is back in place after
                // a successful write.
                if (stateChanged)
                    systemEntity.RecoverStash();

                return true;
            }

            // The no-change path must restore too. Otherwise the loaded component would remain the
            // one named by componentId.
            if (stateChanged)
                systemEntity.RecoverStash();

            return false;
        }

        /// <summary>
        /// Sets the value of a specified Component step field for a specified Component and stepId.
        /// NOTE: This operation will not change the current working Component, so it is backed up and restored afterwards.
        /// </summary>
        /// <param name="componentId">Component ID to set the specified field</param>
        /// <param name="stepId">Step ID to set the specified field</param>
        /// <param name="fieldName">Internal name of Component field to set</param>
        /// <param name="newValue">New value of the specified field</param>
        /// <param name="force">Force the field to be set regardless of whether it is allowed to change</param>
        [ApiMemberVersion("8.10.6665.0")]
        public bool SetStepFieldValue(string componentId, string stepId, string fieldName, string newValue, bool force = false)
        {
            bool checkedOutHere = false;
            var systemEntity = _AP_Global._ALMSystemSupport.ComponentSystemEntitySupport;
            AlmComponentData componentStep = (AlmComponentData)((ComponentSystemEntitySupport)systemEntity).AlmComponentData;

            // This overload always stashes, even when componentId is the loaded component, so it
            // always restores afterwards.
            systemEntity.StashState();

            bool isVersionControl = systemEntity.IsVersionControl();
            string comment = "#ScriptVersionControlComment#";

            if (isVersionControl)
                comment = systemEntity.RulesetContext.ParseTokens("#ScriptVersionControlComment#");

            // Loads the component and its step together. The null argument is passed as is.
            componentStep.AlmComponentSetup(componentId, stepId, null, false);

            if (force || systemEntity.FieldCanChange(fieldName, newValue))
            {
                if (isVersionControl)
                {
                    // NOTE: this check-out can fail!
                    systemEntity.CheckOut(comment, true, out checkedOutHere);
                }

                systemEntity.SetFieldValue(fieldName, newValue);
                systemEntity.Post("ComponentStep", false);

                // As in the component overload, check in only what this call checked out.
                if (isVersionControl & checkedOutHere)
                    systemEntity.CheckIn(comment, true);

                // Restore before returning on the success path.
                systemEntity.RecoverStash();

                return true;
            }

            // Restore on the refused-change path as well, so the stash taken at the start is
            // always popped.
            systemEntity.RecoverStash();

            return false;
        }

        /// <summary>
        /// Undoes a Check-out of the loaded Component
        /// </summary>
        [ApiMemberVersion("2013.1.0.4814")]
        public void UndoCheckOut()
        {
            var systemEntity = _AP_Global._ALMSystemSupport.ComponentSystemEntitySupport;
            // Unlike CheckIn, no check-out test runs first. The undo request goes out whatever the
            // current state is.
            systemEntity.UndoCheckOut(true);

            if (_AP_Global._autoLog)
                _AP_Global.AP_Helper.LogData("AL:  Component.UndoCheckOut()");
        }

        /// <summary>
        /// Undoes a Check-out of a specific Component.
        /// NOTE: This operation will not change the current working Component, so it is backed up and restored afterwards.
        /// </summary>
        [ApiMemberVersion("8.10.6666.0")]
        public void UndoCheckOut(string componentId)
        {
            var systemEntity = _AP_Global._ALMSystemSupport.ComponentSystemEntitySupport;

            systemEntity.StashState();
            // Loads componentId so the undo applies to it, not to the component loaded before the
            // call.
            systemEntity.AlmOtaSetup(componentId, false);

            systemEntity.UndoCheckOut(true);

            if (_AP_Global._autoLog)
                _AP_Global.AP_Helper.LogData("AL:  Component.UndoCheckOut()");

            // Restore after logging so the earlier working component is loaded again.
            systemEntity.RecoverStash();
        }

        /// <summary>
        /// Determines if a Component has been signed by a specific user
        /// </summary>
        /// <param name="userName">Name of the user to look for</param>
        /// <param name="activeSigsOnly">Only consider active signatures</param>
        /// <param name="ignoreMeanings">Signature meanings to ignore</param>
        /// <returns>True if a matching signature was found, otherwise false</returns>
        [ApiMemberVersion("2013.1.0.5167")]
        public bool UserHasSignature(string userName, bool activeSigsOnly, string ignoreMeanings)
        {
            // ignoreMeanings is passed through as a single string. Any splitting of it is left to
            // HasSignature.
            var uhs = _AP_Global._ALMSystemSupport.ComponentSystemEntitySupport.HasSignature(userName, activeSigsOnly, ignoreMeanings);

            if (_AP_Global._autoLog)
                _AP_Global.AP_Helper.LogData("AL:  Component.UserHasSignature(\"" + userName + "\", " + activeSigsOnly.ToString() + ", \"" + ignoreMeanings + "\") = '" + uhs.ToString() + "'");

            return uhs;
        }
    }
}
