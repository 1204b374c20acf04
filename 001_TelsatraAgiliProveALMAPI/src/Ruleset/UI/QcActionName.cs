/*
 * Keeps a catalogue of action names loaded from XML, keyed by id, and tracks which of them a
 * ruleset entity's actions refer to. QcActionName holds one entry's id, description, convert list
 * and used flag. QcActionNames fills its dictionary from action elements in DoLoadXML. ResetUsed
 * recomputes the used flags from the ruleset entity named by the entity type. GetConvert maps an
 * action to the catalogue ids that list it for conversion, and DlgFindAction reads the same
 * dictionary through getActionNames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.UI
{
    public class QcActionName
    {
        private string id = "";
        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        private string desc = "";
        public string Desc
        {
            get { return desc; }
            set { desc = value; }
        }

        /// <summary>
        /// DoLoadXML stores this with a comma at each end, so "a,b" from the XML is kept as
        /// ",a,b,". That lets GetConvert match whole names.
        /// </summary>
        private string convert = "";
        public string Convert
        {
            get { return convert; }
            set { convert = value; }
        }

        private bool used = false;
        public bool Used
        {
            get { return used; }
            set { used = value; }
        }
    }

    public class QcActionNames
    {
        string entityType;

        private string entity = "";
        public string Entity
        {
            get { return entity; }
            set { entity = value; }
        }

        /// <summary>
        /// Keyed by Id; a later action element with the same id replaces the earlier one.
        /// </summary>
        private Dictionary<string, QcActionName> _dict = new Dictionary<string, QcActionName>();

        public QcActionNames(string entityType)
        {
            this.entityType = entityType;
        }

        public void Clear()
        {
            _dict.Clear();
        }

        /// <summary>
        /// Returns the dictionary itself, so changes made through it change this catalogue.
        /// </summary>
        public Dictionary<string, QcActionName> getActionNames()
        {
            return _dict;
        }

        /// <summary>
        /// All flags are cleared first, so entries no longer referenced end up false. The ruleset
        /// entity is looked up by entityType and cast to the matching entity class to reach its
        /// QcActions.
        /// </summary>
        public void ResetUsed(IRulesetContext rulesetContext)
        {
            foreach (QcActionName objAN in _dict.Values) objAN.Used = false;

            IQcActions objQcActions = null;
            if (entityType == "Req") objQcActions = ((RequirementRulesetEntity)rulesetContext.GetRulesetEntity(entityType)).QcActions;
            else if (entityType == "Component") objQcActions = ((ComponentRulesetEntity)rulesetContext.GetRulesetEntity(entityType)).QcActions;
            else if (entityType == "Resource") objQcActions = ((ResourceRulesetEntity)rulesetContext.GetRulesetEntity(entityType)).QcActions;
            else if (entityType == "Test") objQcActions = ((TestRulesetEntity)rulesetContext.GetRulesetEntity(entityType)).QcActions;
            else if (entityType == "TestSet") objQcActions = ((TestSetRulesetEntity)rulesetContext.GetRulesetEntity(entityType)).QcActions;
            else if (entityType == "Run") objQcActions = ((RunRulesetEntity)rulesetContext.GetRulesetEntity(entityType)).QcActions;
            else if (entityType == "Defect") objQcActions = ((DefectRulesetEntity)rulesetContext.GetRulesetEntity(entityType)).QcActions;
            //we can ignore the other entities : condition and engine

            foreach (QcActionList objAL in objQcActions.ActionList)
            {
                // Referenced names missing from the catalogue are skipped rather than added.
                foreach (string sName in objAL.QCActionNames)
                {
                    //if it is defined as a valid ActionName mark it as used
                    if (_dict.ContainsKey(sName)) _dict[sName].Used = true;
                }
            }
        }

        public void SetUsed(string sName)
        {
            if (_dict.ContainsKey(sName))
            {
                QcActionName objAction = _dict[sName];
                objAction.Used = true;
            }
        }

        /// <summary>
        /// Unknown names give "" rather than an error.
        /// </summary>
        public string GetDescription(string sName)
        {
            if (_dict.ContainsKey(sName))
            {
                QcActionName objAction = _dict[sName];
                return objAction.Desc;
            }
            return "";
        }

        public void DoLoadXML(XmlElement passEl)
        {
            foreach (XmlNode node in passEl.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element)
                {
                    XmlElement el = (XmlElement)node;
                    switch (el.Name)
                    {
                        case "action":
                            QcActionName obj = new QcActionName();
                            obj.Id = el.GetAttribute("id");
                            obj.Desc = el.GetAttribute("desc");
                            // A missing convert attribute becomes ",,", which no non-empty action
                            // name can match.
                            obj.Convert = "," + el.GetAttribute("convert") + ",";
                            obj.Used = false;
                            _dict[obj.Id] = obj;
                            break;
                        default:
                            //no sub elements
                            break;
                    }
                }

            }
        }

        /// <summary>
        /// Take entries A with ",x,y," and B with ",y,". GetConvert("y") returns A and B in
        /// dictionary order, and GetConvert("z") returns just "z". Matching is case-sensitive.
        /// </summary>
        public List<string> GetConvert(string sAction)
        {
            List<string> listConvert = new List<string>();
            foreach(QcActionName objAN in _dict.Values)
            {
                if (objAN.Convert.Contains("," + sAction + ",")) listConvert.Add(objAN.Id);
            }
            if (listConvert.Count <= 0) listConvert.Add(sAction);
            return listConvert;
        }
    }
}
