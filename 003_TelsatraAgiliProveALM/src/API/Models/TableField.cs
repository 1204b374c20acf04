/*
 * Names a field and gives it an integer column width.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.Data.COM;

namespace Telsatra.AgiliProve.ALM.API.Models
{
    public class TableField
    {
        public string FldName { get; set; }

        public int ColWidth { get; set; }
    }
}
