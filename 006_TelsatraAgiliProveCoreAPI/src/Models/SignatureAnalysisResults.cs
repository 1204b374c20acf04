/*
 * Results from checking signatures: records checked, legacy and end-run signature counts, whether
 * the scan completed, and two lists of error strings.
 */
using System.Collections.Generic;

namespace Telsatra.AgiliProve.Core.API.Models
{
    public class SignatureAnalysisResults
    {
        public int RecordsChecked { get; set; }
        public int LegacySignatures { get; set; }
        public int EndRunSignatures { get; set; }
        public bool CompleteScan { get; set; }

        public List<string> HashSignatureErrors { get; set; } = new List<string>();
        public List<string> SigHashSignatureErrors { get; set; } = new List<string>();
    }
}
