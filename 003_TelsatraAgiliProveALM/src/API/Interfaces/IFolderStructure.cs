/*
 * A named folder structure whose tree hangs from ParentFolder.
 */
using Telsatra.AgiliProve.Core.API.Interfaces;
namespace Telsatra.AgiliProve.ALM.API.Interfaces
{
    public interface IFolderStructure : IFolderStructureSimple
    {
        IFolderItem ParentFolder { get; set; }
    }
}
