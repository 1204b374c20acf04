/*
 * Carries the host, ALM session, domain, project and user for a logon, together with the license
 * id and two warning flags, one for expiry and one for count.
 */
namespace Telsatra.AgiliProve.ALM.API.Models.License
{
    public class AgiliProveLogonLicense
    {
        public string HostName { get; set; }
        public string AlmProjecteSessionId { get; set; }
        public string AlmDomain { get; set; }
        public string AlmProject { get; set; }
        public string AlmUserId { get; set; }
        public string LicenseId { get; set; }
        public bool WarnExpire { get; set; }
        public bool WarnCount { get; set; }
    }
}
