/*
 * Lets an object report, as a bool, whether it matches a search string under a given SearchType.
 */
using Telsatra.AgiliProve.Core.API.Enums;

namespace Telsatra.AgiliProve.Core.API.Interfaces.Ruleset
{
    public interface ISearchable
    {

        bool search(SearchType oSearchType, string sSearch);
    }
}
