/*
 * Groups resource folder entries and resource entries under one id and parent id. The constructor
 * creates both lists empty, so they are non-null unless a caller reassigns them.
 */
using Newtonsoft.Json;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces;
using System.Collections.Generic;
using Telsatra.AgiliProve.Core.API.Converters;

namespace Telsatra.AgiliProve.ALM.API.Models
{
    public class ResourceTreeItems : IResourceTreeItems, IDataModel
    {
        public int Id { get; set; }

        public int ParentId { get; set; }

        public List<IResourceFolderItem> ResourceFolderItems { get; set; }

        public List<IResourceItem> ResourceItems { get; set; }

        public ResourceTreeItems()
        {
            ResourceFolderItems = new List<IResourceFolderItem>();
            ResourceItems = new List<IResourceItem>();
        }
    }
}
