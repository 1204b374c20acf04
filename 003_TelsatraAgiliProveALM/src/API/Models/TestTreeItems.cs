/*
 * Groups test folder entries and test entries under one id and parent id. The constructor creates
 * both lists empty, so they are non-null unless reassigned.
 */
using Newtonsoft.Json;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces;
using System.Collections.Generic;
using Telsatra.AgiliProve.Core.API.Converters;

namespace Telsatra.AgiliProve.ALM.API.Models
{
    public class TestTreeItems : ITestTreeItems, IDataModel
    {
        public int Id { get; set; }

        public int ParentId { get; set; }

        public List<ITestFolderItem> TestFolderItems { get; set; }

        public List<ITestItem> TestItems { get; set; }

        public TestTreeItems()
        {
            TestFolderItems = new List<ITestFolderItem>();
            TestItems = new List<ITestItem>();
        }
    }
}
