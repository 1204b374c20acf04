/*
 * Holds one configuration of a test as a name, an id and a list of named field values. A converter
 * attribute lets the field list be rebuilt from JSON, and TestEntity keeps these objects in its
 * Configs list.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Converters;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Models;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Telsatra.AgiliProve.ALM.API.Models
{
    public class TestConfigEntity : ITestConfigEntity
    {
        #region Public Properties

        public  string Name { get; set; }
        public  int AlmId { get; set; }

        [JsonConverter(typeof(ConcreteListTypeConverter<IEntityField, EntityField>))]
        public List<IEntityField> Fields { get; set; }

        #endregion Public Properties

        #region Public Constructors

        /// <summary>
        /// The constructor sets nothing, so Fields is null and AlmId is 0 until they are assigned.
        /// </summary>
        public TestConfigEntity()
        {
        }
        #endregion Public Constructors
    }
}
