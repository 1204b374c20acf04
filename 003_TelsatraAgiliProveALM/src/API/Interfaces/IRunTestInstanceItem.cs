/*
 * Holds a numeric run id and a name, both settable.
 */
namespace Telsatra.AgiliProve.ALM.API.Interfaces
{
    public interface IRunTestInstanceItem
    {
        int RunId { get; set; }
        string Name { get; set; }
    }
}
