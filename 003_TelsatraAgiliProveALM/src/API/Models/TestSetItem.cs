/*
 * Flat data model for one test set: id, name, parent id and path. ToString joins them as
 * Name<<Id>>::ParentId::Path.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Newtonsoft.Json;

namespace Telsatra.AgiliProve.ALM.API.Models
{
    public class TestSetItem : ITestSetItem, IDataModel
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public int ParentId { get; set; }

        public string Path { get; set; }

        public override string ToString()
        {
            return $"{Name}<<{Id}>>::{ParentId}::{Path}";
        }
    }
}
