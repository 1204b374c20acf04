/*
 * Lets an object write its documentation as text to any TextWriter.
 */
using System.IO;

namespace Telsatra.AgiliProve.Core.API.Interfaces.Ruleset
{
    public interface ISimpleDocumentation
    {

        void WriteDocumentation(TextWriter tw);

    }
}
