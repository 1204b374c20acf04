/*
 * A field definition with name, user label, OtaFieldType and a list of option strings.
 */
using System.Collections.Generic;

namespace Telsatra.AgiliProve.ALM.API.Interfaces
{
    public interface IOtaField
    {
        string FieldName { get; set; }
        string UserLabel { get; set; }
        OtaFieldType FieldType { get; set; }
        List<string> Options { get; set; }
    }
}
