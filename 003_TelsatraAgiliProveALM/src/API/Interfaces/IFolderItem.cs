/*
 * A node in an editable folder tree with name, description and children, plus methods to add a
 * child and remove one by name.
 */
using System.Collections.Generic;

namespace Telsatra.AgiliProve.ALM.API.Interfaces
{
    public interface IFolderItem
    {
        string Name { get; set; }
        string Description { get; set; }
        List<IFolderItem> Children { get; set; }
        IFolderItem AddChild();
        void RemoveChild(string Name);
    }
}
