using System.Collections.Generic;

namespace Telsatra.AgiliProve.Core.API.Models.Ruleset
{
    /// <summary>
    /// The risk settings (JSON): labels of the user and calculated risk fields, the values each
    /// user field takes, and the calculations keyed "value1,value2" (Calc1 from User1 and User2,
    /// Calc2 from Calc1 and User3); RiskCommentsReqd is keyed the same as Calc2Calcs.
    /// </summary>
    public class RiskConfig
    {
        public Dictionary<string, string> Labels { get; set; } = new Dictionary<string, string>();
        public List<string> User1Values { get; set; } = new List<string>();
        public List<string> User2Values { get; set; } = new List<string>();
        public List<string> User3Values { get; set; } = new List<string>();
        public string User1ValueComments { get; set; }
        public string User2ValueComments { get; set; }
        public string User3ValueComments { get; set; }
        public List<string> Calc2Values { get; set; } = new List<string>();
        public Dictionary<string, string> Calc1Calcs { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> Calc2Calcs { get; set; } = new Dictionary<string, string>();
        public string RiskCommentsFld { get; set; }
        public Dictionary<string, bool> RiskCommentsReqd { get; set; } = new Dictionary<string, bool>();
    }
}
