/*
 * Describes one Excel import: the entity type being imported, how the selection was made, column
 * labels for base, coverage, TRC and sub-entity fields, an optional attachment column, and the
 * entities and attachments themselves. Enum values serialise as names, with the type defaulting to
 * Requirement and the selection to Sheet.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;

namespace Telsatra.AgiliProve.ALM.API.Models.ExcelAddin
{
    public class ImportData
    {
        [JsonConverter(typeof(StringEnumConverter))] public ImportType Type { get; set; } = ImportType.Requirement;
        [JsonConverter(typeof(StringEnumConverter))] public SelectionType SelectionType { get; set; } = SelectionType.Sheet;
        public bool FixListCase { get; set; } = true;
        public string DataHash { get; set; }
        public List<FieldLabel> BaseFieldLabels = new List<FieldLabel>();
        public List<FieldLabel> CoverageFieldLabels = new List<FieldLabel>();
        public List<FieldLabel> TRCFieldLabels = new List<FieldLabel>();
        public List<FieldLabel> SubEntityFieldLabels = new List<FieldLabel>();
        public FieldLabel AttachmentLabel = null;
        public List<ExcelBaseEntity> Items = new List<ExcelBaseEntity>();
        public List<ExcelAttachment> Attachments = new List<ExcelAttachment>();
    }
}
