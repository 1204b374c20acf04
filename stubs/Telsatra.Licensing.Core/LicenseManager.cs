// Stand-in for the licence library (Telsatra.Licensing.Core), which can't be had here.
// It verifies no licence file, so it never finds a valid licence: every licence file it is
// shown is listed as ignored, no seat can be taken and no entitlement is granted.
using System;
using System.Collections.Generic;
using System.IO;
using Telsatra.Licensing.Core.Models;

namespace Telsatra.Licensing.Core
{
    public class LicenseManager
    {
        public LicenseManager(Stream publicKey) { }

        public List<License> UsedLicenses { get; } = new List<License>();

        public List<License> IgnoredLicenses { get; } = new List<License>();

        public void LoadLicenseFiles(string folder, string extension)
        {
            foreach (var file in Directory.GetFiles(folder, "*." + extension))
            {
                IgnoredLicenses.Add(new License { FileName = file, Ignore = true, IgnoreReason = "The licence could not be verified" });
            }
        }

        public int GetFreeLicenseCount(string entitlementName) => 0;

        public (string licId, bool firstUse, bool tooManyUsers) TakeLicense(string entitlementName, string externalRef, object addlData)
            => (null, false, true);

        public void ReturnLicense(string entitlementName, string licId) { }

        public (string, object) GetLicenseAddlDataByExternalRef(string entitlementName, string externalRef)
            => throw new KeyNotFoundException("No licence is held for " + externalRef);

        public void UpdateLicenseAddlData(string entitlementName, string licId, object addlData)
            => throw new KeyNotFoundException("No licence " + licId);

        public List<(string licId, string isUser, object addlData)> GetUsedLicenseInfo(string entitlementName)
            => new List<(string licId, string isUser, object addlData)>();

        public (bool isValid, bool isWarning, string message) CheckGeneralEntitlement(string entitlementName)
            => (false, false, "No valid licence");
    }

    public class HostIdExtractor
    {
        /// <summary>The identifiers of this machine: its name.</summary>
        public List<HostIdentifier> ExtractIdentifiers(bool all)
            => new List<HostIdentifier> { new HostIdentifier { Type = HostIdentifierType.MachineInfo, Name = "MachineName", Value = Environment.MachineName, Valid = true } };
    }
}
