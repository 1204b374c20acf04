using System.Collections.Generic;

namespace Telsatra.AgiliProve.Core.API.Models.Ruleset
{
    /// <summary>
    /// The test plan report settings (JSON): header and footer lines and the additional fields
    /// of each entity written. A key missing from the JSON leaves an empty list.
    /// </summary>
    public class TestReportConfig
    {
        public List<string> HeaderLines { get; set; } = new List<string>();
        public List<string> FooterLines { get; set; } = new List<string>();
        public List<string> ReqAddlFields { get; set; } = new List<string>();
        public List<string> TestAddlFields { get; set; } = new List<string>();
        public List<string> TestStepAddlFields { get; set; } = new List<string>();
        public List<string> RunAddlFields { get; set; } = new List<string>();
        public List<string> RunStepAddlFields { get; set; } = new List<string>();
        public List<string> DefectAddlFields { get; set; } = new List<string>();
    }
}
