/*
 * Shows the About box at most once per ruleset context. A global flag makes repeat calls return
 * early. Otherwise Verification records version, configuration, process, session and location
 * details as global ruleset variables, then ends by throwing a custom-UI response. The UI type in
 * that response depends on the client type: the dialog's assembly-qualified name for
 * HPINTEGRATION, or the key "aboutbox" for AGILIPROVE.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.CustomUI;
using Telsatra.AgiliProve.ALM.Data.Enums;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.Ruleset.Verifications;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications
{
    public class AboutBoxVerification : AbstractVerification
    {
        public const string SHORT_DESC = "About Box";
        public const string LONG_DESC = "Show the AgiliProve About Box";

        /// <summary>
        /// Any entity type is accepted; only the system name decides, and the comparison is exact
        /// and case-sensitive.
        /// </summary>
        public static new bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            if (system.Equals("ALM"))
            {
                return true;
            }
            return false;
        }

        public AboutBoxVerification()
        {
        }

        public override string ToString()
        {
            return SHORT_DESC;
        }

		public override void Verification()
		{
			// The flag holds the string form of true, so after the first run every later call in
			// the same context returns here without setting variables or raising the UI response.
			if (RulesetEntity.RulesetContext.GetVariable("AboutAlreadyShown", RulesetVarType.Global).Equals(true.ToString()))
				return;
			RulesetEntity.RulesetContext.SetVariable("AboutAlreadyShown", true.ToString(), RulesetVarType.Global);

			// Only the HPINTEGRATION client gets a prefix; on other clients AssemblyVersion is
			// just this assembly's version.
			string version = "";
			if (((IALMAgiliProveSupport)RulesetEntity.RulesetContext.SystemSupport).ClientType == ALMClientType.HPINTEGRATION)
			{
				try
				{
					// Get the current running version
					version = " : ";
					Assembly comAssembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(m => m.FullName.Contains("AgiliProve.ALM.COM"));
					if (comAssembly != null)
					{
						version = comAssembly.GetName().Version.ToString() + " : ";
					}
				}
				catch { }
			}


			//Set the variables
			RulesetEntity.RulesetContext.SetVariable("AssemblyVersion", version + Assembly.GetExecutingAssembly().GetName().Version.ToString(), RulesetVarType.Global);
			RulesetEntity.RulesetContext.SetVariable("ConfigName", RulesetEntity.RulesetContext.ConfigName, RulesetVarType.Global);
			RulesetEntity.RulesetContext.SetVariable("ConfigVersion", RulesetEntity.RulesetContext.ConfigVersion, RulesetVarType.Global);
			RulesetEntity.RulesetContext.SetVariable("CustomHash", RulesetEntity.RulesetContext.GetCustomHash(), RulesetVarType.Global);
			RulesetEntity.RulesetContext.SetVariable("PublishDate", RulesetEntity.RulesetContext.PublishDate, RulesetVarType.Global);
			RulesetEntity.RulesetContext.SetVariable("QCScriptVersion", RulesetEntity.RulesetContext.QCScriptVersion, RulesetVarType.Global);
			RulesetEntity.RulesetContext.SetVariable("ProcessId", Process.GetCurrentProcess().Id.ToString(), RulesetVarType.Global);
			// The session id, and the project id further down, are read from the Req entity's
			// support, not from the entity this verification runs on.
			RulesetEntity.RulesetContext.SetVariable("AlmSessionId", (RulesetEntity.RulesetContext.GetRulesetEntity("Req").SystemEntitySupport as IALMSystemEntitySupport).AlmSessionId, RulesetVarType.Global);

			// Directory of the engine assembly.
			RulesetEntity.RulesetContext.SetVariable("EngineLocation", System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), RulesetVarType.Global);
			// Without a plug-in manager, a readable placeholder is stored instead of reading a
			// path from null.
			if (RulesetEntity.RulesetContext.PlugInManager == null)
			{
				RulesetEntity.RulesetContext.SetVariable("PlugInLocation", "<< No Plug In Manager >>", RulesetVarType.Global);
			}
			else
			{
				RulesetEntity.RulesetContext.SetVariable("PlugInLocation", RulesetEntity.RulesetContext.PlugInManager.PlugInPath, RulesetVarType.Global);
			}
			RulesetEntity.RulesetContext.SetVariable("ProjectPUID", (RulesetEntity.RulesetContext.GetRulesetEntity("Req").SystemEntitySupport as IALMSystemEntitySupport).ProjectPUID, RulesetVarType.Global);

			string typeName = "";
			// A client type other than HPINTEGRATION or AGILIPROVE leaves typeName empty.
			switch (((IALMAgiliProveSupport)RulesetEntity.RulesetContext.SystemSupport).ClientType)
			{
				case ALMClientType.HPINTEGRATION:
					typeName = typeof(DlgAboutBox).AssemblyQualifiedName;
					break;
				case ALMClientType.AGILIPROVE:
					typeName = "aboutbox";
					break;
			}
			// Every variable is set before this throw, so all of them are in the context when the
			// response leaves; past the guard, Verification never returns normally.
			throw Core.API.Exceptions.UIActionResponseException.CreateCustomUI(typeName);
		}
	}
}
