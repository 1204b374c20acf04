/*
 * Fills seven static action-name sets, one per ALM entity kind, from an XML file named
 * QCActions.xml that sits beside the executing assembly. LoadQcActionNames first clears every set,
 * then reads the single root element and passes each known child element to the set it belongs to.
 * It then calls ResetUsed on every set with the given ruleset context. The sets are shared static
 * state, so calling the loader again replaces their contents instead of adding to them.
 */
using Telsatra.AgiliProve.ALM.API.Ruleset.UI;
using System;
using System.Xml;

namespace Telsatra.AgiliProve.ALM.API
{
    using Core.API.Extensions;
    using Core.API.Interfaces.Ruleset;
    using System.Reflection;

    /// <summary>
    /// Each static field is created once with a fixed label and refilled in place by the loader, so
    /// references to it taken earlier stay valid.
    /// </summary>
    public class QcActionNamesConstants
    {
        // NOTE: Must clear() in the LOAD() method.
        public static QcActionNames QCAN_Requirements = new QcActionNames("Req");
        public static QcActionNames QCAN_Component = new QcActionNames("Component");
        public static QcActionNames QCAN_Resource = new QcActionNames("Resource");
        public static QcActionNames QCAN_Test = new QcActionNames("Test");
        public static QcActionNames QCAN_TestSet = new QcActionNames("TestSet");
        public static QcActionNames QCAN_Run = new QcActionNames("Run");
        public static QcActionNames QCAN_Defect = new QcActionNames("Defect");

        /// <summary>
        /// If the file is missing or malformed, Load throws after the sets have already been
        /// cleared, so they stay empty and ResetUsed is not reached.
        /// </summary>
        public static void LoadQcActionNames(IRulesetContext rulesetContext)
        {
            Telsatra.AgiliProve.ALM.API.QcActionNamesConstants.QCAN_Requirements.Clear();
            Telsatra.AgiliProve.ALM.API.QcActionNamesConstants.QCAN_Component.Clear();
            Telsatra.AgiliProve.ALM.API.QcActionNamesConstants.QCAN_Resource.Clear();
            Telsatra.AgiliProve.ALM.API.QcActionNamesConstants.QCAN_Test.Clear();
            Telsatra.AgiliProve.ALM.API.QcActionNamesConstants.QCAN_TestSet.Clear();
            Telsatra.AgiliProve.ALM.API.QcActionNamesConstants.QCAN_Run.Clear();
            Telsatra.AgiliProve.ALM.API.QcActionNamesConstants.QCAN_Defect.Clear();
            // The file path is built from the assembly's own location, not from the current
            // working directory.
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            string executableDir = System.IO.Path.GetDirectoryName(executingAssembly.Location);
            string fileName = System.IO.Path.Combine(executableDir, "QCActions.xml");
            XmlDocument xDoc = new XmlDocument();
            xDoc.Load(fileName);
            XmlNodeList x = xDoc.GetElementsByTagName("root");
            // Sections are read only when there is exactly one element named "root"; with none or
            // several, no set is loaded, but all of them are still cleared and reset.
            if (x.Count == 1)
            {
                XmlElement root = (XmlElement)x.Item(0);
                foreach (XmlNode item in root.ChildNodes)
                {
                    // Comment, whitespace and text nodes are skipped; only elements are matched.
                    if (item.NodeType == XmlNodeType.Element)
                    {
                        XmlElement elem = (XmlElement)item;
                        // String.Equals compares names case-sensitively and ordinally, so
                        // "Requirements" or an unknown element name is ignored and its set stays
                        // empty.
                        if (elem.Name.Equals("requirements"))
                        {
                            QCAN_Requirements.DoLoadXML(elem);
                        }
                        else if (elem.Name.Equals("busComp"))
                        {
                            QCAN_Component.DoLoadXML(elem);
                        }
                        else if (elem.Name.Equals("resource"))
                        {
                            QCAN_Resource.DoLoadXML(elem);
                        }
                        else if (elem.Name.Equals("testPlan"))
                        {
                            QCAN_Test.DoLoadXML(elem);
                        }
                        else if (elem.Name.Equals("testSet"))
                        {
                            QCAN_TestSet.DoLoadXML(elem);
                        }
                        else if (elem.Name.Equals("run"))
                        {
                            QCAN_Run.DoLoadXML(elem);
                        }
                        else if (elem.Name.Equals("defects"))
                        {
                            QCAN_Defect.DoLoadXML(elem);
                        }
                    }
                }
            }

            // ResetUsed runs for every set, including any with no section in the file.
            QCAN_Requirements.ResetUsed(rulesetContext);
            QCAN_Component.ResetUsed(rulesetContext);
            QCAN_Resource.ResetUsed(rulesetContext);
            QCAN_Test.ResetUsed(rulesetContext);
            QCAN_TestSet.ResetUsed(rulesetContext);
            QCAN_Run.ResetUsed(rulesetContext);
            QCAN_Defect.ResetUsed(rulesetContext);
        }
    }
}
