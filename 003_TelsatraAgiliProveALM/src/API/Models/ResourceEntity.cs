/*
 * Holds one resource record: its name, type, its own id and a folder id, named field values, UI
 * actions, and two link lists for dependencies in each direction. Every interface-typed list is
 * tagged with a Json.NET converter that names its concrete element class, so JSON can be turned
 * back into these lists. Only the two dependency lists are created by the constructor. Fields and
 * UIActions stay null until assigned.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Converters;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;

namespace Telsatra.AgiliProve.ALM.API.Models
{
    public class ResourceEntity : IResourceEntity
    {

        #region Public Properties

        public  string Name { get; set; }
        public  string Type { get; set; }
        public  int AlmId { get; set; }
        public  int FolderAlmId { get; set; }

        /// <summary>
        /// Fields can be null on a fresh instance; ToString copes with that, but any other reader
        /// must check for null first.
        /// </summary>
        [JsonConverter(typeof(ConcreteListTypeConverter<IEntityField, EntityField>))]
        public  List<IEntityField> Fields { get; set; }

        [JsonConverter(typeof(ConcreteListTypeConverter<IUIAction, UIAction>))]
        public  List<IUIAction> UIActions { get; set; }

        [JsonConverter(typeof(ConcreteListTypeConverter<ILink, Link>))]
        public  List<ILink> DependenciesUsing { get; set; }

        [JsonConverter(typeof(ConcreteListTypeConverter<ILink, Link>))]
        public  List<ILink> DependenciesUsedBy { get; set; }

        #endregion Public Properties

        #region Public Constructors

        public ResourceEntity()
        {
            // Both dependency lists start empty, so code can add links without a null check.
            DependenciesUsing = new List<ILink>();
            DependenciesUsedBy = new List<ILink>();
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// A null Fields writes no field lines. Output starts with "----- Test " and the
        /// full type name, then one "   Name::Value" line per field.
        /// </summary>
        public override string ToString()
        {
            var outString = new StringBuilder();


            outString.AppendLine("----- Test " + base.ToString());
            // Each field becomes one indented line; with Fields null or empty, only the header
            // line is written.
            foreach (var f in Fields ?? new List<IEntityField>())
            {
                outString.AppendLine(string.Format("   {0}::{1}", f.Name, f.Value));
            }

            return outString.ToString();
        }

        #endregion Public Methods
    }
}
