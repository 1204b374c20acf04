/*
 * Holds one entry in a test set's list of tests: its name, id, named field values and attachments.
 * TestSetEntity stores these in TSTests, and the converter attributes let JSON lists of them come
 * back as EntityField and ALMAttachment objects.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Converters;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Models;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Telsatra.AgiliProve.ALM.API.Models
{
    public class TSTestEntity : ITSTestEntity
    {
        #region Public Properties

        public  string Name { get; set; }
        public  int AlmId { get; set; }

        [JsonConverter(typeof(ConcreteListTypeConverter<IEntityField, EntityField>))]
        public  List<IEntityField> Fields { get; set; }
        [JsonConverter(typeof(ConcreteListTypeConverter<IALMAttachment, ALMAttachment>))]
        public  List<IALMAttachment> Attachments { get; set; }

        #endregion Public Properties

        #region Public Constructors

        public TSTestEntity()
        {
            // Only Attachments is created here; Fields stays null until it is assigned.
            Attachments = new List<IALMAttachment>();
        }

        #endregion Public Constructors
    }
}
