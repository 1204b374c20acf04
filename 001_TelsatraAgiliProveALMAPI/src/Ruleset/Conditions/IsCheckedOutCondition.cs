/*
 * A parameterless condition for requirement, component, resource and test entities under ALM that
 * reports whether the current entity is checked out. CheckCondition switches on the entity's type
 * and casts the system entity support to the matching interface before asking it.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.Ruleset.Conditions;
using Telsatra.AgiliProve.ALM.API.Interfaces;

using System;
using Telsatra.AgiliProve.ALM.Data.Enums;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Conditions
{

    public class IsCheckedOutCondition : AbstractCondition
    {

        /// <summary>
        /// These four accepted types match the four cases of the switch in CheckCondition, so
        /// adding a type in one place needs a matching case in the other.
        /// </summary>
        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            if (system.Equals("ALM"))
            {
                if (rulesetEntityType.Equals("Req") || rulesetEntityType.Equals("Component") || rulesetEntityType.Equals("Resource") || rulesetEntityType.Equals("Test"))
                {
                    return true;
                }
            }

            return false;
        }

        public const String SHORT_DESC = "Is Checked Out";

        public const String LONG_DESC = "Is Checked Out";

        public IsCheckedOutCondition()
        {
            // No parameters
        }

        public override string Name
        {
            get { return "Is Checked Out"; }
        }

        public override String ToString()
        {
            return "Is Checked Out";
        }

        public override bool CheckCondition()
        {

            // Matching on RulesetEntityType is exact and case-sensitive.
            switch (RulesetEntity.RulesetEntityType)
            {

                case "Req":
                    IRequirementSystemEntitySupport ssReq = (IRequirementSystemEntitySupport)RulesetEntity.SystemEntitySupport;
                    return ssReq.IsCheckedOut();

                case "Component":
                    IComponentSystemEntitySupport ssComp = (IComponentSystemEntitySupport)RulesetEntity.SystemEntitySupport;
                    return ssComp.IsCheckedOut();

                case "Resource":
                    IResourceSystemEntitySupport ssResource = (IResourceSystemEntitySupport)RulesetEntity.SystemEntitySupport;
                    return ssResource.IsCheckedOut();

                case "Test":
                    ITestSystemEntitySupport ssTest = (ITestSystemEntitySupport)RulesetEntity.SystemEntitySupport;
                    return ssTest.IsCheckedOut();

                // Any other entity type counts as not checked out instead of raising an error.
                default:
                    return false;
            }
        }
    }

}
