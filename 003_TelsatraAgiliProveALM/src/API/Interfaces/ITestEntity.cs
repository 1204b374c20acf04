/*
 * Gathers what is held for one test as a data model. It has a name, a type string, an AlmId and a
 * FolderAlmId, entity fields, and nested steps, configs and params. It also holds attachments,
 * link lists for defects, requirement coverage and dependencies in both directions, and UI
 * actions.
 */
using System.Collections.Generic;
using Telsatra.AgiliProve.Core.API.Interfaces;
namespace Telsatra.AgiliProve.ALM.API.Interfaces
{
    public interface ITestEntity : IDataModel
    {
        string Name { get; set; }
        string Type { get; set; }
        int AlmId { get; set; }
        int FolderAlmId { get; set; }
        List<IEntityField> Fields { get; set; }
        List<ITestStepEntity> Steps { get; set; }
        List<ITestConfigEntity> Configs { get; set; }
        List<ITestParamEntity> Params { get; set; }
        List<IALMAttachment> Attachments { get; set; }
        List<ILink> LinkedDefects { get; set; }
        List<ILink> RequirementCoverage { get; set; }
        List<ILink> DependenciesUsing { get; set; }
        List<ILink> DependenciesUsedBy { get; set; }
        List<IUIAction> UIActions { get; set; }
    }
}
