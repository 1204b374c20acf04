/*
 * Describes one test set as a data model: a name, an AlmId and a FolderAlmId, entity fields, the
 * ITSTestEntity entries it contains, attachments, defect links and UI actions.
 */
using System.Collections.Generic;
using Telsatra.AgiliProve.Core.API.Interfaces;
namespace Telsatra.AgiliProve.ALM.API.Interfaces
{
    public interface ITestSetEntity : IDataModel
    {
        string Name { get; set; }
        int AlmId { get; set; }
        int FolderAlmId { get; set; }
        List<IEntityField> Fields { get; set; }
        List<ITSTestEntity> TSTests { get; set; }
        List<IALMAttachment> Attachments { get; set; }
        List<ILink> LinkedDefects { get; set; }
        List<IUIAction> UIActions { get; set; }
    }
}
