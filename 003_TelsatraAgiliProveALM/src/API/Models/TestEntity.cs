/*
 * Holds one test record, the widest model here: its name, type, id and folder id, named field
 * values, test steps, configurations, parameters, attachments, UI actions, and four link lists for
 * defects, covered requirements and dependencies in both directions. The step, configuration and
 * parameter lists hold TestStepEntity, TestConfigEntity and TestParamEntity objects, each chosen
 * by a converter attribute when JSON is read. The constructor creates eight lists empty and leaves
 * Fields and UIActions null. ToString prints the fields under a header.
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
    public class TestEntity : ITestEntity
    {
        #region Public Properties

        public  string Name { get; set; }
        public  string Type { get; set; }
        public  int AlmId { get; set; }
        public  int FolderAlmId { get; set; }

        [JsonConverter(typeof(ConcreteListTypeConverter<IEntityField, EntityField>))]
        public  List<IEntityField> Fields { get; set; }
        /// <summary>
        /// The three nested lists name the sibling model classes as their concrete element types,
        /// so a test read from JSON carries full step, configuration and parameter objects, each
        /// with its own Fields list.
        /// </summary>
        [JsonConverter(typeof(ConcreteListTypeConverter<ITestStepEntity, TestStepEntity>))]
        public  List<ITestStepEntity> Steps { get; set; }
        [JsonConverter(typeof(ConcreteListTypeConverter<ITestConfigEntity, TestConfigEntity>))]
        public  List<ITestConfigEntity> Configs { get; set; }
        [JsonConverter(typeof(ConcreteListTypeConverter<ITestParamEntity, TestParamEntity>))]
        public  List<ITestParamEntity> Params { get; set; }
        [JsonConverter(typeof(ConcreteListTypeConverter<IALMAttachment, ALMAttachment>))]
        public  List<IALMAttachment> Attachments { get; set; }
        [JsonConverter(typeof(ConcreteListTypeConverter<ILink, Link>))]
        public List<ILink> LinkedDefects { get; set; }
        /// <summary>
        /// ReqEntity has a TestCoverage list of the same ILink type, so links between tests and
        /// requirements can be held on either object; nothing here keeps the two lists matched.
        /// </summary>
        [JsonConverter(typeof(ConcreteListTypeConverter<ILink, Link>))]
        public  List<ILink> RequirementCoverage { get; set; }
        /// <summary>
        /// These two dependency lists match those on ResourceEntity in both name and type.
        /// </summary>
        [JsonConverter(typeof(ConcreteListTypeConverter<ILink, Link>))]
        public  List<ILink> DependenciesUsing { get; set; }
        [JsonConverter(typeof(ConcreteListTypeConverter<ILink, Link>))]
        public  List<ILink> DependenciesUsedBy { get; set; }

        [JsonConverter(typeof(ConcreteListTypeConverter<IUIAction, UIAction>))]
        public List<IUIAction> UIActions { get; set; }

        #endregion Public Properties

        #region Public Constructors

        public TestEntity()
        {
            // Eight lists start empty here, so callers can Add without a null check; Fields and
            // UIActions are the two left null.
            Steps = new List<ITestStepEntity>();
            Configs = new List<ITestConfigEntity>();
            Params = new List<ITestParamEntity>();
            Attachments = new List<IALMAttachment>();
            LinkedDefects = new List<ILink>();
            RequirementCoverage = new List<ILink>();
            DependenciesUsing = new List<ILink>();
            DependenciesUsedBy = new List<ILink>();
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// A null Fields writes no field lines. With two fields the output is
        /// three lines: "----- Test " plus the full type name, then "   Name::Value" twice.
        /// </summary>
        public override string ToString()
        {
            var outString = new StringBuilder();


            outString.AppendLine("----- Test " + base.ToString());
            // A null Fields becomes an empty list, so a test with no fields prints only the header
            // line.
            foreach (var f in Fields ?? new List<IEntityField>())
            {
                outString.AppendLine(string.Format("   {0}::{1}", f.Name, f.Value));
            }

            return outString.ToString();
        }
        #endregion Public Methods
    }
} 
