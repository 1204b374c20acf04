/*
 * Session state keyed by SessionKey, with a user and current app, an expiry that can be updated,
 * removal of the whole session, and objects stored under string keys.
 */
namespace Telsatra.AgiliProve.Core.API.Interfaces.Sessions
{
    public interface ISessionData
    {
        string SessionKey { get; set; }
        string UserId { get; set; }
        string CurrentApp { get; set; }

        void UpdateExpire();

        void RemoveSession();

        object GetDataKey(string key);

        bool IsDataKey(string key);

        void AddData(string key, object data);
        
        void RemoveData(string key);
    }
}
