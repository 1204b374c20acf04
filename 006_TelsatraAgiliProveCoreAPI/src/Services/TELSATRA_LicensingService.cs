/*
 * Wraps a single LicenseManager shared by the process. It builds that manager from an embedded
 * public key resource and loads license files from a per-machine folder. User seats are tracked
 * under the "AgiliProve.Users" entitlement, and ReloadLicenses keeps the seats taken so far by
 * taking them again on the new manager. Most methods forward to the manager. GetAllInfo and
 * GetSummary turn its state into text lines or API models.
 */
using Newtonsoft.Json;
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.Core.API.Models.License;
using Telsatra.Licensing.Core;
using Telsatra.Licensing.Core.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using log4net;
using System.Reflection;

namespace Telsatra.AgiliProve.Core.API.Services
{
    public class TELSATRA_LicensingService
    {
        static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Static and shared by every caller. A failed reload sets it to null, and the forwarding
        /// methods then fail until a reload succeeds.
        /// </summary>
        static LicenseManager _LicenseManager;

        static TELSATRA_LicensingService _TELSATRA_LicensingService = null;

        /// <summary>
        /// Loads licenses only when no manager exists yet. If loading throws, the instance is not
        /// stored, and the next GetInstance call tries again.
        /// </summary>
        private TELSATRA_LicensingService()
        {
            if (_LicenseManager == null)
            {
                ReloadLicenses();
            }
        }

        /// <summary>
        /// The first call creates the instance and every later call returns that same object.
        /// </summary>
        public static TELSATRA_LicensingService GetInstance()
        {
            if (_TELSATRA_LicensingService == null)
            {
                _TELSATRA_LicensingService = new TELSATRA_LicensingService();
            }
            return _TELSATRA_LicensingService;
        }

        /// <summary>
        /// Builds the common application data folder plus "Telsatra" and "AgiliProve", joined with
        /// the platform separator. It returns only the folder, with no file name.
        /// </summary>
        public string GetLicFilePath()
        {
            _logger.Trace($"GetLicFilePath::");
            var configFolder =
                Environment.GetFolderPath
                (
                    Environment.SpecialFolder.CommonApplicationData
                )
                + $"{Path.DirectorySeparatorChar}" +
                $"Telsatra{Path.DirectorySeparatorChar}" +
                $"AgiliProve";

            return configFolder;
        }

        /// <summary>
        /// Takes a snapshot of the seats in use, builds a fresh manager from the public key, and
        /// loads the license files. It then takes each snapshotted seat again on the new manager.
        /// On the first load there is no manager, so the snapshot stays null and nothing is taken
        /// again.
        /// </summary>
        public void ReloadLicenses()
        {
            List<(string, string, object)> usedLics = null;
            if (_LicenseManager != null)
            {
                try
                {
                    usedLics = _LicenseManager.GetUsedLicenseInfo("AgiliProve.Users");
                }
                catch
                {
                    // If reading the seats fails, an empty list is used, so the reload goes on but
                    // no seat is carried over.
                    usedLics = new List<(string, string, object)>();
                }
            }
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            // The name must match the manifest name of the embedded key. GetManifestResourceStream
            // returns null when no such resource exists.
            var resourceName = "Telsatra.AgiliProve.Core.API.Telsatra.2.0.pub.key";
            using (var stream = assembly.GetManifestResourceStream(resourceName))
            {
                // The stream is disposed when the using block ends, so the key is available to the
                // manager only during its construction.
                _LicenseManager = new LicenseManager(stream);
            }
            var licDir = GetLicFilePath();
            if (!System.IO.Directory.Exists(licDir))
            {
                // The folder is created so that loading has a directory to read even on a machine
                // with no licenses yet.
                System.IO.Directory.CreateDirectory(licDir);
            }
            try
            {
                _LicenseManager.LoadLicenseFiles(licDir, "licx");
                if (_logger.IsInfoEnabled)
                {
                    _logger.Info(string.Format("Used License File Count: {0}", _LicenseManager.UsedLicenses.Count));
                }
                if (usedLics != null)
                {
                    foreach ((string, string, object) usedLic in usedLics)
                    {
                        // The second item of each snapshot entry is passed as the external
                        // reference and the third as the additional data. The first item is not
                        // reused, and the result of TakeLicense is discarded.
                        _LicenseManager.TakeLicense("AgiliProve.Users", usedLic.Item2, usedLic.Item3);
                    }
                }
            }
            catch (Exception)
            {
                // The half-built manager is dropped before rethrowing, so no caller works with
                // partly loaded licenses.
                _LicenseManager = null;
                throw;
            }
        }

        public int GetFreeCount(string entitlementName = "AgiliProve.Users")
        {
            return _LicenseManager.GetFreeLicenseCount("AgiliProve.Users");
        }

        public (string, object) GetLicenseInfo(string entitlementName, string externalRef)
        {
            return _LicenseManager.GetLicenseAddlDataByExternalRef(entitlementName, externalRef);
        }

        public void UpdateLicenseAddlData(string entitlementName, string licId, object addlData)
        {
            _LicenseManager.UpdateLicenseAddlData(entitlementName, licId, addlData);
        }

        /// <summary>
        /// Forwards to the manager; the names in the returned tuple come from this signature.
        /// </summary>
        public (string licId, bool firstUse, bool tooManyUsers) TakeLicense(string entitlementName, string externalRef, object addlData)
        {
            return _LicenseManager.TakeLicense(entitlementName, externalRef, addlData);
        }

        public void ReturnLicense(string entitlementName, string licId)
        {
            _LicenseManager.ReturnLicense(entitlementName, licId);
        }

        /// <summary>
        /// Produces readable lines: each used license file, with its general, counted and quantity
        /// entitlements indented beneath it. Then comes a line of 40 '=' signs, and then one line
        /// per user seat in the form "licId :: ref - data".
        /// </summary>
        public List<string> GetAllInfo()
        {
            List<string> info = new List<string>();
            foreach (var lic in _LicenseManager.UsedLicenses)
            {
                // A license with no file name shows as an empty line instead of the text "null".
                info.Add(lic.FileName ?? "");
                info.Add("    GeneralEntitlement");
                foreach (var ent in lic.GeneralEntitlements)
                {
                    info.Add("        " + ent.Name + " : Exp=" + ent.ExpirationDate + " : Warn=" + ent.WarningDate);
                }
                info.Add("    Counted Entitlements");
                foreach (var ent in lic.CountedEntitlements)
                {
                    info.Add($"        {ent.Name} : Exp={ent.ExpirationDate} : Warn={ent.WarningDate} : Count={ent.TotalCount} : WarnCount:{ent.WarnCount}");
                }
                info.Add("    Quantity Entitlements");
                foreach (var ent in lic.QuantityEntitlements)
                {
                    info.Add("        " + ent.Name + " : Exp=" + ent.ExpirationDate + " : Warn=" + ent.Quantity);
                }
            }
            info.Add(new string('=', 40));
            // Unlike GetUsedLicenseInfo below, this call has no catch, so a failure here
            // propagates to the caller.
            var userLicenses = _LicenseManager.GetUsedLicenseInfo("AgiliProve.Users");
            foreach (var c in userLicenses)
            {
                info.Add($"{c.Item1} :: {c.Item2} - {c.Item3}");
            }
            return info;
        }

        /// <summary>
        /// Any exception from the manager is turned into an empty list, so callers cannot tell a
        /// failure from having no seats.
        /// </summary>
        public List<(string licId, string isUser, object addlData)> GetUsedLicenseInfo(string licenseId)
        {
            try
            {
                return _LicenseManager.GetUsedLicenseInfo(licenseId);
            }
            catch (Exception)
            {
                return new List<(string licId, string isUser, object addlData)>();
            }
        }

        /// <summary>
        /// Lists the used licenses first and the ignored ones after them; each entry carries its
        /// own Ignore flag and reason.
        /// </summary>
        public LicenseSummary GetSummary()
        {
            LicenseSummary summary = new LicenseSummary();
            foreach (var lic in _LicenseManager.UsedLicenses)
            {
                var licFile = ConvertLicense(lic);
                summary.ListFiles.Add(licFile);
            }

            foreach (var lic in _LicenseManager.IgnoredLicenses)
            {
                var licFile = ConvertLicense(lic);
                summary.ListFiles.Add(licFile);
            }

            return summary;
        }

        /// <summary>
        /// Copies one licensing-library license into the API model, entitlement by entitlement, and
        /// turns the environment into its string name.
        /// </summary>
        private LicenseFile ConvertLicense(License lic)
        {
            Log4NetExtensions.Trace(_logger, $"ConvertLicense::lic({lic.LogParam()})");
            var licFile = new LicenseFile
            {
                Ignore = lic.Ignore,
                IgnoreReason = lic.IgnoreReason,

                LicenseDate = lic.LicenseDate,
                CustomerName = lic.CustomerName,
                Version = lic.LicenseVersion,
                FileName = lic.FileName,
                Environment = lic.Environment.ToString()
            };
            foreach (var host in lic.HostIdentifiers)
            {
                var hostIdent = new Models.License.HostIdentifier
                {
                    Type = (Models.License.HostIdentifierType)Enum.Parse(typeof(Models.License.HostIdentifierType), host.Type.ToString()),
                    Name = host.Name,
                    Value = host.Value,
                    Valid = host.Valid
                };
                licFile.HostIdentifiers.Add(hostIdent);
            }
            foreach (var gent in lic.GeneralEntitlements)
            {
                var entILic = new Models.License.GeneralEntitlement
                {
                    Name = gent.Name,
                    ExpirationDate = gent.ExpirationDate,
                    WarningDate = gent.WarningDate,
                    ExtraInfo = gent.ExtraInfo
                };
                licFile.GeneralEntitlements.Add(entILic);
            }
            foreach (var gent in lic.CountedEntitlements)
            {
                var entILic = new Models.License.CountedEntitlement
                {
                    Name = gent.Name,
                    ExpirationDate = gent.ExpirationDate,
                    WarningDate = gent.WarningDate,
                    ExtraInfo = gent.ExtraInfo,
                    TotalCount = gent.TotalCount,
                    WarnCount = gent.WarnCount
                };
                licFile.CountedEntitlements.Add(entILic);
            }
            foreach (var gent in lic.QuantityEntitlements)
            {
                var entILic = new Models.License.QuantityEntitlement
                {
                    Name = gent.Name,
                    ExpirationDate = gent.ExpirationDate,
                    ExtraInfo = gent.ExtraInfo,
                    Quantity = gent.Quantity
                };
                licFile.QuantityEntitlements.Add(entILic);
            }

            return licFile;
        }

        /// <summary>
        /// Only the first element of the check result is used, and any exception, including a
        /// missing manager, yields false.
        /// </summary>
        public bool IsAgiliProveLicensed()
        {
            try
            {
                var (isValid, _, _) = _LicenseManager.CheckGeneralEntitlement("AgiliProve");
                return isValid;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Collects this machine's host identifiers, passing false to the extractor, and returns
        /// them as indented JSON text.
        /// </summary>
        public string GetHostIdentifiers()
        {
            var extractor = new HostIdExtractor();
            var hostIds = extractor.ExtractIdentifiers(false);
            return JsonConvert.SerializeObject(hostIds, Newtonsoft.Json.Formatting.Indented);
        }
    }
}
