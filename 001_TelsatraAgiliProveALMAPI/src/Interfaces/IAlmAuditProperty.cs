/*
 * One recorded field change: the field's label and name, with its old and new values as strings.
 */
namespace Telsatra.AgiliProve.ALM.API.Interfaces
{
    public interface IAlmAuditProperty
    {
        string FieldLabel { get; set; }
        string FieldName { get; set; }
        string NewValue { get; set; }
        string OldValue { get; set; }
    }
}
