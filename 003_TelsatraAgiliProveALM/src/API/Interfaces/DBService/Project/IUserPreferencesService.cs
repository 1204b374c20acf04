/*
 * Declares how user preference records are created, fetched by user id, inserted and updated.
 */
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;

namespace Telsatra.AgiliProve.ALM.API.Interfaces.DBService.Project
{
    public interface IUserPreferencesService
    {
        IUserPreferences New();
        IUserPreferences GetByUserId(string userId);

        void Insert(IUserPreferences userPreferences);
        void Update(IUserPreferences userPreferences);
    }
}
