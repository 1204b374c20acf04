using System.Collections.Generic;
using System.Text;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Converters;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Models;
using Newtonsoft.Json;


namespace Telsatra.AgiliProve.ALM.API.Models
{
    /// <summary>
    /// Represent a Defect Entity
    /// </summary>
    public class DefectEntity : IDefectEntity, IDataModel
    {
        /// <summary>
        /// Constructor to setup Attachment Collection
        /// </summary>
        public DefectEntity()
        {
            // Attachments and both link lists start empty so they can be appended to directly.
            // Fields and UIActions stay null until assigned.
            Attachments = new List<IALMAttachment>();
            LinkedDefects = new List<ILink>();
            LinkedOthers = new List<ILink>();
        }

        /// <summary>
        /// Defect Name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Alm ID
        /// </summary>
        public int AlmId { get; set; }

        /// <summary>
        /// List of Fields and Values
        /// </summary>
        [JsonConverter(typeof(ConcreteListTypeConverter<IEntityField, EntityField>))]
        public List<IEntityField> Fields { get; set; }

        /// <summary>
        /// Attachments
        /// </summary>
        [JsonConverter(typeof(ConcreteListTypeConverter<IALMAttachment, ALMAttachment>))]
        public List<IALMAttachment> Attachments { get; set; }

        /// <summary>
        /// List of Defects
        /// </summary>
        [JsonConverter(typeof(ConcreteListTypeConverter<ILink, Link>))]
        public List<ILink> LinkedDefects { get; set; }
        /// <summary>
        /// Optional Defect Relationships
        /// </summary>
        [JsonConverter(typeof(ConcreteListTypeConverter<ILink, Link>))]
        public List<ILink> LinkedOthers { get; set; }

        /// <summary>
        /// Gets or sets the user actions.
        /// The Excel Add-in to control UI
        /// </summary>
        /// <value>
        /// The user actions.
        /// </value>
        [JsonConverter(typeof(ConcreteListTypeConverter<IUIAction, UIAction>))]
        public List<IUIAction> UIActions { get; set; }

        /// <summary>
        /// Return Descriptive Info for this Entity
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            var sb = new StringBuilder();
            // base.ToString() gives the full type name from object, not the defect Name or AlmId.
            sb.AppendLine("----- Run " + base.ToString());
            // Fields is not created by the constructor; when it is null no field lines are written.
            // Attachments and links are not written.
            foreach (var f in Fields ?? new List<IEntityField>())
            {
                // One indented "Name::Value" line per field, in list order.
                sb.AppendLine(string.Format("   {0}::{1}", f.Name, f.Value));
            }
            return sb.ToString();
        }
    }
}
