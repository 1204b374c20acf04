/*
 * Turns a bug's or requirement's field into text and looks up schema field definitions by name.
 * Both value getters read the raw value from the OTA object by the field's ALM name, then pass it
 * with the field to the shared ALM helper for formatting.
 */
using Mercury.TD.Client.Ota.QC9;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports
{
    internal partial class TestPlanReport2Helper
    {
        private string GetFieldValue(IALMSchemaField schemaField, Bug otaBug)
        {
            return _TRO.almTestSystemEntitySupport.ALMSystemSupport.AlmHelper.GetFieldStringRepresentation(otaBug[schemaField.ALMFldName],
                                                                                      schemaField);
        }

        private string GetFieldValue(IALMSchemaField schemaField, Req otaReq)
        {
            return _TRO.almTestSystemEntitySupport.ALMSystemSupport.AlmHelper.GetFieldStringRepresentation(otaReq[schemaField.ALMFldName],
                                                                                      schemaField);
        }

        /// <summary>
        /// Tries the ALM field name first, ignoring case and culture, and only then the user label.
        /// A field whose name equals the text wins over another whose label does. Returns null when
        /// neither matches.
        /// </summary>
        private IALMSchemaField GetSchemaField(List<IALMSchemaField> schemaFields, string fldName)
        {
            IALMSchemaField curField = null;

            curField = schemaFields.FirstOrDefault(o => o.ALMFldName.Equals(fldName, System.StringComparison.InvariantCultureIgnoreCase));

            if (curField != null)
                return curField;

            curField = schemaFields.FirstOrDefault(o => o.ALMUserLabel.Equals(fldName, System.StringComparison.InvariantCultureIgnoreCase));

            return curField;
        }
    }
}
