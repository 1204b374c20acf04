using System.Collections.Generic;
using Telsatra.AgiliProve.Core.API.Interfaces;
namespace Telsatra.AgiliProve.ALM.API.Interfaces
{
    /// <summary>
    /// This is simple container object for a list of IApproverViewEntityItem objects
    /// It also declares the total count.
    /// </summary>
    public interface IApproverViewEntityItems : IDataModel
    {
        List<IApproverViewEntityItem> ApproverViewEntityItems { get; set; }
        /// <summary>
        /// This is the overall total, not the page size. For example, 45 matches shown 20 per page
        /// keep Count at 45 while the list holds 20.
        /// </summary>
        int Count { get; set; }
    }
}
