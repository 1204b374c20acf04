// Stand-in for the licence library's models (Telsatra.Licensing.Core.Models): the fields
// that the licensing service reads from a licence file.
using System;
using System.Collections.Generic;

namespace Telsatra.Licensing.Core.Models
{
    public enum HostIdentifierType { MachineInfo, NetworkInterface, DriveInfo, NOP }

    public enum LicenseEnvironment { Production, Test, Development }

    public class HostIdentifier
    {
        public HostIdentifierType Type { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        public bool Valid { get; set; }
    }

    public class Entitlement
    {
        public string Name { get; set; }
        public string ExpirationDate { get; set; }
        public string WarningDate { get; set; }
        public string ExtraInfo { get; set; }
        public int TotalCount { get; set; }
        public int WarnCount { get; set; }
        public string Quantity { get; set; }
    }

    public class License
    {
        public string FileName { get; set; }
        public bool Ignore { get; set; }
        public string IgnoreReason { get; set; }
        public DateTime LicenseDate { get; set; }
        public string CustomerName { get; set; }
        public string LicenseVersion { get; set; }
        public LicenseEnvironment Environment { get; set; }
        public List<HostIdentifier> HostIdentifiers { get; } = new List<HostIdentifier>();
        public List<Entitlement> GeneralEntitlements { get; } = new List<Entitlement>();
        public List<Entitlement> CountedEntitlements { get; } = new List<Entitlement>();
        public List<Entitlement> QuantityEntitlements { get; } = new List<Entitlement>();
    }
}
