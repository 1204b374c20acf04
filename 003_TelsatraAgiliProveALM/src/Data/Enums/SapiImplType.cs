/*
 * Like AlmImplType but shifted by one, with NotSet as zero, so a default value means no choice was
 * made.
 */
namespace Telsatra.AgiliProve.ALM.Data.Enums
{
   public enum SapiImplType
   {
      NotSet = 0,
      COM = 1,
      REST = 2,
   }
}
