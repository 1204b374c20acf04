/*
 * Reads the audit history of one entity and turns it into lifecycle items for approval status
 * changes and rejection reasons. GetAlmLifecycleItems builds one SQL query over the audit log
 * joined to its property rows, with every quoted value passed through EscapeSqlLiteral. It runs
 * the query on the shared OTA connection's command and walks the recordset once, building an item
 * from each kept row.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO.Compression;
using System.Drawing.Imaging;
using Telsatra.AgiliProve.Core.API;
using Telsatra.AgiliProve.Core.Ruleset;
using Telsatra.AgiliProve.Core.API.Models;
using Drawing = System.Drawing;
using static System.Windows.Forms.VisualStyles.VisualStyleElement;
using Telsatra.Analyzer.Log;
using log4net;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmHelperCOM : IAlmHelper, IDisposable
    {
        public List<Core.API.Interfaces.Models.IEntityLifecycleItem> GetAlmLifecycleItems(string entType,
            string entityId, string approvalStatusColumnName, string rejReasonColumnName)
        {
            _logger.Trace("GetAlmLifecycleItems::entType(" + entType.LogParam() + ")" +
                          "  entityId(" + entityId.LogParam() + ")" +
                          "  approvalStatusColumnName(" + approvalStatusColumnName.LogParam() + ")" +
                          "  rejReasonColumnName(" + rejReasonColumnName.LogParam() + ")");

            List<Core.API.Interfaces.Models.IEntityLifecycleItem> retData = new List<Core.API.Interfaces.Models.IEntityLifecycleItem>();

            // Query Audit_Log
            Mercury.TD.Client.Ota.QC9.Command cmd = otaTDConn.Command;
            // Entity type and id are fixed by the WHERE clause, so the ORDER BY effectively sorts
            // rows by AU_ACTION_ID alone.
            cmd.CommandText =
              @"SELECT AU_TIME, AU_ACTION_ID, AU_USER, " +
              @"AU_ACTION, AU_ENTITY_TYPE, AU_ENTITY_ID, " +
              @"AP_FIELD_NAME, AP_OLD_VALUE, AP_OLD_LONG_VALUE, " +
              @"AP_NEW_VALUE, AP_NEW_LONG_VALUE, AU_DESCRIPTION " +
              @"FROM Audit_Log left join Audit_Properties " +
              @"on Audit_Log.AU_ACTION_ID = Audit_Properties.AP_ACTION_ID " +
              @"WHERE Audit_Log.AU_ENTITY_TYPE = '" + EscapeSqlLiteral(GetAlmEntityTypeTableName(entType)) + @"' " +
              @"and Audit_Log.AU_ENTITY_ID = '" + EscapeSqlLiteral(entityId) + @"' " +
              @"and (Audit_Properties.AP_FIELD_NAME = '" + EscapeSqlLiteral(approvalStatusColumnName) + @"' " +
              (!string.IsNullOrEmpty(rejReasonColumnName)
                  ? "or Audit_Properties.AP_FIELD_NAME = '" + EscapeSqlLiteral(rejReasonColumnName) + "') "
                  : ") ") +
              @"ORDER BY AU_ENTITY_TYPE, AU_ENTITY_ID, AU_ACTION_ID";

            Mercury.TD.Client.Ota.QC9.Recordset recordSets = cmd.Execute();
            while (!recordSets.EOR)
            {
                Telsatra.AgiliProve.Core.API.Models.EntityLifecycleItem tmp = new Telsatra.AgiliProve.Core.API.Models.EntityLifecycleItem();

                string xferstr = recordSets.FieldValue["AU_TIME"].ToString();
                // A null format provider means the current culture parses the time, and a value
                // without an offset is read as local time.
                tmp.Date = DateTime.Parse(xferstr, null, System.Globalization.DateTimeStyles.AssumeLocal);
                string tmpAP_FIELD_NAME = recordSets.FieldValue["AP_FIELD_NAME"].ToString();
                // This is an ordinal, case-sensitive match. Any row whose field name differs,
                // including by case, is handled as a rejection reason.
                if (tmpAP_FIELD_NAME.Equals(approvalStatusColumnName))
                {
                    tmp.Type = "Status Change";
                    string tmpAP_OLD_VALUE = GetFieldStringRepresentation(recordSets.FieldValue[@"AP_OLD_VALUE"]);
                    string tmpAP_NEW_VALUE = GetFieldStringRepresentation(recordSets.FieldValue[@"AP_NEW_VALUE"]);
                    // For example, old value Draft and new value Approved give the description
                    // From "Draft" To "Approved".
                    tmp.Description = "From \"" + tmpAP_OLD_VALUE + "\" To \"" + tmpAP_NEW_VALUE + "\"";
                }
                else
                {
                    tmp.Type = "Rejection Reason";
                    string tmpAP_NEW_LONG_VALUE =
                        GetFieldStringRepresentation(recordSets.FieldValue[@"AP_NEW_LONG_VALUE"]);
                    if (tmpAP_NEW_LONG_VALUE.Length <= 0)
                    {
                        // The cursor must advance before the continue statement, or the loop would
                        // read the same row forever.
                        recordSets.Next();
                        continue;
                    }

                    tmp.Description = tmpAP_NEW_LONG_VALUE ?? "";
                }

                tmp.User = recordSets.FieldValue[@"AU_USER"].ToString();


                retData.Add(tmp);

                recordSets.Next();
            }

            return retData;
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside its SQL literal, so O'Neil becomes
        /// O''Neil. A null input gives null, and concatenating null adds an empty string to the
        /// query.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
