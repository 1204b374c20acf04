/*
 * Converts one ALM field value, received as a dynamic COM object, into text whose shape depends on
 * the field's schema type. Times and dates are re-parsed and written in fixed invariant formats.
 * Single references and cycles become "[ID] text", while release and cycle lists become "[ID]Name"
 * items joined by semicolons. Any other type uses the object's own text.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.Analyzer.Log;
using Mercury.TD.Client.Ota.QC9;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmHelperCOM : IAlmHelper, IDisposable
    {

        public string GetFieldStringRepresentation(dynamic fld, IALMSchemaField almSchemaField)
        {
            _logger.Trace($"GetFieldStringRepresentation::fld(fld-dynamic)  almSchemaField({almSchemaField.LogParam()})");

            string strVal;
            // A null value yields an empty string before the field type is consulted.
            if (fld == null)
                strVal = "";
            else
            {
                // The branch follows the schema's declared type, not the runtime shape of fld. The
                // casts and parses in the typed branches are outside any try, so their exceptions
                // reach the caller.
                switch (almSchemaField.ALMType)
                {
                    case Mercury.TD.Client.Ota.QC9.Constants.TDFIELD_TYPE.TDTYPE_TIME:
                        // DateTime.Parse reads the COM text with the current thread culture. Only
                        // the output format is culture-independent, for example
                        // "2024-01-31T14:07:09".
                        var dateTime = DateTime.Parse(fld.ToString());
                        strVal = dateTime.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                        break;
                    case Mercury.TD.Client.Ota.QC9.Constants.TDFIELD_TYPE.TDTYPE_DATE:
                        var date = DateTime.Parse(fld.ToString());
                        // This format keeps only the calendar date, so any time of day in the
                        // value is dropped.
                        strVal = date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                        break;
                    case Mercury.TD.Client.Ota.QC9.Constants.TDFIELD_TYPE.TDTYPE_DATETIME:
                        var dateTimeTm = DateTime.Parse(fld.ToString());
                        strVal = dateTimeTm.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                        break;
                    case Mercury.TD.Client.Ota.QC9.Constants.TDFIELD_TYPE.TDTYPE_REFERENCE:
                        // The value is written as "[ID] text" with a space. For ID 42 and text
                        // "Login" the result is "[42] Login".
                        var fldVal = $"[{fld.ID.ToString()}] {fld.ToString()}";
                        strVal = fldVal;
                        break;
                    case Mercury.TD.Client.Ota.QC9.Constants.TDFIELD_TYPE.TDTYPE_RELEASECYCLE:
                        List releases = (List)fld;
                        var sep = "";
                        var sb = new StringBuilder();
                        // COM lists are 1-based, hence the loop from 1 to Count inclusive.
                        // Releases 3 "A" and 7 "B" give "[3]A;[7]B" with no space after the
                        // bracket. An empty list gives "".
                        for (var i = 1; i <= releases.Count; i++)
                        {
                            // Casting through dynamic lets the runtime binder convert the COM
                            // element to the Release interface.
                            var curR = (global::Mercury.TD.Client.Ota.QC9.Release)(dynamic)releases[i];
                            sb.Append($"{sep}[{curR.ID.ToString()}]{curR.Name}");
                            sep = ";";
                        }
                        strVal = sb.ToString();
                        break;
                    case Mercury.TD.Client.Ota.QC9.Constants.TDFIELD_TYPE.TDTYPE_CYCLE:
                        var fldValCc = $"[{fld.ID.ToString()}] {fld.ToString()}";
                        strVal = fldValCc;
                        break;
                    case Mercury.TD.Client.Ota.QC9.Constants.TDFIELD_TYPE.TDTYPE_CYCLECYCLEFOLDER:
                        List cycles = (List)fld;
                        var sepC = "";
                        var sbC = new StringBuilder();
                        for (var i = 1; i <= cycles.Count; i++)
                        {
                            // Mirrors the release loop: the separator is empty for the first item,
                            // so no leading semicolon appears.
                            var curR = (global::Mercury.TD.Client.Ota.QC9.Cycle)(dynamic)cycles[i];
                            sbC.Append($"{sepC}[{curR.ID.ToString()}]{curR.Name}");
                            sepC = ";";
                        }
                        strVal = sbC.ToString();
                        break;
                    // Any other type, user fields (their login name) among them, falls back to the
                    // COM object's own text. A failure is logged with the field name and gives an
                    // empty string.
                    default:
                        try
                        {
                            strVal = fld.ToString();
                        }
                        catch (Exception ex)
                        {
                            _logger.Error($"Error Getting Value {almSchemaField.ALMFldName}", ex);
                            strVal = "";
                        }
                        break;

                }
            }

            return strVal;

        }
    }
}
