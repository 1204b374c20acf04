/*
 * Defines a ruleset consequence, offered only when the system string is "ALM", that checks a
 * chosen project parameter at commit time. When the parameter's raw stored value starts with the
 * ~~SCRIPT~~ marker, it reads the parameter again through GetVariable and queues the non-empty
 * result as a post-processing message. Its single registered parameter holds the project
 * parameter's name. PopulateControlValue fills that parameter's combo box from the ruleset
 * context's project parameter list, and PreCommit does nothing.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using System.Linq;
using Telsatra.AgiliProve.Core.API;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.Ruleset.Consequences;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.Analyzer.Log;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Consequences {
	/// <summary>
	/// 
	/// Variable Type: Local
	/// </summary>
	public class RunScriptParamConsequence : AbstractConsequence {
		public const string SHORT_DESC = "Run a Script Parameter";
		public const string LONG_DESC = "Run a script parameter";
		private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);

		public const string PARAM_ScriptParameter = "scriptParameter";

		public static bool IsModuleEnabled(string system, string rulesetEntityType) {
			return system.Equals("ALM");
		}

		public RunScriptParamConsequence()
			: base() {
			RegisterParam(PARAM_ScriptParameter, "", "Script Parameter", ParamEditorType.COMBOBOX, ParamBlankAction.IgnoreBlank);
		}

		public override string ToString() {
			return SHORT_DESC;
		}

		public override void PreCommit() {
			// NoOp
		}

		public override void Commit() {
			string scriptParameterName = GetParamValue(PARAM_ScriptParameter);
			// The raw value is read first so the marker test sees the stored text; it must not be
			// null, since StartsWith is called on it directly.
			string scriptParameterValue = RulesetEntity.RulesetContext.GetVariableNoScriptRun(scriptParameterName);
			if (scriptParameterValue.StartsWith("~~SCRIPT~~")) {
				// Only marked values reach this second read, and an empty or null result queues no
				// message.
				string scriptText = RulesetEntity.RulesetContext.GetVariable(scriptParameterName);
				if (!String.IsNullOrEmpty(scriptText)) {
					RulesetEntity.RulesetContext.AddPostProcessingMessage(new Core.API.Models.PostProcessMessage(scriptText, "", ""));
				}
			}
		}

		[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
		public override void PopulateControlValue(int paramIndex, Control ctrl) {
			string paramName = GetParamName(paramIndex);
			switch (paramName) {
				case PARAM_ScriptParameter:
					ComboBox cb = (ComboBox)ctrl;
					cb.DropDownStyle = ComboBoxStyle.DropDownList;
					cb.Items.Clear();
					// Names are sorted by their upper-cased form, so "alpha" lists before "Beta".
					// Every entry must implement IProjectParam and, for the loop below,
					// IProjectParamRuleset, or the cast throws.
					var list = RulesetEntity.RulesetContext.projectParamList.ParamList.OrderBy(o => ((IProjectParam)o).VarName.ToUpper());
					foreach(IProjectParamRuleset projectParamItem in list) {
						cb.Items.Add(((IProjectParam)projectParamItem).VarName);
					}
					// With DropDownList style, assigning Text selects an item only when the saved
					// name is among the items just added.
					cb.Text = GetParamValue(paramName);
					break;
				default:
					base.PopulateControlValue(paramIndex, ctrl);
					break;

			}
		}

	}
}
