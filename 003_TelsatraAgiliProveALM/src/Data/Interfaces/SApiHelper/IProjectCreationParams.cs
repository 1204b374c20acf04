/*
 * Gathers the inputs for creating a project: source domain and template, target domain and name,
 * version control flag, site-admin credentials, target database, Oracle tablespaces and TD admin
 * users.
 */
using Telsatra.AgiliProve.Core.API.Interfaces;

namespace Telsatra.AgiliProve.ALM.Data.Interfaces.SApiHelper
{
   public interface IProjectCreationParams : IDataModel
   {
      string SourceDomain { get; set; }
      string SourceTemplate { get; set; }
      string TargetDomain { get; set; }
      string ProjectName { get; set; }
      bool VersionControl { get; set; }
      string SiteAdminUser { get; set; }
      string SiteAdminPass { get; set; }
      string SiteAdminUserId { get; set; }
      IAlmDBInfo AlmDb { get; set; }
      string OraTablespace { get; set; }
      string OraTempTablespace { get; set; }
      string TDAdminUsers { get; set; }
   }
}
