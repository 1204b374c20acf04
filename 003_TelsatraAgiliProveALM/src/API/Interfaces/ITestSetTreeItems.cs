/*
 * A tree level keyed by Id and ParentId, holding ITestLabFolderItem folders and ITestSetItem
 * entries, in the same shape as ITestTreeItems.
 */
using System.Collections.Generic;
using Telsatra.AgiliProve.Core.API.Interfaces;
namespace Telsatra.AgiliProve.ALM.API.Interfaces
{
    public interface ITestSetTreeItems : IDataModel
    {
        int Id { get; set; }
        int ParentId { get; set; }
        List<ITestLabFolderItem> TestLabFolderItems { get; set; }
        List<ITestSetItem> TestSetItems { get; set; }
    }
}
