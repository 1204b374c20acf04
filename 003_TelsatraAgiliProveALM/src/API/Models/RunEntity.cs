/*
 * Holds one run record: its name, id, named field values, a list of step records, attachments,
 * linked defects and UI actions. Steps are RunStepEntity objects, and JSON deserialization creates
 * them through the converter attribute on the Steps list. The constructor makes Steps, Attachments
 * and LinkedDefects empty lists. Fields and UIActions remain null until assigned, and ToString
 * prints the fields under a run header.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Converters;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Models;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Text;

namespace Telsatra.AgiliProve.ALM.API.Models
{
    public class RunEntity : IRunEntity
    {


        public  string Name { get; set; }
        public  int AlmId { get; set; }

        [JsonConverter(typeof(ConcreteListTypeConverter<IEntityField, EntityField>))]
        public  List<IEntityField> Fields { get; set; }
        /// <summary>
        /// Steps are read from JSON as RunStepEntity, the class defined alongside this one, so each
        /// step carries its own fields, attachments and defect links.
        /// </summary>
        [JsonConverter(typeof(ConcreteListTypeConverter<IRunStepEntity, RunStepEntity>))]
        public  List<IRunStepEntity> Steps { get; set; }
        [JsonConverter(typeof(ConcreteListTypeConverter<IALMAttachment, ALMAttachment>))]
        public  List<IALMAttachment> Attachments { get; set; }
        [JsonConverter(typeof(ConcreteListTypeConverter<ILink, Link>))]
        public  List<ILink> LinkedDefects { get; set; }

        [JsonConverter(typeof(ConcreteListTypeConverter<IUIAction, UIAction>))]
        public List<IUIAction> UIActions { get; set; }

        #region Public Constructors

        public RunEntity()
        {
            // Steps, Attachments and LinkedDefects are created here; Fields and UIActions are not,
            // so they start null.
            Steps = new List<IRunStepEntity>();
            Attachments = new List<IALMAttachment>();
            LinkedDefects = new List<ILink>();
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// A null Fields writes no field lines. The output is "----- Run " plus the full type name, then
        /// one "   Name::Value" line per field.
        /// </summary>
        public override string ToString()
        {
            var outString = new StringBuilder();


            outString.AppendLine("----- Run " + base.ToString());
            foreach (var f in Fields ?? new List<IEntityField>())
            {
                // For a field named Status with value Passed this writes "   Status::Passed";
                // string.Format prints a null Value as an empty string.
                outString.AppendLine(string.Format("   {0}::{1}", f.Name, f.Value));
            }

            return outString.ToString();
        }

        #endregion Public Methods
    }
}
