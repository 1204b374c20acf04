using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces;

namespace Telsatra.AgiliProve.ALM.API.Models
{
    /// <summary>
    /// Represents a Entity Field is its simpliest form.  A Name and a Value
    /// </summary>
    public class EntityField : IEntityField, IDataModel
    {
        /// <summary>
        /// Initialize the Name and Value
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public EntityField(string name, string value)
        {
            // Both values are stored as given, null included. Nothing trims, checks or
            // deduplicates them, so two fields with the same Name can sit side by side in one
            // Fields list.
            Name = name;
            Value = value;
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public EntityField() { }

        /// <summary>
        /// Gets or sets the name.
        /// This is the ALM Field Label
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public string Value { get; set; }
    }
}
