/*
 * Carries the inputs for creating an ALM project. It names the source domain and template, the
 * target domain and project name, and whether version control is on. It also holds the site
 * administrator's user, password and id, the database info, the Oracle tablespace and temp
 * tablespace, and the TD admin users string.
 */
using Telsatra.AgiliProve.ALM.Data.Interfaces.SApiHelper;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Interfaces;

namespace Telsatra.AgiliProve.ALM.API.Models
{
    public class ProjectCreationParams : IProjectCreationParams, IDataModel
    {
        public string SourceDomain { get; set; }
        public string SourceTemplate { get; set; }
        public string TargetDomain { get; set; }
        public string ProjectName { get; set; }
        public bool VersionControl { get; set; }
        public string SiteAdminUser { get; set; }
        public string SiteAdminPass { get; set; }
        public string SiteAdminUserId { get; set; }
        public IAlmDBInfo AlmDb { get; set; }
        public string OraTablespace { get; set; }
        public string OraTempTablespace { get; set; }
        public string TDAdminUsers { get; set; }
    }
}
