/*
 * Builds and repairs the ALM ruleset context. GetRulesetContext creates a context over this
 * library's assemblies, loads OTA extensions through the plug-in manager, registers the seven ALM
 * ruleset entities and then has the ALM helper fill the context from the project. CleanupRuleset
 * works on an existing context. It makes sure the context entity carries four executable supports
 * with fixed labels and flags, and it re-adds any of the seven entities that are absent. Both
 * methods are static and share only the logger.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.ALM.API.Ruleset;
using Telsatra.AgiliProve.ALM.Data;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.Ruleset;

namespace Telsatra.AgiliProve.ALM.API.Helper
{
    [AnalyzeLogging]
    public class OtaHelper
    {
        /// <summary>
        /// Logger named after the full name of the declaring type, which is found by reflection.
        /// </summary>
        private static ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);
        /// <summary>
        /// The caller supplies the helper that loads project data and the plug-in manager, which
        /// must be the concrete PlugInManager because of the cast below.
        /// </summary>
        public static IRulesetContext GetRulesetContext(IAlmHelper almHelper, IPlugInManager plugInManager)
        {
            _logger.Trace($"GetRulesetContext::almHelper({almHelper.LogParam()})  plugInManager({plugInManager.LogParam()})");

            // These two assemblies serve twice: as the context's assemblies and as the places
            // searched for OTA extensions.
            List<Assembly> assemblies = new List<Assembly>()
            {
                Assembly.GetExecutingAssembly(),
                typeof(ALMConstants).Assembly
            };
            var rulesetContext = new RulesetContext("ALM", assemblies, plugInManager);

            // A direct cast, so any other IPlugInManager implementation throws
            // InvalidCastException here, before any entity is registered.
            var pm = (PlugInManager)plugInManager;
            pm.LoadOtaExtensions(assemblies);

            // All seven entities are added before the project ruleset is loaded, so the load runs
            // against a context that already holds them.
            rulesetContext.AddRulesetEntity(new RequirementRulesetEntity(rulesetContext));
            rulesetContext.AddRulesetEntity(new ComponentRulesetEntity(rulesetContext));
            rulesetContext.AddRulesetEntity(new ResourceRulesetEntity(rulesetContext));
            rulesetContext.AddRulesetEntity(new TestRulesetEntity(rulesetContext));
            rulesetContext.AddRulesetEntity(new TestSetRulesetEntity(rulesetContext));
            rulesetContext.AddRulesetEntity(new RunRulesetEntity(rulesetContext));
            rulesetContext.AddRulesetEntity(new DefectRulesetEntity(rulesetContext));

            // Project data is loaded last, and the same context object that was filled is
            // returned.
            almHelper.LoadRulesetFromProject(rulesetContext);

            return rulesetContext;
        }

        /// <summary>
        /// Brings an existing context into a fixed shape. Each step adds what is missing or resets
        /// the settings of what exists, so the code never adds an entry whose name is already
        /// listed.
        /// </summary>
        public static void CleanupRuleset(IRulesetContext rulesetContext)
        {
            _logger.Trace($"CleanupRuleset::rulesetContext({rulesetContext.LogParam()})");

            // The context entity is looked up by this key and its support names are read once. The
            // four names below are distinct, so the additions made later do not affect the checks.
            var crc = rulesetContext.GetRulesetEntity("CONTEXT_RULESET_ENTITY");
            List<string> els = crc.GetExecutableSupportNames();

            // Each of the four supports gets the same treatment: create it with label and flags
            // when missing, else reset them on the existing one. For example, an existing
            // ContextCanLogin with DoRules true ends with DoRules false and the label Can Login.
            if (!els.Contains("ContextCanLogin"))
            {
                ExecutableSupport es = new ExecutableSupport("ContextCanLogin", crc)
                {
                    UserLabel = "Can Login",
                    DoRules = false
                };
                crc.AddExecutableSupport(es);
            }
            else
            {
                IExecutableSupport es = crc.GetExecutableSupport("ContextCanLogin");
                es.UserLabel = "Can Login";
                es.DoRules = false;
            }

            if (!els.Contains("ContextCanLogout"))
            {
                ExecutableSupport es = new ExecutableSupport("ContextCanLogout", crc)
                {
                    UserLabel = "Can Logout",
                    DoRules = false
                };
                crc.AddExecutableSupport(es);
            }
            else
            {
                IExecutableSupport es = crc.GetExecutableSupport("ContextCanLogout");
                es.UserLabel = "Can Logout";
                es.DoRules = false;
            }

            // ContextDialog is the only one of the four that also turns DoVerifications off; the
            // other three leave that flag untouched.
            if (!els.Contains("ContextDialog"))
            {
                ExecutableSupport es = new ExecutableSupport("ContextDialog", crc)
                {
                    UserLabel = "Dialog",
                    DoRules = false,
                    DoVerifications = false
                };
                crc.AddExecutableSupport(es);
            }
            else
            {
                IExecutableSupport es = crc.GetExecutableSupport("ContextDialog");
                es.UserLabel = "Dialog";
                es.DoRules = false;
                es.DoVerifications = false;
            }

            if (!els.Contains("FAILED_SIG"))
            {
                ExecutableSupport es = new ExecutableSupport("FAILED_SIG", crc)
                {
                    UserLabel = "Failed Sig",
                    DoRules = false
                };
                crc.AddExecutableSupport(es);
            }
            else
            {
                IExecutableSupport es = crc.GetExecutableSupport("FAILED_SIG");
                es.UserLabel = "Failed Sig";
                es.DoRules = false;
            }

            // The seven entities are checked by key (Req, Resource, Test, Component, TestSet, Run,
            // Defect), and only missing ones are re-created, so existing entity objects are kept.
            if (!rulesetContext.IsRulesetEntity("Req"))
            {
                RequirementRulesetEntity re = new RequirementRulesetEntity(rulesetContext);
                rulesetContext.AddRulesetEntity(re);
            }
            if (!rulesetContext.IsRulesetEntity("Resource"))
            {
                ResourceRulesetEntity re = new ResourceRulesetEntity(rulesetContext);
                rulesetContext.AddRulesetEntity(re);
            }
            if (!rulesetContext.IsRulesetEntity("Test"))
            {
                TestRulesetEntity re = new TestRulesetEntity(rulesetContext);
                rulesetContext.AddRulesetEntity(re);
            }
            if (!rulesetContext.IsRulesetEntity("Component"))
            {
                ComponentRulesetEntity re = new ComponentRulesetEntity(rulesetContext);
                rulesetContext.AddRulesetEntity(re);
            }
            if (!rulesetContext.IsRulesetEntity("TestSet"))
            {
                TestSetRulesetEntity re = new TestSetRulesetEntity(rulesetContext);
                rulesetContext.AddRulesetEntity(re);
            }
            if (!rulesetContext.IsRulesetEntity("Run"))
            {
                RunRulesetEntity re = new RunRulesetEntity(rulesetContext);
                rulesetContext.AddRulesetEntity(re);
            }
            if (!rulesetContext.IsRulesetEntity("Defect"))
            {
                DefectRulesetEntity re = new DefectRulesetEntity(rulesetContext);
                rulesetContext.AddRulesetEntity(re);
            }
        }
    }
}
