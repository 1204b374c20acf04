/*
 * Keeps every plug-in found under PlugInPath and the subset that is active, each in a dictionary
 * keyed by string. It loads files, switches plug-ins on and off by file name or instance, checks
 * versions, fetches embedded file streams and saves to or loads from XML.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Telsatra.AgiliProve.Core.API.Interfaces.Ruleset
{
    public interface IPlugInManager
    {

        Dictionary<string, IPlugIn> ActivePlugInsDictionary { get; set; }
        Dictionary<string, IPlugIn> AllPlugInsDictionary { get; set; }

        string PlugInPath { get; set; }

        string CheckVersions();
        void Clear();
        void LoadAllFiles();

        void ActivatePlugIn(string fileName);
        void ActivatePlugIn(IPlugIn plugIn);

        void DeActivatePlugIn(IPlugIn plugIn);
        void DeActivateAll();

        Stream GetEmbeddedFileContentStream(string fileName);


        bool doLoadXML(XmlElement passEl, out string sErr);
        void doSaveXML(XmlWriter writer, bool excludeUID);


    }
}
