/*
 * Flat data model for one component: id, name, type id, parent id and path. ToString joins them as
 * Name<<Id>>::TypeId::ParentId::Path, for example Pump<<12>>::T1::4::Root.
 */
using Newtonsoft.Json;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces;

namespace Telsatra.AgiliProve.ALM.API.Models
{
    public class ComponentItem : IComponentItem, IDataModel
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string TypeId { get; set; }

        public int ParentId { get; set; }

        public string Path { get; set; }

        public override string ToString()
        {
            return $"{Name}<<{Id}>>::{TypeId}::{ParentId}::{Path}";
        }
    }
}
