using System;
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
    /// Reprepsent and OTA Component entity
    /// </summary>
    public class ComponentEntity : IComponentEntity, IDataModel
    {
        #region Constructor
        /// <summary>
        /// Initialize collections
        /// </summary>
        public ComponentEntity()
        {
            // Only the step, parameter and dependency lists start empty and can be added to at
            // once. Fields and UIActions are left null until a caller assigns them.
            Steps = new List<IComponentStepEntity>();
            Params = new List<IComponentParamEntity>();
            DependenciesUsing = new List<ILink>();
            DependenciesUsedBy = new List<ILink>();
        }
        #endregion
        /// <summary>
        /// Name of Entity
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The object type this entity represents
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// A property for the unique ID of this item.
        /// </summary>
        public int AlmId { get; set; }

        /// <summary>
        /// Folder identifier
        /// </summary>
        public int FolderAlmId { get; set; }

        /// <summary>
        /// List of Fields and Values
        /// </summary>
        [JsonConverter(typeof(ConcreteListTypeConverter<IEntityField, EntityField>))]
        public List<IEntityField> Fields { get; set; }

        /// <summary>
        /// Gets or sets the steps.  
        /// A collection of Component Steps
        /// </summary>
        /// <value>
        /// The steps.
        /// </value>
        [JsonConverter(typeof(ConcreteListTypeConverter<IComponentStepEntity, ComponentStepEntity>))]
        public List<IComponentStepEntity> Steps { get; set; }

        /// <summary>
        /// Gets or sets the parameters
        /// A collection of Component Parameters
        /// </summary>
        /// <value>
        /// The parameters.
        /// </value>
        [JsonConverter(typeof(ConcreteListTypeConverter<IComponentParamEntity, ComponentParamEntity>))]
        public List<IComponentParamEntity> Params { get; set; }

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
        /// Dependencies Using this Component
        /// </summary>
        [JsonConverter(typeof(ConcreteListTypeConverter<ILink, Link>))]
        public List<ILink> DependenciesUsing { get; set; }

        /// <summary>
        /// Dependenceies USed By this Component
        /// </summary>
        [JsonConverter(typeof(ConcreteListTypeConverter<ILink, Link>))]
        public List<ILink> DependenciesUsedBy { get; set; }

        /// <summary>
        /// Return a descriptive string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            var sb = new StringBuilder();
            // base.ToString() is the object default, which is the full type name, not the entity
            // Name or AlmId.
            sb.AppendLine("----- Component " + base.ToString());
            // Fields is not created by the constructor; when it is null no field lines are written.
            // Only fields are written; steps, parameters and dependency links are left out.
            foreach (var f in Fields ?? new List<IEntityField>())
            {
                // Each field becomes one indented "Name::Value" line in list order, for example "
                // Status::Open".
                sb.AppendLine(string.Format("   {0}::{1}", f.Name, f.Value));
            }
            return sb.ToString();
        }
    }
}
