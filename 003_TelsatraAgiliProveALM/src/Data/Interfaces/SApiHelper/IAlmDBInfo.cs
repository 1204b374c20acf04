/*
 * Describes a database server read-only: id, name, AlmDBType, connection string, native-auth flag
 * and admin credentials.
 */
using Telsatra.AgiliProve.ALM.Data.Enums;

namespace Telsatra.AgiliProve.ALM.Data.Interfaces.SApiHelper
{
   public interface IAlmDBInfo
   {
      int Id { get; }
      string Name { get; }
      AlmDBType Type { get; }
      string ConnStr { get; }
      bool NativeAuth { get; }
      string AdminUser { get; }
      string AdminPassword { get; }
   }
}
