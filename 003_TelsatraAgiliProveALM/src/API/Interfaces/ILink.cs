/*
 * A link between two entities: target id, type and name, and the same three for the source.
 */
namespace Telsatra.AgiliProve.ALM.API.Interfaces
{
    public interface ILink
    {
        string AlmId { get; set; }
        string Type { get; set; }
        string Name { get; set; }

        string From_AlmId { get; set; }
        string From_Type { get; set; }
        string From_Name { get; set; }
    }
}
