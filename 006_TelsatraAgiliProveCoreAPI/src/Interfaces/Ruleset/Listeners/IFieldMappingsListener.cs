/*
 * Callback for objects that must follow a field being renamed or removed.
 */
namespace Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.Listeners
{
    public interface IFieldMappingsListener
    {
        void FieldRename (string origFieldName, string newFieldName);
        void FieldRemove(string fieldName);

    }
}
