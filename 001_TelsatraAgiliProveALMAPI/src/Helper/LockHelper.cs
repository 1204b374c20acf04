/*
 * Builds the string key that identifies a lock on an ALM entity by joining a fixed prefix, chosen
 * by the lock type, to the caller's entity key. Each call is first traced to the class logger, and
 * a lock type with no case here raises ArgumentException instead of returning a key.
 */
using log4net;
using Telsatra.AgiliProve.ALM.Data.Enums;
using Telsatra.Analyzer.Log;
using System;
using System.Reflection;

namespace Telsatra.AgiliProve.ALM.API.Helper
{
    [AnalyzeLoggingAttribute]
    public static class LockHelper
    {
        private static ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);
        public static string GetLockKey(LockType lockType, string entityKey)
        {
            Log4NetExtensions.Trace(_logger, "GetLockKey::lockType(" + lockType.LogParam() +")  entityKey(" + entityKey.LogParam() + ")");
            // For example, LockType.ALM_UserGroup with entityKey "42" yields "ALM_USERGROUPS:42".
            switch (lockType)
            {
                case LockType.ALM_ProjParams:
                    return "ALM_PROJPARAMS:" + entityKey;
                case LockType.ALM_UserGroup:
                    return "ALM_USERGROUPS:" + entityKey;
                case LockType.ALM_FolderStructure:
                    return "ALM_FOLDSTRUCT:" + entityKey;
                default:
                    throw new ArgumentException("Unknown Lock Type " + lockType.ToString());
            }
        }
    }
}
