using System.Collections.Generic;

namespace Telsatra.AgiliProve.ALM.Data.Model.Sql
{
    /// <summary>
    /// The result of a SQL query: the column names and one row of string values per record, in
    /// column order.
    /// </summary>
    public class AlmSqlRecordset
    {
        public List<string> FieldNames { get; set; } = new List<string>();
        public List<AlmSqlRow> Rows { get; set; } = new List<AlmSqlRow>();
    }

    public class AlmSqlRow
    {
        public List<string> Values { get; set; } = new List<string>();
    }
}
