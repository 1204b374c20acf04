/*
 * Describes one loadable plug-in: its DLL name, version bounds and licence string, the condition,
 * consequence and verification type descriptions it contributes, its packaged content, and XML
 * load and save. doLoadXML returns a bool and passes a message back through sErr.
 */
using System.Collections.Generic;
using System.Xml;

namespace Telsatra.AgiliProve.Core.API.Interfaces.Ruleset
{
    public interface IPlugIn
    {
        string DLLName { get; set; }
        string MaxVersion { get; set; }
        string MinVersion { get; set; }
        string LicenseString { get; set; }
        string ActualVersion { get; set; }

        List<IConditionTypeInfo> GetConditionTypeInfos();
        List<IConsequenceTypeInfo> GetConsequenceTypeInfos();
        List<IVerificationTypeInfo> GetVerificationTypeInfos();

        IPlugInContent PlugInContent { get; }
        string ErrMsg { get; set; }

        bool CheckVersion();

        bool doLoadXML(XmlElement passEl, out string sErr);
        void doSaveXML(XmlWriter writer, bool excludeUID);

    }
}
