/*
 * Models a folder record read from JSON: FolderStructureJSON carries metadata plus a parent
 * folder, and FolderItemJSON nests through its Children list to form a tree. The attached
 * converters are given FolderItemJSON as the concrete type for the interface-typed members. The
 * tree cannot be edited through IFolderItem.
 */
using System;
using System.Collections.Generic;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Converters;
using Newtonsoft.Json;

namespace Telsatra.AgiliProve.ALM.Integration.Models
{
    public class FolderStructureJSON : IFolderStructure, IFolderStructureSimple
    {
        /// <summary>
        /// Id is set when the folder structure is deserialized.
        /// </summary>
        public string Id
        {
            get;
            set;
        }
        public string Name { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public string LastModifiedBy { get; set; }
        public DateTime LastModifiedDate { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Newtonsoft.Json cannot create an interface instance by itself, so the converter names
        /// the concrete class.
        /// </summary>
        [JsonConverter(typeof(InterfaceConverter<IFolderItem, FolderItemJSON>))]
        public IFolderItem ParentFolder { get; set; }
    }

    public class FolderItemJSON : IFolderItem
    {
        public string Name { get; set; }
        public string Description { get; set; }

        [JsonConverter(typeof(ConcreteListTypeConverter<IFolderItem, FolderItemJSON>))]
        public List<IFolderItem> Children { get; set; }

        /// <summary>
        /// Children can be filled only by deserialization or by assigning the list directly.
        /// </summary>
        public IFolderItem AddChild()
        {
            throw new NotSupportedException();
        }

        public void RemoveChild(string Name)
        {
            throw new NotSupportedException();
        }
    }
}
