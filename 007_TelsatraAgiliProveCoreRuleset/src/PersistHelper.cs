/*
 * Reads ruleset child objects from XML and writes them back, for state machines, actions, rules,
 * verifications and consequences. Each Load method scans the direct children of the element it is
 * given, keeps those with the expected local name, builds an object bound to the supplied ruleset
 * entity, lets that object read its own element, and appends it to the caller's list.
 * Verifications and consequences are not constructed here; they are fetched from the ruleset
 * context's utilities by the element's "impl" attribute. Each Save method writes one plural
 * wrapper element and lets every item write its own child element inside it, passing excludeUID
 * through.
 */
namespace Telsatra.AgiliProve.Core.Ruleset
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Xml;
    using System.Xml.Linq;
    using Telsatra.AgiliProve.Core.API.Extensions;
    using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;

    [ExcludeFromCodeCoverage]
    internal class PersistHelper
    {
        /// <summary>
        /// Appends to the list it is given and never clears it, so calling it twice on the same
        /// list duplicates entries. Children with any other local name are skipped, and matching on
        /// LocalName ignores namespace prefixes.
        /// </summary>
        internal static void LoadStateMachines(XElement xmlElement, List<IStateMachine> stateMachines, IRulesetEntity rulesetEntity)
        {
            foreach (var el in xmlElement.Elements())
            {
                switch (el.Name.LocalName)
                {
                    case "stateMachine":
                        // The machine receives the ruleset entity before DoLoadXML, so it is
                        // already bound when it reads its element.
                        StateMachine stateMachine = new StateMachine(rulesetEntity);
                        stateMachine.DoLoadXML(el);
                        stateMachines.Add(stateMachine);
                        break;
                }
            }
        }

        /// <summary>
        /// An empty list still produces an empty "stateMachines" element.
        /// </summary>
        internal static void SaveStateMachines(XmlWriter writer, List<IStateMachine> stateMachines, bool excludeUID)
        {
            writer.WriteStartElement("stateMachines");
            foreach (IStateMachine stateMachine in stateMachines)
            {
                stateMachine.DoSaveXML(writer, excludeUID);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Only direct children of passEl are read; "action" elements nested deeper are not found.
        /// </summary>
        internal static void LoadActions(XElement passEl, List<IAction> actionList, IRulesetEntity rulesetEntity)
        {
            foreach (var el in passEl.Elements())
            {
                switch (el.Name.LocalName)
                {
                    case "action":
                        Action gen = new Action(rulesetEntity);
                        gen.DoLoadXML(el);
                        actionList.Add(gen);
                        break;
                }
            }
        }

        internal static void SaveActions(XmlWriter writer, List<IAction> actionList, bool excludeUID)
        {
            writer.WriteStartElement("actions");

            foreach (IAction action in actionList)
            {
                action.DoSaveXML(writer, excludeUID);
            }

            writer.WriteEndElement();

        }

        /// <summary>
        /// Recurses into "rules" wrappers, so rules at any depth are flattened into one list in
        /// document order. For example, a rule, then a rules element holding two rules, gives three
        /// entries.
        /// </summary>
        internal static void LoadRules(XElement passElement, List<IRule> ruleList, IRulesetEntity rulesetEntity)
        {
            foreach (var el in passElement.Elements())
            {
                switch (el.Name.LocalName)
                {
                    case "rules":
                        LoadRules(el, ruleList, rulesetEntity);
                        break;

                    case "rule":
                        Rule rule = new Rule(rulesetEntity);
                        rule.DoLoadXML(el);
                        ruleList.Add(rule);
                        break;
                }
            }
        }

        /// <summary>
        /// Always writes one flat "rules" wrapper, so any nesting that LoadRules flattened is not
        /// written back.
        /// </summary>
        internal static void SaveRules(XmlWriter writer, List<IRule> ruleList, bool excludeUID)
        {
            writer.WriteStartElement("rules");

            foreach (IRule rule in ruleList)
            {
                rule.DoSaveXML(writer, excludeUID);
            }

            writer.WriteEndElement();
        }

        internal static void LoadVerifications(XElement passElement, List<IVerification> verificationList, IRulesetEntity rulesetEntity)
        {
            foreach (var el in passElement.Elements())
            {
                switch (el.Name.LocalName)
                {
                    case "verification":
                        // The concrete verification type is chosen by the "impl" attribute through
                        // VerificationUtil rather than by the element name.
                        IVerification verification = rulesetEntity.RulesetContext.VerificationUtil.GetVerificationByName(el.GetAttributeString("impl"));
                        // RulesetEntity is assigned before DoLoadXML so the instance is bound to
                        // its owner while it reads its settings.
                        verification.RulesetEntity = rulesetEntity;
                        verification.DoLoadXML(el);
                        verificationList.Add(verification);
                        break;
                }
            }
        }

        internal static void SaveVerifications(XmlWriter writer, List<IVerification> verificaitonList, bool excludeUID)
        {
            writer.WriteStartElement("verifications");

            foreach (IVerification rule in verificaitonList)
            {
                rule.DoSaveXML(writer, excludeUID);
            }

            writer.WriteEndElement();
        }

        internal static void LoadConsequences(XElement passElement, List<IConsequence> consequenceList, IRulesetEntity rulesetEntity)
        {
            foreach (var el in passElement.Elements())
            {
                switch (el.Name.LocalName)
                {
                    case "consequence":
                        // Same lookup-by-"impl" pattern as verifications, through ConsequenceUtil.
                        IConsequence itm = rulesetEntity.RulesetContext.ConsequenceUtil.GetConsequenceByName(el.GetAttributeString("impl"));
                        itm.RulesetEntity = rulesetEntity;
                        itm.DoLoadXML(el);
                        consequenceList.Add(itm);
                        break;
                }
            }
        }

        /// <summary>
        /// consequenceName lets a caller use a different wrapper name. LoadConsequences reads the
        /// children of whatever element it is handed, so it does not depend on that name.
        /// </summary>
        internal static void SaveConsequences(XmlWriter writer, List<IConsequence> consequenceList, bool excludeUID, string consequenceName = "consequences")
        {
            writer.WriteStartElement(consequenceName);

            foreach (IConsequence consequence in consequenceList)
            {
                consequence.DoSaveXML(writer, excludeUID);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Returns defaultValue when the attribute string is empty. Otherwise Boolean.TryParse sets
        /// retVal to false when parsing fails, so "yes" yields false even when defaultValue is
        /// true. "True" and "false" parse in any letter case.
        /// </summary>
        internal static bool GetBoolAttribute(XElement xmlElement, string attributeName, bool defaultValue)
        {
            string boolValueString = xmlElement.GetAttributeString(attributeName);
            if (boolValueString == "")
            {
                return defaultValue;
            }
            bool retVal = defaultValue;
            Boolean.TryParse(boolValueString, out retVal);
            return retVal;
        }

    }
}
