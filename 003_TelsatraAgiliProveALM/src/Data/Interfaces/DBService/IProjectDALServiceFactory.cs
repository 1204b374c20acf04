/*
 * Declares a factory that hands out audit, signature and user-preference services, with settable
 * DbName and AuditUserId properties alongside them.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces.DBService.Project;
using Telsatra.AgiliProve.Core.API.Interfaces.DAL.Services;

namespace Telsatra.AgiliProve.ALM.Data.Interfaces.DBService
{
   public interface IProjectDALServiceFactory
   {
      string DbName { get; set; }
      string AuditUserId { get; set; }

      IAuditService GetAuditService();
      ISignatureService GetSignatureService();
      IUserPreferencesService GetUserPreferencesService();
   }
}
