/*
 * Groups release folder entries and release entries under one id and parent id. The constructor
 * creates both lists empty, so they are non-null unless a caller reassigns them.
 */
using Newtonsoft.Json;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces;
using System.Collections.Generic;
using Telsatra.AgiliProve.Core.API.Converters;

namespace Telsatra.AgiliProve.ALM.API.Models
{
    public class ReleaseTreeItems : IReleaseTreeItems, IDataModel
    {
        public int Id { get; set; }

        public int ParentId { get; set; }

        public List<IReleaseFolderItem> ReleaseFolderItems { get; set; }

        public List<IReleaseItem> ReleaseItems { get; set; }

        public ReleaseTreeItems()
        {
            ReleaseFolderItems = new List<IReleaseFolderItem>();
            ReleaseItems = new List<IReleaseItem>();
        }
    }
}
