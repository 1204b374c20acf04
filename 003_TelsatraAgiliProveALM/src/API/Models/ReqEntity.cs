/*
 * Holds one requirement record as plain settable properties: its name, type, its own id and a
 * parent id, named field values, attachments, UI actions and four lists of links to other records.
 * Each interface-typed list carries a Json.NET converter attribute that names the concrete class
 * for its elements, so the object can be read back from JSON. The constructor starts the
 * attachment and link lists empty, while Fields and UIActions stay null until set. ToString prints
 * the fields under a header line.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Converters;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Models;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;

namespace Telsatra.AgiliProve.ALM.API.Models
{
    public class ReqEntity : IReqEntity
    {

        #region Public Properties

        public  string Name { get; set; }
        public  string Type { get; set; }
        /// <summary>
        /// Both integer ids default to 0 when never set, so in this class a 0 cannot be told apart
        /// from a missing id.
        /// </summary>
        public  int AlmId { get; set; }
        public  int ParentAlmId { get; set; }

        /// <summary>
        /// Json.NET cannot create an interface by itself, so each list of interface elements names
        /// a converter together with the concrete class to use, here EntityField for IEntityField.
        /// </summary>
        [JsonConverter(typeof(ConcreteListTypeConverter<IEntityField, EntityField>))]
        public  List<IEntityField> Fields { get; set; }
        [JsonConverter(typeof(ConcreteListTypeConverter<IALMAttachment, ALMAttachment>))]
        public  List<IALMAttachment> Attachments { get; set; }
        [JsonConverter(typeof(ConcreteListTypeConverter<ILink, Link>))]
        public List<ILink> LinkedDefects { get; set; }
        [JsonConverter(typeof(ConcreteListTypeConverter<ILink, Link>))]
        public  List<ILink> LinkedReqsFrom { get; set; }
        [JsonConverter(typeof(ConcreteListTypeConverter<ILink, Link>))]
        public  List<ILink> LinkedReqsTo { get; set; }
        [JsonConverter(typeof(ConcreteListTypeConverter<ILink, Link>))]
        public  List<ILink> TestCoverage { get; set; }

        /// <summary>
        /// UIActions, like Fields, is not set by the constructor and is null on a new instance.
        /// </summary>
        [JsonConverter(typeof(ConcreteListTypeConverter<IUIAction, UIAction>))]
        public List<IUIAction> UIActions { get; set; }

        #endregion Public Properties

        #region Public Constructors

        public ReqEntity()
        {
            // Five lists start empty so callers can Add to them at once; Fields and UIActions are
            // the two left null.
            Attachments = new List<IALMAttachment>();
            LinkedDefects = new List<ILink>();
            LinkedReqsFrom = new List<ILink>();
            LinkedReqsTo = new List<ILink>();
            TestCoverage = new List<ILink>();
            
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// A null Fields writes no field lines. base.ToString() gives the full type name,
        /// for example "----- Req Telsatra.AgiliProve.ALM.API.Models.ReqEntity", followed by one "
        /// Name::Value" line per field.
        /// </summary>
        public override string ToString()
        {
            var outString = new StringBuilder();


            outString.AppendLine("----- Req " + base.ToString());
            // The ?? swaps a null Fields for an empty list, so the loop runs zero times instead of
            // throwing; a null element inside the list would still throw on f.Name.
            foreach (var f in Fields ?? new List<IEntityField>())
            {
                outString.AppendLine(string.Format("   {0}::{1}", f.Name, f.Value));
            }

            return outString.ToString();
        }

        #endregion Public Methods
    }
}
