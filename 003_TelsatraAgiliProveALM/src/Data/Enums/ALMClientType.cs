/*
 * Names the two client kinds, with explicit values zero and one.
 */
namespace Telsatra.AgiliProve.ALM.Data.Enums
{
   public enum ALMClientType
   {
      HPINTEGRATION = 0,
      AGILIPROVE = 1,
   }
}
