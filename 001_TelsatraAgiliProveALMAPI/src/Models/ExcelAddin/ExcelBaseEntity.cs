/*
 * Represents one entity read from an Excel sheet: its sheet and row of origin, system id, field
 * maps, attachment files and nested sub-entities, plus lists and flags that record analysis and
 * import results. Every collection starts empty rather than null, and the import operation
 * defaults to Skip and serialises as its enum name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;

namespace Telsatra.AgiliProve.ALM.API.Models.ExcelAddin
{
    public class ExcelBaseEntity
    {
        [JsonConverter(typeof(StringEnumConverter))] public ImportOperation ImportOperation { get; set; } = ImportOperation.Skip;
        public string ExcelSheetName = "";
        public int ExcelRow = 0;
        public string SystemId = "";
        public List<string> AnalyzeInfo = new List<string>();
        public bool AnalyzeSuccess = false;
        public List<string> ImportInfo = new List<string>();
        public bool ImportSuccess = false;
        public Dictionary<string, string> Fields = new Dictionary<string, string>();
        public Dictionary<string, string> CoverageFields = new Dictionary<string, string>();
        public Dictionary<string, string> TRCFields = new Dictionary<string, string>();
        public List<string> AttachmentFiles = new List<string>();
        public List<ExcelBaseEntity> SubEntities = new List<ExcelBaseEntity>();
    }
}
