/*
 * A tree level keyed by Id and ParentId, listing ITestFolderItem folders and ITestItem tests;
 * ITestPlanTreeItems uses the same element types.
 */
using System.Collections.Generic;
using Telsatra.AgiliProve.Core.API.Interfaces;
namespace Telsatra.AgiliProve.ALM.API.Interfaces
{
    public interface ITestTreeItems : IDataModel
    {
        int Id { get; set; }
        int ParentId { get; set; }
        List<ITestFolderItem> TestFolderItems { get; set; }
        List<ITestItem> TestItems { get; set; }
    }
}
