namespace Telsatra.AgiliProve.ALM.Data
{
    /// <summary>
    /// Levels of the test lab schema whose names serve as entity type names of signature records
    /// and attachments.
    /// </summary>
    public enum SchemaNodeLevel
    {
        TestSet,
        TSTest
    }
}
