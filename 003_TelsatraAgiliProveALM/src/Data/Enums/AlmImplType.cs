/*
 * Chooses between two implementation kinds, COM as zero and REST as one.
 */
namespace Telsatra.AgiliProve.ALM.Data.Enums
{
   public enum AlmImplType
   {
      COM = 0,
      REST = 1,
   }
}
