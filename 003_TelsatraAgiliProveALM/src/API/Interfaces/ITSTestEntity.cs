/*
 * A data model with a name, a numeric AlmId, entity fields and attachments; ITestSetEntity lists
 * these in TSTests.
 */
using System.Collections.Generic;
using Telsatra.AgiliProve.Core.API.Interfaces;

namespace Telsatra.AgiliProve.ALM.API.Interfaces
{
    public interface ITSTestEntity : IDataModel
    {
       string Name { get; set; }
        int AlmId { get; set; }
        List<IEntityField> Fields { get; set; }
        List<IALMAttachment> Attachments { get; set; }
    }
}
