/*
 * Adds a trace between the current requirement and the requirement named in the Req Id parameter,
 * enabled only for "Req" ruleset entities. PopulateControlValue limits the Direction editor to
 * "Trace From" and "Trace To". Commit passes the token-parsed id to AddReqTraceFrom or
 * AddReqTraceTo to match the direction; PreCommit does nothing.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using Telsatra.AgiliProve.Core.Ruleset.Consequences;
using System;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;
using log4net;
using Telsatra.AgiliProve.Core.API.Enums;
using System.Windows.Forms;


namespace Telsatra.AgiliProve.ALM.API.Ruleset.Consequences
{
	/// <summary>
	/// This class is a ruleset cosequence. Adds a trace. 
	/// </summary>
	public class AddReqTraceConsequence : AbstractConsequence
	{
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);

		public const String SHORT_DESC = "Add Requirement Trace";
		public const String LONG_DESC = "Add a requirment trace";

		public static bool IsModuleEnabled(string system, string rulesetEntityType)
		{
			return rulesetEntityType == "Req";
		}

		public const String PARAM_ReqID = "reqId";
		public const String PARAM_Direction = "direction";

		private const String TRACE_FROM = "Trace From";
		private const String TRACE_TO = "Trace To";


		///<summary>
		///Constructor for AddReqTraceConsequence. Registers the Parameter Descriptors. 
		///</summary>
		public AddReqTraceConsequence()
		{
			RegisterParam(PARAM_ReqID, "", "Req Id", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
			RegisterParam(PARAM_Direction, "", "Direction", ParamEditorType.COMBOBOX, ParamBlankAction.IgnoreBlank);
		}

		public override string ToString()
		{
			return SHORT_DESC;
		}

		public override void PreCommit()
		{
		}

		public override void Commit()
		{
			IRequirementSystemEntitySupport req = (IRequirementSystemEntitySupport)RulesetEntity.SystemEntitySupport;
			String traceDirection = GetParamValue(PARAM_Direction);
			// The Req Id may hold tokens, which ParseTokens replaces from the ruleset entity
			// before the trace is added.
			String parsedReqName = RulesetEntity.ParseTokens(GetParamValue(PARAM_ReqID));
			// The direction must equal one of the two constants exactly. Any other value,
			// including the blank default, adds no trace and raises no error.
			if (traceDirection == TRACE_FROM)
			{
				req.AddReqTraceFrom(parsedReqName);
			}
			else if (traceDirection == TRACE_TO)
			{
				req.AddReqTraceTo(parsedReqName);
			}
		}

		[ExcludeFromCodeCoverage]
		public override void PopulateControlValue(int paramIndex, Control ctrl)
		{
			String paramName = GetParamName(paramIndex);
			switch (paramName)
			{
				// DropDownList keeps the user from typing free text, so a value picked in this
				// editor is one of the two strings Commit compares against. Setting Text
				// afterwards selects the saved value when it matches an item.
				case PARAM_Direction:
					((ComboBox)ctrl).Sorted = true;
					((ComboBox)ctrl).DropDownStyle = ComboBoxStyle.DropDownList;
					((ComboBox)ctrl).Items.Clear();
					((ComboBox)ctrl).Items.Add(TRACE_FROM);
					((ComboBox)ctrl).Items.Add(TRACE_TO);
					((ComboBox)ctrl).Text = GetParamValue(paramName);
					break;

				default:
					base.PopulateControlValue(paramIndex, ctrl);
					break;
			}
		}
	}
}
