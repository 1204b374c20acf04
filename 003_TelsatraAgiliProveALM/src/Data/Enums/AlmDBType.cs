/*
 * Lists database kinds with explicit values 2, 3 and 999, which are not contiguous.
 */
namespace Telsatra.AgiliProve.ALM.Data.Enums
{
   public enum AlmDBType
   {
      MSSQL = 2,
      Oracle = 3,
      Saas = 999,
   }
}
