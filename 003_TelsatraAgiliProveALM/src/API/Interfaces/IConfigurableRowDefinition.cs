/*
 * Column definition for a configurable row: source column name, label and width.
 */
namespace Telsatra.AgiliProve.ALM.API.Interfaces
{
    public interface IConfigurableRowDefinition
    {
        string ColumnName { get; set; }
        string Label { get; set; }
        int Width { get; set; }
    }
}
