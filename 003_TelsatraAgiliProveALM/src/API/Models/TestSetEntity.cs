/*
 * Holds one test set: its name, id and folder id, named field values, the tests in the set as
 * TSTestEntity objects, attachments, defect links and UI actions. Converter attributes name the
 * concrete class for each interface-typed list, so the set can be rebuilt from JSON. The
 * constructor creates TSTests, Attachments and LinkedDefects as empty lists. Fields and UIActions
 * stay null, and ToString prints the fields under a header.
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
    public class TestSetEntity : ITestSetEntity
    {
        #region Public Properties
        public string Name { get; set; }
        public int AlmId { get; set; }
        public int FolderAlmId { get; set; }
        [JsonConverter(typeof(ConcreteListTypeConverter<IEntityField, EntityField>))]
        public List<IEntityField> Fields { get; set; }
        /// <summary>
        /// Members of the set are TSTestEntity objects, which carry their own fields and
        /// attachments but no steps.
        /// </summary>
        [JsonConverter(typeof(ConcreteListTypeConverter<ITSTestEntity, TSTestEntity>))]
        public List<ITSTestEntity> TSTests { get; set; }
        [JsonConverter(typeof(ConcreteListTypeConverter<IALMAttachment, ALMAttachment>))]
        public List<IALMAttachment> Attachments { get; set; }
        [JsonConverter(typeof(ConcreteListTypeConverter<ILink, Link>))]
        public List<ILink> LinkedDefects { get; set; }

        [JsonConverter(typeof(ConcreteListTypeConverter<IUIAction, UIAction>))]
        public List<IUIAction> UIActions { get; set; }

        #endregion Public Properties

        #region Public Constructors

        public TestSetEntity()
        {
            // Only these three lists are created, so a new set has null Fields and UIActions.
            TSTests = new List<ITSTestEntity>();
            Attachments = new List<IALMAttachment>();
            LinkedDefects = new List<ILink>();
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// A null Fields writes no field lines. The header reads "----- Test " followed by the full type name,
        /// then one "   Name::Value" line per field.
        /// </summary>
        public override string ToString()
        {
            var outString = new StringBuilder();


            outString.AppendLine("----- Test " + base.ToString());
            // With Fields null or empty, only the header line is returned, and it still ends in a
            // newline from AppendLine.
            foreach (var f in Fields ?? new List<IEntityField>())
            {
                outString.AppendLine(string.Format("   {0}::{1}", f.Name, f.Value));
            }

            return outString.ToString();
        }
        #endregion Public Methods
    }

} 
