/*
 * Summarizes licensing on the server: the license file location, total data available and used,
 * and the list of license files.
 */
using System.Collections.Generic;

namespace Telsatra.AgiliProve.Core.API.Models.License
{
    public class LicenseSummary
    {
        public string ServerLicenseFileLocation { get; set; }

        public long TotalDataAvailable { get; set; }
        public long TotalDataUsed { get; set; }

        /// <summary>
        /// Starts as an empty list. The setter replaces it with whatever is assigned, including
        /// null.
        /// </summary>
        List<LicenseFile> listFiles = new List<LicenseFile>();
        public List<LicenseFile> ListFiles {
            get { return this.listFiles; }
            set { this.listFiles = value; }
        }
    }
}
