/*
 * Flat model of one release: id, name, parent id and path, plus its cycle items. The constructor
 * starts the cycle list empty, and ToString prints Name<<Id>>::ParentId::Path without the cycles.
 */
using Newtonsoft.Json;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces;
using System.Collections.Generic;
using Telsatra.AgiliProve.Core.API.Converters;

namespace Telsatra.AgiliProve.ALM.API.Models
{
    public class ReleaseItem : IReleaseItem, IDataModel
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public int ParentId { get; set; }

        public string Path { get; set; }

        public List<ICycleItem> CycleItems { get; set; }
        public ReleaseItem()
        {
            CycleItems = new List<ICycleItem>();
        }

        public override string ToString()
        {
            return $"{Name}<<{Id}>>::{ParentId}::{Path}";
        }
    }
}
