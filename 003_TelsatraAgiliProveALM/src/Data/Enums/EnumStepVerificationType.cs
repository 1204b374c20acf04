/*
 * Tells a Step, valued zero, apart from a CallTest, valued one.
 */
namespace Telsatra.AgiliProve.ALM.Data.Enums
{
   public enum EnumStepVerificationType
   {
      Step = 0,
      CallTest = 1,
   }
}
