/*
 * Posts the ruleset's current entity at one chosen lifecycle stage and, optionally, its selected
 * sub-entities. The When parameter picks the stage. PreCommit, Commit and PostCommit each compare
 * that parameter with their own constant, and only the matching method calls DoPost; because the
 * three values differ, at most one stage posts. DoPost posts the main entity first and then walks
 * the sub-item types for its kind, posting each one that is selected. PopulateControlValue turns
 * the When editor into a fixed list of the three stage names.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;
using log4net;
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using Telsatra.AgiliProve.ALM.API.Const;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.Ruleset.Consequences;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.ALM.Data.Enums;
using Telsatra.AgiliProve.Core.API.Models;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Consequences
{
    public class DoPostConsequence : AbstractConsequence
    {
        public const string SHORT_DESC = "Post Consequence";
        public const string LONG_DESC = "Will perform a post in the appropriate lifecycle event";

        static ILog _logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

        public const string WHEN_PreCommit = "PreCommit";
        public const string WHEN_Commit = "Commit";
        public const string WHEN_PostCommit = "PostCommit";

        public const string PARAM_When = "when";
        public const string PARAM_DoSubitems = "doSubItems";
        public const string PARAM_KeepLocked = "keepLocked";

        #region "Static section"
        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            return system.Equals("ALM");
        }
        #endregion

        public DoPostConsequence()
        {
            // The default is the text "False", which equals none of the WHEN values, so nothing is
            // posted until a stage is chosen. A blank value is ignored rather than reported.
            RegisterParam(PARAM_When, false.ToString(), "When", ParamEditorType.COMBOBOX, ParamBlankAction.IgnoreBlank);
            RegisterParam(PARAM_DoSubitems, false.ToString(), "Do Subitems", ParamEditorType.CHECKBOX);
            RegisterParam(PARAM_KeepLocked, false.ToString(), "Keep Locked", ParamEditorType.CHECKBOX);
        }
        public override string ToString()
        {
            return SHORT_DESC;
        }
        public override void PreCommit()
        {
            // Equals here is ordinal and case-sensitive, so only the exact text "PreCommit"
            // triggers the post.
            if (GetParamValue(PARAM_When).Equals(WHEN_PreCommit))
            {
                DoPost();
            }
        }
        public override void Commit()
        {
            if (GetParamValue(PARAM_When).Equals(WHEN_Commit))
            {
                DoPost();
            }
        }
        public override void PostCommit()
        {
            if (GetParamValue(PARAM_When).Equals(WHEN_PostCommit))
            {
                DoPost();
            }
        }
        /// <summary>
        /// The keep-locked flag applies only to the main entity. Sub-items are posted with false,
        /// except run steps, which are posted with true.
        /// </summary>
        public void DoPost()
        {
            (RulesetEntity.SystemEntitySupport as ISystemEntitySupport).Post(RulesetEntity.RulesetEntityType, GetParamValueBool(PARAM_KeepLocked));

            // Sub-items are chosen by SystemEntityType, not by the ruleset entity type. For
            // example, a Test posts its steps, params and configurations, each only if
            // IsEntitySelected reports it. Any type not listed in the switch posts only the main
            // entity.
            if (GetParamValueBool(PARAM_DoSubitems))
            {
                switch (RulesetEntity.SystemEntitySupport.EntityType)
                {
                    case SystemEntityType.Component:
                        // Each case casts to the concrete support class matching the reported
                        // entity type; if a support reported a type that does not match its class,
                        // the cast would throw InvalidCastException.
                        ComponentSystemEntitySupport componentEntitySupport = (ComponentSystemEntitySupport)RulesetEntity.SystemEntitySupport;
                        if (componentEntitySupport.IsEntitySelected(SystemEntityType.ComponentStep))
                            componentEntitySupport.Post(SystemEntityType.ComponentStep, false);
                        if (componentEntitySupport.IsEntitySelected(SystemEntityType.ComponentParam))
                            componentEntitySupport.Post(SystemEntityType.ComponentParam, false);
                        break;
                    case SystemEntityType.Test:
                        TestSystemEntitySupport testEntitySupport = (TestSystemEntitySupport)RulesetEntity.SystemEntitySupport;
                        if (testEntitySupport.IsEntitySelected(SystemEntityType.TestStep))
                            testEntitySupport.Post(SystemEntityType.TestStep, false);
                        if (testEntitySupport.IsEntitySelected(SystemEntityType.TestParam))
                            testEntitySupport.Post(SystemEntityType.TestParam, false);
                        if (testEntitySupport.IsEntitySelected(SystemEntityType.TestConfiguration))
                            testEntitySupport.Post(SystemEntityType.TestConfiguration, false);
                        break;
                    case SystemEntityType.TestSet:
                        TestSetSystemEntitySupport testSetsEntitySupport = (TestSetSystemEntitySupport)RulesetEntity.SystemEntitySupport;
                        if (testSetsEntitySupport.IsEntitySelected(SystemEntityType.TestSetTest))
                            testSetsEntitySupport.Post(SystemEntityType.TestSetTest, false);
                        break;
                    case SystemEntityType.Run:
                        RunSystemEntitySupport runsEntitySupport = (RunSystemEntitySupport)RulesetEntity.SystemEntitySupport;
                        // Run steps are the only sub-item posted with true, the same argument slot
                        // that DoPost fills from the keep-locked parameter for the main entity.
                        if (runsEntitySupport.IsEntitySelected(SystemEntityType.Step))
                            runsEntitySupport.Post(SystemEntityType.Step, true);
                        break;
                }
            }
        }

        [ExcludeFromCodeCoverage]
        public override void PopulateControlValue(int paramIndex, Control ctrl)
        {
            // Only the When parameter gets custom handling; every other parameter falls through to
            // the base editor population.
            string paramName = GetParamName(paramIndex);
            switch (paramName)
            {
                case PARAM_When:
                    ((ComboBox)ctrl).DropDownStyle = ComboBoxStyle.DropDownList;
                    ((ComboBox)ctrl).Items.Clear();
                    ((ComboBox)ctrl).Items.Add(WHEN_PreCommit);
                    ((ComboBox)ctrl).Items.Add(WHEN_Commit);
                    ((ComboBox)ctrl).Items.Add(WHEN_PostCommit);
                    ((ComboBox)ctrl).Text = GetParamValue(paramName);
                    break;
                default:
                    base.PopulateControlValue(paramIndex, ctrl);
                    break;
            }
        }
    }
}
