namespace Telsatra.AgiliProve.ALM.API.Interfaces
{
    /// <summary>
    /// Reads and writes virtual field values and their UI settings for a rule.
    /// </summary>
    public interface IVirtualFieldSupport
    {
        string GetFieldValue(string fieldName);
        void SetFieldValue(string fieldName, string fieldValue);
        /// <summary>
        /// Each argument is a field list string passed through to the field UI settings.
        /// </summary>
        void UpdateFieldUiInformation(string oderingFields, string hideFields, string listFields, string reqdFields);


        /// <summary>
        /// Clear a field's required status
        /// </summary>
        void ClearFieldReqd(string fldName, bool ignoreError = true);

        /// <summary>
        /// Set a field's required status
        /// </summary>
        void SetFieldReqd(string fldName, bool ignoreError = true);
    }
}
