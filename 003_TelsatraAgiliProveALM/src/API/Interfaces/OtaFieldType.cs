/*
 * The explicit values 0 to 3 keep casts to int stable even if the members are reordered.
 */
namespace Telsatra.AgiliProve.ALM.API.Interfaces
{
    public enum OtaFieldType
    {
        Text = 0,
        Memo = 1,
        Combo = 2,
        UserCombo = 3
    }
}
