/*
 * Holds one step of a test: its name, id, named field values and attachments. Converter attributes
 * name EntityField and ALMAttachment as the classes built when JSON is read, and TestEntity keeps
 * these objects in its Steps list.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Converters;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Models;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Telsatra.AgiliProve.ALM.API.Models
{
    public class TestStepEntity : ITestStepEntity
    {
        #region Public Properties
        public string Name { get; set; }
        public int AlmId { get; set; }

        [JsonConverter(typeof(ConcreteListTypeConverter<IEntityField, EntityField>))]
        public List<IEntityField> Fields { get; set; }
        [JsonConverter(typeof(ConcreteListTypeConverter<IALMAttachment, ALMAttachment>))]
        public List<IALMAttachment> Attachments { get; set; }

        #endregion Public Properties

        #region Public Constructors

        public TestStepEntity()
        {
            // Attachments starts empty while Fields stays null; there is no ToString override, so
            // printing a step gives the type name.
            Attachments = new List<IALMAttachment>();
        }

        #endregion Public Constructors
    }
}
