/*
 * Builds a slash-separated path from attachments whose first indexed value contains
 * RichContentImage, loading them through the attachment factory and appending an optional suffix.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Ruleset;
using Telsatra.AgiliProve.ALM.Data;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.CoreReporting.Interfaces;
using Mercury.TD.Client.Ota.QC9;
using System;
using System.IO;
using System.Linq;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports
{
    internal partial class TestPlanReport2Helper
    {
        #region SubRuleset Getting Attachments

        private string GetAttachPath(AttachmentFactory otaAttachments, string addString = "")
        {
            string Result = "";
            // The list is indexed from 1, so the loop runs to Count inclusive; each matching Load
            // overwrites Result by reference, leaving the last match's value.
            List attachFolder = otaAttachments.NewList("[force_refresh]");
            for (int i = 1; i <= attachFolder.Count; i++)
                if (((IAttachment3)attachFolder[i])[0]
                    .Contains("RichContentImage", StringComparison.OrdinalIgnoreCase))
                {
                    ((Attachment)attachFolder[i]).Load(true, ref Result);
                }
            // With no match, Result stays empty and is returned as is; otherwise, on Windows,
            // "a\b" with addString "x.png" becomes "/a/b/x.png".
            if (Result.Length > 0) Result = @"/" + Result.Replace(Path.DirectorySeparatorChar, '/') + "/" + addString;
            return Result;
        }

        #endregion // SubRuleset Getting Attachments
    }
}
