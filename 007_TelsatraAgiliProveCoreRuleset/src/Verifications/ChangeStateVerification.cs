/*
 * Makes sure the transaction variable named by newStateParameter holds a state that the configured
 * state machine can currently move to. Available transitions are fetched first. If there are none,
 * it fails with the state machine's no-transition title and message. If the variable already holds
 * one of the transitions, it returns without UI. Otherwise it stores the transitions as the
 * comma-joined transaction variable NewStates and throws a needs-info UI response built from
 * uiInfo.
 */
using Telsatra.AgiliProve.Core.API.Attributes;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using System;
using System.Collections.Generic;

namespace Telsatra.AgiliProve.Core.Ruleset.Verifications
{
	public class ChangeStateVerification : AbstractVerification
	{
		public const string SHORT_DESC = "Change State Verification";
		public const string LONG_DESC = "Check that New State is valid";

		public const string PARAM_StateMachine = "stateMachine";
		public const string PARAM_NewStateParameter = "newStateParameter";
		public const string PARAM_UIInfo = "uiInfo";

		public static bool IsModuleEnabled(string system, string rulesetEntityType)
		{
			if (rulesetEntityType.Equals("CONTEXT_RULESET_ENTITY"))
			{
				return false;
			}
			else
			{
				return true;
			}
		}

		public ChangeStateVerification() : base()
		{
			RegisterParam(PARAM_StateMachine, "", "State Machine");
			RegisterParam(PARAM_NewStateParameter, "", "New State Parameter");
			RegisterParam(PARAM_UIInfo, "", "UI Info", ParamEditorType.DIALOG);
		}

		public override string ToString()
		{
			return SHORT_DESC;
		}

		public override void Verification()
		{
			// Build Available Transistions   
			List<string> transistions = RulesetEntity.GetAvailableTransitions(GetParamValue(PARAM_StateMachine));

			// A null list and an empty list both count as no transitions. The state machine is
			// looked up here only to get its failure texts.
			if (transistions == null || transistions.Count == 0)
			{
				string stateMachineID = GetParamValue(PARAM_StateMachine);
				API.Interfaces.Ruleset.IStateMachine stateMachine = RulesetEntity.GetStateMachine(stateMachineID);
				throw UIActionResponseException.CreateFailedShowMessage(stateMachine.NoTransitionTitle, stateMachine.NoTransitionMessage, "", "", null);
			}

			// Check for new state in context
			string newState = GetParamValue(PARAM_NewStateParameter);

			// The parameter holds a variable name, and the state itself is read from the
			// transaction scope under that name.
			if (RulesetEntity.RulesetContext.VariableExists(newState, API.Enums.RulesetVarType.Transaction))
			{
				string newContextState = RulesetEntity.RulesetContext.GetVariable(newState, API.Enums.RulesetVarType.Transaction);

				// Contains is an exact, case-sensitive match. A missing variable or a value not in
				// the list falls through to NewStates, e.g. transitions [Approved, Rejected] give
				// "Approved,Rejected".
				if (transistions.Contains(newContextState))
				{
					// No UI is needed as we already have a valid state
					return;
				}
			}

			// Set Global Variable
			RulesetEntity.RulesetContext.SetVariable("NewStates", String.Join(",", transistions), API.Enums.RulesetVarType.Transaction);

			// Request UI
			throw UIActionResponseException.CreateNeedsInfoUI(GetParamValue(PARAM_UIInfo), "", "");
		}
	}
}
