using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Telsatra.AgiliProve.Core.Ruleset
{
    /// <summary>
    /// Static entry points that turn a whole ruleset context into XML text or a file, and read a
    /// file back as an XDocument.
    /// </summary>
    public static class RulesetHelper
    {
        /// <summary>
        ///  Return the XML representation of the passed ruleset
        /// </summary>
        /// <param name="rulesetContext"></param>
        /// <returns></returns>
        public static string GetXml(IRulesetContext rulesetContext, bool excludeUID)
        {
            XmlWriterSettings xmlWriterSettings = new XmlWriterSettings
            {
                Indent = true,
                IndentChars = "    ",
                NewLineChars = "\r\n"
            };
            StringBuilder stringBuilder = new StringBuilder();
            // The writer buffers output, so the builder is only complete after Close; reading it
            // before line 32 can return partial XML.
            XmlWriter xmlWriter = XmlWriter.Create(stringBuilder, xmlWriterSettings);
            // Passing excludeUID true drops every uid attribute, so the string cannot be reloaded
            // and matched against the same objects by UID.
            rulesetContext.SaveXML(xmlWriter, excludeUID);
            xmlWriter.Close();
            return stringBuilder.ToString();
        }

        /// <summary>
        ///  Save the passed ruleset to an XML file
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="rulesetContext"></param>
        public static void SaveFile(String fileName, IRulesetContext rulesetContext)
        {
            XmlWriterSettings xmlWriterSettings = new XmlWriterSettings
            {
                Indent = true,
                IndentChars = "    ",
                NewLineChars = "\r\n"
            };
            XmlWriter xmlWriter = XmlWriter.Create(fileName, xmlWriterSettings);
            // UIDs are always written here so a saved file can later be compared with another
            // version of the same ruleset.
            rulesetContext.SaveXML(xmlWriter, false);
            xmlWriter.Close();
        }

        /// <summary>
        ///  Load the XDocument from the file and return
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static XDocument LoadFile(String fileName)
        {
            // SetLineInfo is required: DoLoadXML casts each element to IXmlLineInfo to record
            // FileLine, and without it the line and position read as zero.
            XDocument xDocument = XDocument.Load(fileName, LoadOptions.SetLineInfo);
            return xDocument;
        }
    }
}
