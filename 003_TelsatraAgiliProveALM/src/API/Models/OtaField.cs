/*
 * Describes one field by name, user label, type and option list. Defaults are empty strings, the
 * Text type and an empty list.
 */
using System.Collections.Generic;
using Telsatra.AgiliProve.ALM.API.Interfaces;

namespace Telsatra.AgiliProve.ALM.API.Models
{
    public class OtaField : IOtaField
    {
        public string FieldName { get; set; } = "";

        public string UserLabel { get; set; } = "";

        public OtaFieldType FieldType { get; set; } = OtaFieldType.Text;

        public List<string> Options { get; set; } = new List<string>();
    }
}
