/*
 * Schema description of an ALM field as a data model: its field and list names, numeric type, user
 * label and a set of boolean flags.
 */
using Telsatra.AgiliProve.Core.API.Interfaces;

namespace Telsatra.AgiliProve.ALM.API.Interfaces
{
    public interface IALMSchemaField : IDataModel
    {
        string ALMFldName { get; set; }
        string ALMListName { get; set; }
        int ALMType { get; set; }
        string ALMUserLabel { get; set; }
        bool IsVerify { get; set; }
        bool IsRequired { get; set; }
        bool IsMultiValue { get; set; }
        bool IsCanFilter { get; set; }
    }
}
