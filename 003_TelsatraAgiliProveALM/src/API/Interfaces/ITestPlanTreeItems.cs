/*
 * A tree level keyed by Id and ParentId; its lists are typed ITestFolderItem and ITestItem,
 * whatever their property names say.
 */
using System.Collections.Generic;
using Telsatra.AgiliProve.Core.API.Interfaces;
namespace Telsatra.AgiliProve.ALM.API.Interfaces
{
    public interface ITestPlanTreeItems : IDataModel
    {
        int Id { get; set; }
        int ParentId { get; set; }
        List<ITestFolderItem> TestLabFolderItems { get; set; }
        List<ITestItem> TestSetItems { get; set; }
    }
}
