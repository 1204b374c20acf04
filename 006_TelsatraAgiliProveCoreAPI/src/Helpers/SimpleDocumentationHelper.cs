/*
 * Fingerprints a persistable entity by writing it as tab-indented XML inside a wrapper element
 * into memory and hashing that text with MD5.
 */
using System.Text;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace Telsatra.AgiliProve.Core.API.Helpers
{
    public static class SimpleDocumentationHelper
    {
        public static string GetMd5(IPersist diffEntity)
        {
            StringBuilder sb = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = "\t";
            settings.NewLineChars = "\r\n";
            // Fixed tab indentation and CRLF line endings keep the text, and so the hash, the same
            // for the same content.
            var writer = XmlWriter.Create(sb, settings);
            writer.WriteStartElement("StartElement");
            diffEntity.DoSaveXML(writer, false);
            writer.WriteEndElement();
            // Closing flushes the writer into the StringBuilder; reading sb before this could miss
            // output.
            writer.Close();
            return Cryptography.GetMD5(sb.ToString());
        }

    }
}
