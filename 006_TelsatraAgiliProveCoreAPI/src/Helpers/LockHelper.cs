/*
 * Turns a lock category and an entity key into a single lock-key string by prefixing a category
 * tag, logging each request at trace level.
 */
using System;
using Telsatra.AgiliProve.Core.API.Enums;

using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.Analyzer.Log;
using log4net;
using System.Reflection;

/// Telsatra.AgiliProve.Core.API.Helpers
namespace Telsatra.AgiliProve.Core.API.Helpers
{
    [Analyzer.Log.AnalyzeLoggingAttribute]
    public static class LockHelper
    {
        /// <summary>
        /// Method to provide consistent string for locks
        /// </summary>
        public static string GetLockKey(LockType lockType, string entityKey)
        {
            _logger.Trace("GetLockKey::lockType(" + lockType.LogParam() + ")  entityKey(" + entityKey.LogParam() + ")");
            // Each category gets its own prefix, so the same entity key in two categories gives
            // different keys, for example Task with "42" gives "TASK:42" and User gives "USER:42".
            switch (lockType)
            {
                case LockType.User:
                    return "USER:" + entityKey;
                case LockType.SystemParam:
                    return "SYSPARAM:" + entityKey;
                case LockType.Task:
                    return "TASK:" + entityKey;
                case LockType.ApProc:
                    return "APPROC:" + entityKey;
                default:
                    // Any LockType value without a case here is rejected with ArgumentException
                    // instead of getting a key.
                    throw new ArgumentException("Unknown Lock Type " + lockType.ToString());
            }
        }

        /// <summary>
        /// Logger is named after this class's full name, found through reflection.
        /// </summary>
        private static ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);
    }
}
