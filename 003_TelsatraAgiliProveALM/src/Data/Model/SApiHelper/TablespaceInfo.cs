/*
 * Read-only description of a tablespace: its name, whether it is temporary, and its free space,
 * which is kept as a string rather than a number and fixed at construction.
 */
using Telsatra.AgiliProve.ALM.Data.Interfaces.SApiHelper;

namespace Telsatra.AgiliProve.ALM.Data.Model.SApiHelper
{
    public class TablespaceInfo : ITablespaceInfo
    {
        public string Name { get; private set; }
        public bool IsTemp { get; private set; }
        public string FreeSpace { get; private set; }

        public TablespaceInfo(string name, bool isTemp, string freeSpace)
        {
            this.Name = name;
            this.IsTemp = isTemp;
            this.FreeSpace = freeSpace;
        }
    }
}
