/*
 * Keeps a static registry of the configured systems, read from SystemHelper, each stored as an
 * assembly name, class name and content path. Initialize must run first: it clears the registry,
 * loads each system's assemblies, and runs each system's database and optionally service setup.
 * ReCheck later adds systems that have appeared in the list since. Every lookup that needs a
 * system creates a fresh instance through Activator.CreateInstance. So GetNames, RemoveSession,
 * GetAboutInfo and the authentication checks each create an instance for every system they visit.
 */
using log4net;
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.Core.API.Helpers;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces.Sessions;
using Telsatra.AgiliProve.Core.API.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Telsatra.AgiliProve.Core.API.Services
{
    [AnalyzeLogging]
    public static class SystemListService
    {
        static ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);

        /// <summary>
        /// Only type names are kept, not instances, so that each call can build its own system
        /// object.
        /// </summary>
        private class SystemInfo
        {
            public string Assembly;

            public string Class;

            public string ContentPath;
        }

        /// <summary>
        /// The registry is keyed by system name using the default case-sensitive string comparison.
        /// </summary>
        private static Dictionary<string, SystemInfo> SystemInfos = new Dictionary<string, SystemInfo>();

        public static void Initialize(bool initServices)
        {
            _logger.Trace($"Initialize::initServices({initServices.LogParam()})");
            // Clearing first means a second call rebuilds the registry from the current list
            // instead of adding to it.
            SystemInfos.Clear();
            var list = SystemHelper.GetSystemList();
            // An empty list leaves the registry empty, so GetSystem later throws
            // KeyNotFoundException for any name.
            if (list.Count > 0)
            {
                foreach (var systemName in list)
                {
                    try
                    {
                        // Empty names in the list are skipped without an error.
                        if (systemName.Length > 0)
                        {
                            var assemblyName = SystemHelper.GetAssemblyName(systemName);
                            var className = SystemHelper.GetClass(systemName);
                            var contentPath = SystemHelper.GetContentPath(systemName);
                            SystemInfo info = new SystemInfo
                            {
                                Assembly = assemblyName,
                                Class = className,
                                ContentPath = contentPath
                            };
                            // The main assembly is loaded before the entry is added, so if that
                            // load fails the system never enters the registry.
                            var assembly = Assembly.Load(assemblyName);
                            // A name that appears twice in the list makes Add throw
                            // ArgumentException. The catch below logs it and rethrows it.
                            SystemInfos.Add(systemName, info);
                            var extraAssemblies = SystemHelper.GetAddlAssemblyNames(systemName);
                            if (!String.IsNullOrEmpty(extraAssemblies))
                            {
                                // The extra assembly names are comma-separated, and empty pieces
                                // are dropped. For example, "A,,B" loads A and B, while "A, B"
                                // passes " B" with its leading space.
                                foreach (var s in extraAssemblies.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
                                {
                                    Assembly.Load(s);
                                }
                            }
                            // The instance is made without a core service, because it is used here
                            // only to run setup.
                            ISystem theSystem = GetSystem(systemName, null);
                            // Database classes are set up before services; services start only
                            // when initServices is true.
                            theSystem.InitDBClasses();
                            if (initServices)
                            {
                                theSystem.InitServices();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Fatal($"Error initializing system <{systemName}>", ex);
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Registers only names not already present and always starts their services, unlike
        /// Initialize. It has no catch, so failures propagate without a log entry, and systems that
        /// left the list are not removed.
        /// </summary>
        public static void ReCheck()
        {
            _logger.Trace($"ReCheck::");
            var list = SystemHelper.GetSystemList();
            if (list.Count > 0)
            {
                foreach (var systemName in list)
                {
                    if (systemName.Length > 0)
                    {
                        if (!SystemInfos.ContainsKey(systemName))
                        {
                            var assemblyName = SystemHelper.GetAssemblyName(systemName);
                            var className = SystemHelper.GetClass(systemName);
                            var contentPath = SystemHelper.GetContentPath(systemName);
                            SystemInfo info = new SystemInfo
                            {
                                Assembly = assemblyName,
                                Class = className,
                                ContentPath = contentPath
                            };
                            var assembly = Assembly.Load(assemblyName);
                            SystemInfos.Add(systemName, info);
                            var extraAssemblies = SystemHelper.GetAddlAssemblyNames(systemName);
                            // A null extra-assembly setting is treated as an empty string, which
                            // yields no names to load.
                            var aAss = (extraAssemblies ?? "").Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                            foreach (var s in aAss)
                            {
                                Assembly.Load(s);
                            }
                            ISystem theSystem = GetSystem(systemName, null);
                            theSystem.InitDBClasses();
                            theSystem.InitServices();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates an instance of each system to read its label, then returns name and label pairs
        /// sorted by label. For example, labels "Beta" for X and "Alpha" for Y return Y first.
        /// </summary>
        public static List<KeyValuePair<string, string>> GetNames()
        {
            _logger.Trace($"GetNames::");
            List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
            foreach (var key in SystemInfos.Keys)
            {
                var si = SystemInfos[key];
                // This instance never receives a core service, so only members that work without
                // one should be used here.
                var systemInstance = (ISystem)System.Activator.CreateInstance(si.Assembly, si.Class).Unwrap();

                var kvp = new KeyValuePair<string, string>(key, systemInstance.Label);
                list.Add(kvp);
            }
            return list.OrderBy(x => x.Value).ToList();
        }

        /// <summary>
        /// Returns a new instance on each call, with the given core service set on it, which may be
        /// null. An unregistered name throws KeyNotFoundException with no message.
        /// </summary>
        public static ISystem GetSystem(string name, ICoreService coreService)
        {
            _logger.Trace($"GetSystem::name({name.LogParam()})  coreService({coreService.LogParam()})");
            if (SystemInfos.Keys.Contains(name))
            {
                var si = SystemInfos[name];
                var systemInstance = (ISystem)System.Activator.CreateInstance(si.Assembly, si.Class).Unwrap();
                systemInstance.SetCoreService(coreService);
                return systemInstance;
            }
            else
            {
                throw new KeyNotFoundException();
            }
        }

        public static string GetSystemAssembly(string systemName)
        {
            _logger.Trace($"GetSystemAssembly::systemName({systemName.LogParam()})");
            // The dictionary indexer throws KeyNotFoundException for an unregistered name.
            return SystemInfos[systemName].Assembly;
        }


        public static string GetContentPath(string name)
        {
            _logger.Trace($"GetContentPath::name({name.LogParam()})");
            // An unregistered name throws KeyNotFoundException here as well.
            return SystemInfos[name].ContentPath;
        }

        /// <summary>
        /// Passes the session to a fresh instance of each registered system, once per system, so
        /// each can drop its own session state.
        /// </summary>
        public static void RemoveSession(ISessionData sessionData)
        {
            _logger.Trace($"RemoveSession::sessionData({sessionData.LogParam()})");
            foreach (var key in SystemInfos.Keys)
            {
                var si = SystemInfos[key];
                var systemInstance = (ISystem)System.Activator.CreateInstance(si.Assembly, si.Class).Unwrap();
                systemInstance.RemoveSession(sessionData);
            }
        }

        /// <summary>
        /// Reports the core assembly version and a comma list of the registered system names, and
        /// lets each system append its own entries to SnapInItems.
        /// </summary>
        public static AboutItems GetAboutInfo()
        {
            _logger.Trace("GetAboutInfo::");
            AboutItems info = new AboutItems();
            info.MainItems.Add(new NameValue { Name = "Core Version", Value = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString() });
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            string sppr = "";
            foreach (var si in SystemInfos)
            {
                // The separator starts empty and becomes ", " after the first name, so keys A and
                // B produce "A, B" with no leading comma.
                sb.Append(sppr + si.Key);
                sppr = ", ";
                var system = GetSystem(si.Key, null);
                system.GetAddlAbout(info.SnapInItems);
            }
            info.MainItems.Add(new NameValue { Name = "Snap Ins", Value = sb.ToString() });
            return info;
        }

        /// <summary>
        /// An unknown name logs a warning and returns false instead of throwing, unlike GetSystem.
        /// </summary>
        public static bool IsAuthenticationProvider(string systemName)
        {
            _logger.Trace($"IsAuthenticationProvider::systemName({systemName.LogParam()})");
            if (!SystemInfos.ContainsKey(systemName))
            {
                _logger.Warn($"IsAuthenticationProvider: {systemName} is not a valid system name, returning false");
                return false;
            }
            var si = SystemInfos[systemName];
            var system = GetSystem(systemName, null);
            return system.IsAuthenticationProvider();
        }

        /// <summary>
        /// "CORE" is always the first entry; after it come the registered systems that report
        /// themselves as providers, in dictionary enumeration order.
        /// </summary>
        public static List<string> GetAuthenticationProviders()
        {
            _logger.Trace("GetAuthenticationProviders::");
            var retVal = new List<string>();
            retVal.Add("CORE");
            foreach (var systemName in SystemInfos.Keys)
            {
                if (IsAuthenticationProvider(systemName))
                {
                    retVal.Add(systemName);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Registers a system without loading its assembly or running its setup methods. A name
        /// that is already registered makes Add throw ArgumentException.
        /// </summary>
        public static void AddSystem(string systemName, string assembly, string clazz, string contentPath)
        {
            _logger.Trace($"AddSystem::systemName({systemName.LogParam()})  assembly({assembly.LogParam()})  clazz({clazz.LogParam()})  contentPath({contentPath.LogParam()})");
            var si = new SystemInfo
            {
                Assembly = assembly,
                Class = clazz,
                ContentPath = contentPath
            };

            SystemInfos.Add(systemName, si);
        }
    }
}
