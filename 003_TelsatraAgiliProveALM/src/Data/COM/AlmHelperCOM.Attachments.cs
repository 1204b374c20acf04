/*
 * Reads attachment details for ALM entities over the OTA COM connection. AddEntityAttachments
 * queries the cross-reference and repository tables and copies each file's name, size, description
 * and hash onto the entity. GetAttachmentList renders an attachment factory's files as text lines.
 * GetFieldStringRepresentation converts a field value to text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using Mercury.TD.Client.Ota.QC9;
using Telsatra.Analyzer.Log;

using Telsatra.AgiliProve.Core.API.Interfaces.DAL;


using Telsatra.AgiliProve.Core.API;




namespace Telsatra.AgiliProve.ALM.Data.COM
{
    /// <summary>
    /// Main APIs for ALM Data layer.
    /// This connector is based on .Net COM connection method.
    /// </summary>
    public partial class AlmHelperCOM : IAlmHelper, IDisposable
    {
        internal void AddEntityAttachments(ISignatureEntity entity, TDConnection otaTDConn, string entityType, string id)
        {
            _logger.Trace($"AddEntityAttachments::entity({entity.LogParam()})  otaTDConn({otaTDConn.LogParam()})  entityType({entityType.LogParam()})  id({id.LogParam()})");

            long numericId;
            // A non-numeric id such as "12a" returns at once and leaves the entity unchanged.
            if (!long.TryParse(id, out numericId))
                return;

            Command cmd = otaTDConn.Command;
            // Joins the entity's cross-reference rows to their logical and physical file records,
            // keeping only files under the attach folder, so each row describes one attachment.
            cmd.CommandText = $"SELECT CR_DESCRIPTION, CR_REFERENCE, SRLF_SIZE, SRPF_HASHCODE FROM CROS_REF, SMART_REPOSITORY_LOGICAL_FILE SRLF, SMART_REPOSITORY_PHYSICAL_FILE SRPF WHERE CR_ENTITY = '{GetAlmEntityTypeTableName(entityType)}' AND CR_KEY_1 = {id} "
                + "AND SRLF.SRLF_NAME = CR_REFERENCE AND SRLF.SRLF_PHYSICAL_ID = SRPF.SRPF_ID AND SRLF.SRLF_PARENT_PATH = '.\\attach\\'";

            Recordset rsAttachments = cmd.Execute();
            // Next at the loop's end moves the cursor; without it EOR never becomes true.
            while (!rsAttachments.EOR)
            {
                ISignatureAttachment att = entity.AddAttachment(rsAttachments.get_FieldValue("CR_REFERENCE").ToString());
                // long.Parse throws on a non-numeric size, which stops the loop with earlier
                // attachments already added to the entity.
                att.FileSizeEx = long.Parse(rsAttachments.get_FieldValue("SRLF_SIZE"));
                att.Description = rsAttachments.get_FieldValue("CR_DESCRIPTION");
                att.FileHash = rsAttachments.get_FieldValue("SRPF_HASHCODE");

                rsAttachments.Next();
            }
        }

        /// <summary>
        /// Generic method for retrieving the string of attachment list for ALM entity
        /// </summary>
        internal string GetAttachmentList(AttachmentFactory otaAttachFactory)
        {
            _logger.Trace($"GetAttachmentList::otaAttachFactory({otaAttachFactory.LogParam()})");

            List fileNames = otaAttachFactory.NewList("");
            StringBuilder sb = new StringBuilder();
            // OTA lists are indexed from 1, so the loop runs 1 through Count inclusive; an empty
            // list yields an empty string.
            for (int i = 1; i <= fileNames.Count; i++)
            {
                Attachment att = (Attachment)fileNames[i];
                sb.AppendLine(string.Format("{0} : {1} : {2}", att.FileName, att.FileSizeEx, att.LastModified.ToString()));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Return string representation of generic object field value.
        /// </summary>
        internal string GetFieldStringRepresentation(object fld)
        {
            _logger.Trace($"GetFieldStringRepresentation::fld({fld.LogParam()})");

            // A null field gives an empty string rather than throwing.
            return (fld != null ? fld.ToString() : "");
        }

    }
}
