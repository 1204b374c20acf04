/*
 * Groups component folder entries and component entries under one id and parent id. The
 * constructor creates both lists empty, so they are non-null until a caller reassigns them.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Converters;

namespace Telsatra.AgiliProve.ALM.API.Models
{
    public class ComponentTreeItem : IComponentTreeItem, IDataModel
    {
        public int Id { get; set; }

        public int ParentId { get; set; }

        public List<IComponentFolderItem> ComponentFolderItems { get; set; }

        public List<IComponentItem> ComponentItems { get; set; }

        public ComponentTreeItem()
        {
            ComponentFolderItems = new List<IComponentFolderItem>();
            ComponentItems = new List<IComponentItem>();
        }
    }
}
