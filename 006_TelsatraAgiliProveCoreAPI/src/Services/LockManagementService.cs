/*
 * Tracks which session holds each item lock in one process-wide dictionary of item key to session
 * id. Callers take and release locks by key through AddLock and RemoveLock, can query the owner
 * with IsLocked, and can drop all of one session's locks with ClearSessionLock. Every method
 * except the listing serializes its work by locking the dictionary.
 */
using log4net;
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.Core.API.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Telsatra.AgiliProve.Core.API.Services
{
    [AnalyzeLogging]
    public class LockManagementService
    {
        static ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);

        static LockManagementService svc = null;

        /// <summary>
        /// The single instance is created on the first call and returned on every later call.
        /// </summary>
        public static LockManagementService GetInstance()
        {
            _logger.Trace("GetInstance::");
            if (svc == null)
            {
                svc = new LockManagementService();
            }
            return svc;
        }

        /// <summary>
        /// Each key has at most one owning session, and the value is the session id that locked it.
        /// </summary>
        Dictionary<string, string> lockedItems = new Dictionary<string, string>();
        private LockManagementService()
        {
            _logger.Trace("<constructor>LockManagementService::");
        }

        /// <summary>
        /// Locking a key again from the same session returns without change. Another session's lock
        /// throws LockException, which carries the current owner's id.
        /// </summary>
        public void AddLock(string key, string sessionId)
        {
            _logger.Trace($"AddLock::key({key.LogParam()})  sessionId({sessionId.LogParam()})");
            lock (lockedItems)
            {
                // A null key makes ContainsKey throw ArgumentNullException.
                if (lockedItems.ContainsKey(key))
                {
                    if (lockedItems[key].Equals(sessionId))
                    {
                        return;
                    }
                    else
                    {
                        throw new LockException("Item already locked", true, lockedItems[key]);
                    }
                }
                lockedItems.Add(key, sessionId);
            }
        }

        /// <summary>
        /// A key that is not locked is ignored silently. A key locked by a different session
        /// throws, and the lock is left in place.
        /// </summary>
        public void RemoveLock(string key, string sessionId)
        {
            _logger.Trace($"RemoveLock::key({key.LogParam()})  sessionId({sessionId.LogParam()})");
            lock (lockedItems)
            {
                if (lockedItems.ContainsKey(key))
                {
                    if (lockedItems[key].Equals(sessionId))
                    {
                        lockedItems.Remove(key);
                    }
                    else
                    {
                        throw new LockException("You didn't have it locked", true, lockedItems[key]);
                    }
                }
            }
        }

        /// <summary>
        /// The result holds true with the owning session id, or false with null when the key is
        /// free.
        /// </summary>
        public (bool, string) IsLocked(string key)
        {
            _logger.Trace($"IsLocked::key({key.LogParam()})");
            lock (lockedItems)
            {
                if (lockedItems.ContainsKey(key))
                {
                    return (true, lockedItems[key]);
                }
                else
                {
                    return (false, null);
                }
            }
        }

        /// <summary>
        /// The matching keys are copied into a list first because removing entries while
        /// enumerating the dictionary throws InvalidOperationException.
        /// </summary>
        public void ClearSessionLock(string session)
        {
            _logger.Trace($"ClearSessionLock::session({session.LogParam()})");
            lock (lockedItems)
            {
                var removeList = lockedItems.Where(x => x.Value.Equals(session)).Select(x => x.Key).ToList();
                foreach (string key in removeList)
                {
                    lockedItems.Remove(key);
                }
            }
        }

        /// <summary>
        /// Builds one line per lock in the form "key :: sessionId".
        /// </summary>
        public string GetLockedItemList()
        {
            _logger.Trace("GetLockedItemList::");
            StringBuilder sb = new StringBuilder();
            foreach (var c in lockedItems)
            {
                sb.AppendLine(c.Key + " :: " + c.Value);
            }
            return sb.ToString();
        }

    }
}
