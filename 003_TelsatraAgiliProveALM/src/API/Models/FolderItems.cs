using System.Collections.Generic;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces;

namespace Telsatra.AgiliProve.ALM.API.Models
{
    /// <summary>
    /// Folders of the module trees and the cycles of a release: id, parent id, name and path.
    /// </summary>
    public class TestFolderItem : ITestFolderItem, IDataModel
    {
        public int Id { get; set; }
        public int ParentId { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
    }

    public class TestLabFolderItem : ITestLabFolderItem, IDataModel
    {
        public int Id { get; set; }
        public int ParentId { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
    }

    public class ResourceFolderItem : IResourceFolderItem, IDataModel
    {
        public int Id { get; set; }
        public int ParentId { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
    }

    public class ReleaseFolderItem : IReleaseFolderItem, IDataModel
    {
        public int Id { get; set; }
        public int ParentId { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
    }

    public class ComponentFolderItem : IComponentFolderItem, IDataModel
    {
        public int Id { get; set; }
        public int ParentId { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
    }

    public class CycleItem : ICycleItem, IDataModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int ParentId { get; set; }
        public string Path { get; set; }
    }

    /// <summary>
    /// A group and the names of its users.
    /// </summary>
    public class GroupUsers : IGroupUsers, IDataModel
    {
        public string Name { get; set; }
        public List<string> Users { get; set; } = new List<string>();
    }
}
