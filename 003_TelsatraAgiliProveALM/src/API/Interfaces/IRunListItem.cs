/*
 * One run row in a list, its column values held as strings.
 */
namespace Telsatra.AgiliProve.ALM.API.Interfaces
{
    public interface IRunListItem
    {
        string[] Elements { get; set; }
    }
}
