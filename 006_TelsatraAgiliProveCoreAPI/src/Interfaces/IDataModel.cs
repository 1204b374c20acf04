namespace Telsatra.AgiliProve.Core.API.Interfaces
{
    /// <summary>
    /// Marks a data model that a model factory creates.
    /// </summary>
    public interface IDataModel
    {
    }
}
