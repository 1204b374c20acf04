/*
 * Checks and then runs a status transition on the entity through a named state machine. PreCommit
 * looks up the machine, reads the target state from a Transaction-scope variable whose name is the
 * New State setting, and reads the current state from the machine's status field; a disallowed
 * transition throws a silent failure. Commit gathers the same values again and runs the machine
 * without re-verifying, so it relies on PreCommit having passed. Each step writes a trace line to
 * a shared static logger.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

using Telsatra.Analyzer.Log;

using log4net;

using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Exceptions;

namespace Telsatra.AgiliProve.Core.Ruleset.Consequences
{
    [AnalyzeLogging]
    public class RunStateMachineConsequence : AbstractConsequence
    {
        public const String SHORT_DESC = "Change State";
        public const String LONG_DESC = "Launch eApprove Status Transition Process.\r\n" +
            "\n" +
            "The eApprove engine evaluates current entity Status Change Rules and presents the user with allowed status change choices.";

        public const String PARAM_StateMachine = "stateMachine";
        public const String PARAM_NewState = "newState";

        /// <summary>
        /// One logger for the class, named from the declaring type's full name through reflection.
        /// </summary>
        private static ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);

        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            _logger.Trace("IsModuleEnabled::system(" + Log4NetExtensions.LogParam(system) + ")  rulesetEntityType(" + Log4NetExtensions.LogParam(rulesetEntityType) + ")");

            // Not offered for "CONTEXT_RULESET_ENTITY"; every other entity type returns true.
            if (rulesetEntityType.Equals("CONTEXT_RULESET_ENTITY"))
            {
                return false;
            }
            return true;
        }

        public RunStateMachineConsequence()
            : base()
        {
            _logger.Trace("<constructor>RunStateMachineConsequence::");

            RegisterParam(PARAM_StateMachine, "", "State Machine", Telsatra.AgiliProve.Core.API.Enums.ParamEditorType.TEXTBOX, Telsatra.AgiliProve.Core.API.Enums.ParamBlankAction.ErrorOnBlank);
            // The default "NewState" is the name of the transaction variable to read, not a state
            // value.
            RegisterParam(PARAM_NewState, "NewState", "New State Parameter", Telsatra.AgiliProve.Core.API.Enums.ParamEditorType.TEXTBOX, Telsatra.AgiliProve.Core.API.Enums.ParamBlankAction.ErrorOnBlank);
        }

        public override string ToString()
        {
            _logger.Trace("ToString::");
            return "Change State <<" + GetParamValue(PARAM_StateMachine) + ">>";
        }

        public override void PreCommit()
        {
            _logger.Trace("PreCommit::");

            String stateMachineName = GetParamValue(PARAM_StateMachine);
            IStateMachine sm = RulesetEntity.GetStateMachine(stateMachineName);

            String newState = RulesetEntity.RulesetContext.GetVariable(GetParamValue(PARAM_NewState), Telsatra.AgiliProve.Core.API.Enums.RulesetVarType.Transaction);
            String currentState = RulesetEntity.GetFieldValue(sm.StatusField);

            if (!sm.VerifyTransitionAllowed(currentState, newState))
            {
                // A silent failure stops processing without a user-facing message.
                throw UIActionResponseException.CreateFailedSilent("Run State Machine Failed", "Verify transition allowed silent failure.");
            }
        }

        public override void Commit()
        {
            _logger.Trace("Commit::");

            String stateMachineName = GetParamValue(PARAM_StateMachine);
            IStateMachine sm = RulesetEntity.GetStateMachine(stateMachineName);

            // The variable and field are read again here, so a change between PreCommit and Commit
            // alters the transition that runs.
            String newState = RulesetEntity.RulesetContext.GetVariable(GetParamValue(PARAM_NewState), Telsatra.AgiliProve.Core.API.Enums.RulesetVarType.Transaction);
            String currentState = RulesetEntity.GetFieldValue(sm.StatusField);

            sm.RunStateMachine(currentState, newState);
        }
    }
}
