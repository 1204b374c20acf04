/*
 * Creates a folder structure beneath the given ALM parent id for an entity type.
 */
namespace Telsatra.AgiliProve.ALM.API.Interfaces
{
    public interface IFolderStructureSupport
    {
        void CreateFolderStructure(IFolderStructure folderStructure, int almParentId, string entityType);
    }
}
