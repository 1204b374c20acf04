/*
 * Describes a tablespace read-only; the free space comes back as a string.
 */
namespace Telsatra.AgiliProve.ALM.Data.Interfaces.SApiHelper
{
   public interface ITablespaceInfo
   {
      string Name { get; }
      bool IsTemp { get; }
      string FreeSpace { get; }
   }
}
