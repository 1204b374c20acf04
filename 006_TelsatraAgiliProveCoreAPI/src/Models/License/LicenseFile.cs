/*
 * Describes one license file: its name, whether it is ignored and the reason given, version,
 * customer, environment and license date, plus lists of host identifiers and three kinds of
 * entitlement.
 */
using Telsatra.AgiliProve.Core.API.Enums;
using System;
using System.Collections.Generic;

namespace Telsatra.AgiliProve.Core.API.Models.License
{
    public class LicenseFile
    {

        public string FileName { get; set; }
        public bool Ignore { get; set; }
        public string IgnoreReason { get; set; }
        public string Version { get; set; }
        public string CustomerName { get; set; }
        public string Environment { get; set; }
        /// <summary>
        /// A real DateTime, unlike the entitlement dates, which are strings.
        /// </summary>
        public DateTime LicenseDate { get; set; }

        /// <summary>
        /// All four lists start empty, so callers can add to them or iterate them without null
        /// checks unless a list is replaced with null.
        /// </summary>
        public List<HostIdentifier> HostIdentifiers { get; set; } = new List<HostIdentifier>();
        public List<GeneralEntitlement> GeneralEntitlements { get; set; } = new List<GeneralEntitlement>();
        public List<CountedEntitlement> CountedEntitlements { get; set; } = new List<CountedEntitlement>();
        public List<QuantityEntitlement> QuantityEntitlements { get; set; } = new List<QuantityEntitlement>();

    }
}
