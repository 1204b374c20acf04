/*
 * Keeps a registry of data-extension types found by reflection over assemblies, and lets callers
 * list them per plug-in file or look up a type by full name. registerAssembly feeds two lists:
 * PlugInOtaExtensions remembers every entry ever found, and AvailableOtaExtensions holds what the
 * lookups see. An assembly whose file name already has remembered entries is restored from memory
 * instead of being reflected again.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Models.Ruleset;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Telsatra.AgiliProve.ALM.API.Ruleset
{
    public class OtaExtensionUtil : IOtaExtensionUtil
    {
        /// <summary>
        /// One discovered type: the descriptions come from public fields of the same names, Name is
        /// the full type name and plugIn is the file name of its assembly.
        /// </summary>
        public class OtaExtensionTypeInfo
        {
            public const string TD_CORE = "TD_Core";
            public string SHORT_DESC;
            public string LONG_DESC = "";
            public string Name;
            public Type t;
            public string plugIn = "";
        }

        private List<OtaExtensionTypeInfo> AvailableOtaExtensions = new List<OtaExtensionTypeInfo>();
        private List<OtaExtensionTypeInfo> PlugInOtaExtensions = new List<OtaExtensionTypeInfo>();


        /// <summary>
        /// Matches plugIn against DLLName exactly. Each result carries its info object, so
        /// GetOtaExtensionType(CShortDescLongDescObject) can get the type back.
        /// </summary>
        public List<CShortDescLongDescObject> GetListOfOtaExtensions(IPlugIn plugIn)
        {
            List<CShortDescLongDescObject> retVal = new List<CShortDescLongDescObject>();
            foreach (OtaExtensionTypeInfo info in AvailableOtaExtensions)
                if (info.plugIn.Equals(plugIn.DLLName))
                    retVal.Add(new CShortDescLongDescObject(info.SHORT_DESC, info.LONG_DESC, info));

            return retVal;
        }

        public Type GetOtaExtensionType(string otaExtensionName)
        {
            foreach (OtaExtensionTypeInfo info in AvailableOtaExtensions)
                if (info.Name.Equals(otaExtensionName)) return info.t;

            // Unlike CPlugIn.GetOtaExtensionType, a miss throws here instead of returning null.
            throw new RulesetLoadException("Couldn't get OtaExtensitonType: " + otaExtensionName + ".");
        }

        public Type GetOtaExtensionType(CShortDescLongDescObject o)
        {
            // The cast throws InvalidCastException when obj is not an OtaExtensionTypeInfo.
            return ((OtaExtensionTypeInfo)o.obj).t;
        }

        public bool registerAssembly(Assembly assembly)
        {
            string fileName = assembly.CodeBase.GetTextAfterLast("/");
            bool doRegisterAssembly = false;
            // Any remembered entry with the same file name marks the assembly as known; its
            // entries are put back into the available list without duplicates, and no reflection
            // happens.
            foreach (OtaExtensionTypeInfo info in PlugInOtaExtensions)
                if (info.plugIn.Equals(fileName))
                {
                    doRegisterAssembly = true;
                    if (!AvailableOtaExtensions.Contains(info))
                        AvailableOtaExtensions.Add(info);
                }
            if (!doRegisterAssembly)
            {
                try {
                    Version version = assembly.GetName().Version;
                    Type[] types = assembly.GetTypes();
                    foreach (Type t in types)
                        if (typeof(IDataExtension).IsAssignableFrom(t))
                        {
                            Console.WriteLine(t.FullName);
                            OtaExtensionTypeInfo extensionInfo = new OtaExtensionTypeInfo();
                            extensionInfo.plugIn = fileName;
                            FieldInfo shortDescField = t.GetField("SHORT_DESC");
                            if (shortDescField != null)
                            {
                                extensionInfo.SHORT_DESC = (string)shortDescField.GetValue(null);
                                extensionInfo.t = t;
                            }
                            FieldInfo longDescField = t.GetField("LONG_DESC");
                            if (longDescField != null)
                                extensionInfo.LONG_DESC = (string)longDescField.GetValue(null);

                            extensionInfo.Name = t.FullName;
                            extensionInfo.t = t;
                            // New entries go into both lists, so a later call for the same file
                            // takes the path above.
                            AvailableOtaExtensions.Add(extensionInfo);
                            PlugInOtaExtensions.Add(extensionInfo);
                        }
                }
                catch (BadImageFormatException)
                {
                    // A BadImageFormatException makes the call return false, while a
                    // ReflectionTypeLoadException is passed on to the caller.
                    return false;
                }
                catch (ReflectionTypeLoadException e)
                {
                    throw e;
                }
            }
            
            // Also true when the assembly contains no data-extension types.
            return true;
        }
    }
}
