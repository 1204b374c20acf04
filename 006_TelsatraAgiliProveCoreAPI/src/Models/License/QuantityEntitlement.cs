/*
 * Entitlement with a name, expiration date and extra info. Its Quantity is kept as a string, not a
 * number.
 */
using Telsatra.AgiliProve.Core.API.Enums;

namespace Telsatra.AgiliProve.Core.API.Models.License
{
    public class QuantityEntitlement
    {
        public string Name { get; set; }        
        public string ExpirationDate { get; set; }
        public string Quantity { get; set; }
        public string ExtraInfo { get; set; }
    }
}
