/*
 * Pairs a list of run items with a separate total count.
 */
using System.Collections.Generic;

namespace Telsatra.AgiliProve.ALM.API.Interfaces
{
    public interface IRunListResult
    {
        List<IRunListItem> RunItems { get; set; }
        int TotalCount { get; set; }
    }
}
