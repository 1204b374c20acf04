/*
 * Reads field values from OTA requirements, tests, design steps, runs, steps and bugs, and turns
 * them into strings through the shared ALM helper. A schema field is found by its ALM field name
 * and, failing that, by its user label. The ALM field name then indexes the entity. It also builds
 * a slash-separated path from the rich-content image attachments of an entity.
 */
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using Mercury.TD.Client.Ota.QC9;
using Microsoft.Win32;


using Telsatra.CoreReporting.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Ruleset.Reports;
using System.Web;
using Telsatra.AgiliProve.Core.API.Extensions;


namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports
{
    partial class RequirementReport2OtaExtension : IDataExtension
    {
        private string GetFieldValue(IALMSchemaField schemaField, Req otaReq)
        {

            // The entity's indexer is keyed by the ALM field name, not the label. The raw dynamic
            // value goes unconverted to the helper, which formats it according to the schema
            // field. Each overload below follows the same steps for its own entity type.
            dynamic val = otaReq[schemaField.ALMFldName];
            return almSystemEntitySupport.ALMSystemSupport.AlmHelper.GetFieldStringRepresentation(val, schemaField);
        }


        private string GetFieldValue(IALMSchemaField schemaField, Test otaTest)
        {
            dynamic val = otaTest[schemaField.ALMFldName];
            return almSystemEntitySupport.ALMSystemSupport.AlmHelper.GetFieldStringRepresentation(val, schemaField);
        }

        private string GetFieldValue(IALMSchemaField schemaField, DesignStep otaDesStep)
        {
            dynamic val = otaDesStep[schemaField.ALMFldName];
            return almSystemEntitySupport.ALMSystemSupport.AlmHelper.GetFieldStringRepresentation(val, schemaField);
        }

        private string GetFieldValue(IALMSchemaField schemaField, Run otaRun)
        {
            dynamic val = otaRun[schemaField.ALMFldName];
            return almSystemEntitySupport.ALMSystemSupport.AlmHelper.GetFieldStringRepresentation(val, schemaField);
        }

        private string GetFieldValue(IALMSchemaField schemaField, Step otaStep)
        {
            dynamic val = otaStep[schemaField.ALMFldName];
            return almSystemEntitySupport.ALMSystemSupport.AlmHelper.GetFieldStringRepresentation(val, schemaField);
        }


        private string GetFieldValue(IALMSchemaField schemaField, Bug otaBug)
        {
            dynamic val = otaBug[schemaField.ALMFldName];
            return almSystemEntitySupport.ALMSystemSupport.AlmHelper.GetFieldStringRepresentation(val, schemaField);
        }

        /// <summary>
        /// Both passes compare case-insensitively, and the name pass always wins. For example,
        /// "Priority" resolves by label only if no field has that ALM name. Null comes back when
        /// neither pass matches.
        /// </summary>
        private IALMSchemaField GetSchemaField(List<IALMSchemaField> schemaFields, string fldName)
        {
            IALMSchemaField schemaField = null;
            schemaField = schemaFields.FirstOrDefault(o => o.ALMFldName.Equals(fldName, StringComparison.InvariantCultureIgnoreCase));
            if (schemaField != null)
            {
                return schemaField;
            }
            else
            {
                schemaField = schemaFields.FirstOrDefault(o => o.ALMUserLabel.Equals(fldName, StringComparison.InvariantCultureIgnoreCase));
                return schemaField;
            }
        }


        private string GetAttachPath(AttachmentFactory otaAttachments, string addString = "")
        {
            string attachPath = "";

            List otaAttachmentList = otaAttachments.NewList("[force_refresh]");

            // The OTA list is read from index 1 through Count inclusive.
            for (int attIdx = 1; attIdx <= otaAttachmentList.Count; attIdx++)
            {
                dynamic otaAttachment = otaAttachmentList[attIdx];

                if (((Attachment)otaAttachment).Name.Contains("RichContentImage", StringComparison.OrdinalIgnoreCase))
                {
                    // Load takes attachPath by reference. With several matching attachments, the
                    // value left after the last Load is the one kept.
                    otaAttachment.Load(true, ref attachPath);
                }
            }

            // With no match the empty string is returned unchanged. Otherwise, on Windows,
            // "C:\tmp\a" with addString "x" becomes "/C:/tmp/a/x".
            if (attachPath.Length > 0)
            {
                attachPath = "/" + attachPath.Replace(Path.DirectorySeparatorChar, '/') + "/" + addString;
            }

            return attachPath;
        }
    }


}
