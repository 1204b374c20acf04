/*
 * Groups test lab folder entries and test set entries under one id and parent id. The constructor
 * creates both lists empty, so they are non-null unless reassigned.
 */
using Newtonsoft.Json;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces;
using System.Collections.Generic;
using Telsatra.AgiliProve.Core.API.Converters;

namespace Telsatra.AgiliProve.ALM.API.Models
{
    public class TestSetTreeItems : ITestSetTreeItems, IDataModel
    {
        public int Id { get; set; }

        public int ParentId { get; set; }

        public List<ITestLabFolderItem> TestLabFolderItems { get; set; }


        public List<ITestSetItem> TestSetItems { get; set; }

        public TestSetTreeItems()
        {
            TestLabFolderItems = new List<ITestLabFolderItem>();
            TestSetItems = new List<ITestSetItem>();
        }
    }
}
