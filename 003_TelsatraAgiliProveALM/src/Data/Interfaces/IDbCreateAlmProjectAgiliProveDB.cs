/*
 * Declares one call that creates a project database and returns a string.
 */
namespace Telsatra.AgiliProve.ALM.Data.Interfaces
{
   public interface IDbCreateAlmProjectAgiliProveDB
   {
      string CreateAlmProjectAgiliProveDB(string puid, string domain, string project, string userId);
   }
}
