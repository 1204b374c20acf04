using Telsatra.AgiliProve.ALM.API.Interfaces;

namespace Telsatra.AgiliProve.ALM.API.Models
{
    /// <summary>
    /// Data model that defines a configurable DataRow
    /// </summary>
    public class ConfigurableRowDefinition : IConfigurableRowDefinition
    {
        /// <summary>
        /// The row label
        /// </summary>
        public string Label { get; set; }
        /// <summary>
        /// The name of the related DataGridView column
        /// </summary>
        public string ColumnName { get; set; }
        /// <summary>
        /// The column's size
        /// </summary>
        public int Width { get; set; }
    }
}
