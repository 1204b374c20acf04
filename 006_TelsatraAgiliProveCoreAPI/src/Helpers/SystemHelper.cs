/*
 * Looks up per-system settings in the application's appSettings: a comma-separated SystemList
 * names the systems, and each system's assembly, additional assemblies, class and content path are
 * stored under keys made from the system name plus a fixed suffix. Every call logs its arguments
 * at trace level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Configuration;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.Analyzer.Log;
using log4net;

/// Telsatra.AgiliProve.Core.API.Helpers
namespace Telsatra.AgiliProve.Core.API.Helpers
{
    [Analyzer.Log.AnalyzeLoggingAttribute]
    public static class SystemHelper
    {

        public static List<string> GetSystemList()
        {
            _logger.Trace("GetSystemList::");
            // Refreshing the section makes the list be read again from the config file, so edits
            // made while running are seen; the other getters here do not refresh.
            ConfigurationManager.RefreshSection("appSettings");
            string sysList = ConfigurationManager.AppSettings["SystemList"];
            if (sysList != null)
                return sysList.Split(',').ToList<string>();

            return new List<string>();
        }

        public static string GetAssemblyName(string systemName)
        {
            _logger.Trace("GetAssemblyName::systemName(" + systemName.LogParam() + ")");
            // For example systemName "Sys1" reads key "Sys1.Assembly"; a missing key returns null.
            return ConfigurationManager.AppSettings[systemName + ".Assembly"];
        }

        public static string GetAddlAssemblyNames(string systemName)
        {
            _logger.Trace("GetAddlAssemblyNames::systemName(" + systemName.LogParam() + ")");
            return ConfigurationManager.AppSettings[systemName + ".AddlAssemblies"];
        }

        public static string GetClass(string systemName)
        {
            _logger.Trace("GetClass::systemName(" + systemName.LogParam() + ")");
            return ConfigurationManager.AppSettings[systemName + ".ISystem"];
        }

        public static string GetContentPath(string systemName)
        {
            _logger.Trace("GetContentPath::systemName(" + systemName.LogParam() + ")");
            return ConfigurationManager.AppSettings[systemName + ".CONTENT_PATH"];
        }

        private static ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);
    }
}
