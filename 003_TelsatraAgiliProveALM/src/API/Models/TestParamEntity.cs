/*
 * Holds one parameter of a test as a name, an id and a list of named field values. A converter
 * attribute lets the field list be rebuilt from JSON, and TestEntity keeps these objects in its
 * Params list.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Converters;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Models;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Telsatra.AgiliProve.ALM.API.Models
{
    public class TestParamEntity : ITestParamEntity
    {
        #region Public Properties

        public string Name { get; set; }
        public int AlmId { get; set; }

        [JsonConverter(typeof(ConcreteListTypeConverter<IEntityField, EntityField>))]
        public List<IEntityField> Fields { get; set; }

        #endregion Public Properties

        #region Public Constructors

        /// <summary>
        /// Nothing is initialised here, so Fields starts null and AlmId starts at 0.
        /// </summary>
        public TestParamEntity()
        {
        }
        #endregion Public Constructors
    }
} 
