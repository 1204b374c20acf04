/*
 * A list of defect rows together with a separately stored total count.
 */
using System.Collections.Generic;

namespace Telsatra.AgiliProve.ALM.API.Interfaces
{
    public interface IDefectListResult
    {
        List<IDefectListItem> DefectItems { get; set; }
        int TotalCount { get; set; }
    }
}
