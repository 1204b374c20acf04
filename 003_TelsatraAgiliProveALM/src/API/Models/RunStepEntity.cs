/*
 * Holds one step of a run: its name, id, named field values, attachments and defect links, with
 * Json.NET converter attributes that name the concrete class for each interface-typed list.
 * RunEntity keeps a list of these in its Steps property.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Converters;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Models;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Telsatra.AgiliProve.ALM.API.Models
{
    public class RunStepEntity : IRunStepEntity
    {

        #region Public Properties

        public string Name { get; set; }
        public int AlmId { get; set; }

        /// <summary>
        /// The constructor leaves Fields null, so any code that reads it must allow for null.
        /// </summary>
        [JsonConverter(typeof(ConcreteListTypeConverter<IEntityField, EntityField>))]
        public List<IEntityField> Fields { get; set; }
        [JsonConverter(typeof(ConcreteListTypeConverter<IALMAttachment, ALMAttachment>))]
        public List<IALMAttachment> Attachments { get; set; }
        [JsonConverter(typeof(ConcreteListTypeConverter<ILink, Link>))]
        public List<ILink> LinkedDefects { get; set; }

        #endregion Public Properties

        #region Public Constructors

        public RunStepEntity()
        {
            // Attachments and LinkedDefects start empty; this class has no ToString of its own, so
            // printing it gives the type name.
            Attachments = new List<IALMAttachment>();
            LinkedDefects = new List<ILink>();
        }

        #endregion Public Constructors
    }
}
