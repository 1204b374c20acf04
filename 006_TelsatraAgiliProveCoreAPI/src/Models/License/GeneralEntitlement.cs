/*
 * License entitlement with a name, expiration and warning dates kept as strings, and extra info,
 * but no counts.
 */
using Telsatra.AgiliProve.Core.API.Enums;

namespace Telsatra.AgiliProve.Core.API.Models.License
{
    public class GeneralEntitlement
    {
        public string Name { get; set; }
        public string ExpirationDate { get; set; }
        public string WarningDate { get; set; }
        public string ExtraInfo { get; set; }
    }
}
