/*
 * One defect row in a list, its column values held as strings.
 */
namespace Telsatra.AgiliProve.ALM.API.Interfaces
{
    public interface IDefectListItem
    {
        string[] Elements { get; set; }
    }
}
