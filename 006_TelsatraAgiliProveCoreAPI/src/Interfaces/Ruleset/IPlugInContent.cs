/*
 * Gives read access to files packed inside a plug-in by path: test whether a path is present, open
 * it as a stream, or list all paths.
 */
using System.Collections.Generic;
using System.IO;

namespace Telsatra.AgiliProve.Core.API.Interfaces.Ruleset
{
    public interface IPlugInContent
    {

        bool ContainsItem(string sFilePath);
        Stream GetStream(string sFilePath);
        List<string> GetFiles();

    }
}
