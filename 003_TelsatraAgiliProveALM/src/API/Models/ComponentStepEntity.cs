using System.Collections.Generic;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Converters;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Newtonsoft.Json;

namespace Telsatra.AgiliProve.ALM.API.Models
{
    /// <summary>
    /// Represent an ALM Component Step Entity
    /// </summary>
    public class ComponentStepEntity : IComponentStepEntity, IDataModel
    {

        /// <summary>
        /// Name of Entity
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// ALM System Id value
        /// </summary>
        public int AlmId { get; set; }

        /// <summary>
        /// List of Fields and Values
        /// </summary>
        [JsonConverter(typeof(ConcreteListTypeConverter<IEntityField, EntityField>))]
        public List<IEntityField> Fields { get; set; }
    }
}
