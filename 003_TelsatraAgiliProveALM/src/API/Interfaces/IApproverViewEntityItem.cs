/*
 * One row in an approver view listing: ALM id, name, column values in Elements and a UI action
 * name.
 */
using Telsatra.AgiliProve.Core.API.Interfaces;

namespace Telsatra.AgiliProve.ALM.API.Interfaces
{
    public interface IApproverViewEntityItem : IDataModel
    {
        string AlmId { get; set; }
        string Name { get; set; }
        string[] Elements { get; set; }
        string UIActionName { get; set; }
    }
}
