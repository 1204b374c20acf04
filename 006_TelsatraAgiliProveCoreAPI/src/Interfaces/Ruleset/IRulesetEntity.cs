/*
 * One entity a ruleset acts on. It is named, labelled and typed, and it is tied back to its
 * ruleset context and to the host-side ISystemEntitySupport. It groups executable supports and
 * state machines by name, actions, and field mappings with their listeners. It also handles
 * signatures, parses tokens and writes plain-text documentation to a TextWriter.
 */
using Telsatra.AgiliProve.Core.API.Interfaces.Models;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.Listeners;
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using System.Collections.Generic;

namespace Telsatra.AgiliProve.Core.API.Interfaces.Ruleset
{
    public interface IRulesetEntity : IPersist, IDiff, ISimpleDocumentation
    {

        string Name { get; }
        string Label { get; }
        IRulesetContext RulesetContext { get; }

        void Clear();

        ISystemEntitySupport SystemEntitySupport { get; }
        /// <summary>
        /// The host support is read through the get-only property above and is set only through
        /// this method.
        /// </summary>
        void SetSystemEntitySupport(ISystemEntitySupport systemEntitySupport);

        string RulesetEntityType { get; }

        void AddExecutableSupport(IExecutableSupport obj);
        IExecutableSupport GetExecutableSupport(string name);
        List<string> GetExecutableSupportNames();

        void AddStateMachine(string name, IStateMachine obj);
        IStateMachine GetStateMachine(string stateMachineName);
        List<string> GetStateMachineNames();
        /// <summary>
        /// Takes a state machine name, whereas IStateMachine.GetAvailableTransitions takes a
        /// current status.
        /// </summary>
        List<string> GetAvailableTransitions(string stateMachineName);
        List<string> GetStateList();
        /// <summary>
        /// Rename and removal of states match IStateNameListener, whose two methods take the same
        /// arguments; listeners are registered below.
        /// </summary>
        void RenameState(string origStateName, string newStateName);
        void RemoveState(string stateName);

        void AddStateNameListener(IStateNameListener obj);
        void RemoveStateNameListener(IStateNameListener obj);


        IAction GetActionByName(string actionName);
        List<IAction> ActionList { get; }
        bool ExecuteAction(string actionName);

        IFieldMapping FieldMapping { get; set; }
        /// <summary>
        /// Field values are read and written by name; GetFieldName takes a map name instead.
        /// </summary>
        string GetFieldValue(string name);
        string GetFieldName(string mapName);
        void SetFieldValue(string name, string value);

        void AddFieldMappingsListener(IFieldMappingsListener obj);
        void RemoveFieldMappingsListener(IFieldMappingsListener obj);
        List<string> GetFieldMappingList();

        /// <summary>
        /// Each signature call returns the affected signatures as ISignatureSimple entries; the
        /// meaning strings select or exclude signatures.
        /// </summary>
        List<ISignatureSimple> PerformSignature(string meaning);
        List<ISignatureSimple> DeactivateSignatures(string ignoreMeaning);
        bool UserHasSignature(string signingUser, bool active, string ignoreMeaning);
        bool VerifySignature(bool lastSigOnly, string excludeMeanings);
        string ParseTokens(string origValue);
    }
}
