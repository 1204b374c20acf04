/*
 * License entitlement with a name, expiration and warning dates held as unparsed strings, extra
 * info, and two integer counts.
 */
using Telsatra.AgiliProve.Core.API.Enums;

namespace Telsatra.AgiliProve.Core.API.Models.License
{
    public class CountedEntitlement
    {
        public string Name { get; set; }
        public string ExpirationDate { get; set; }
        public string WarningDate { get; set; }
        public string ExtraInfo { get; set; }
        public int TotalCount { get; set; }
        public int WarnCount { get; set; }
    }
}
