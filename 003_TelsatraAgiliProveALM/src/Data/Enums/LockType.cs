/*
 * Names three lock kinds with explicit values zero to two.
 */
namespace Telsatra.AgiliProve.ALM.Data.Enums
{
   public enum LockType
   {
      ALM_ProjParams = 0,
      ALM_UserGroup = 1,
      ALM_FolderStructure = 2,
   }
}
