/*
 * Describes one plug-in assembly. It records the file name and file version, then reflects over
 * the assembly's types and sorts them into condition, consequence, verification and data-extension
 * lists, plus an optional content object. It also checks the file version against a min/max range.
 * An instance is either built from a file path, which fills DLLName and ActualVersion at once, or
 * built empty and then filled by doLoadXML from a PlugIn element. LoadPlugIn needs DLLName set and
 * resolves the file as the manager's PlugInPath followed directly by DLLName, so that path must
 * end with a separator.
 */
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Models.Ruleset;
using Telsatra.AgiliProve.Core.Ruleset.Conditions;
using Telsatra.AgiliProve.Core.Ruleset.Consequences;
using Telsatra.AgiliProve.Core.Ruleset.Verifications;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;

using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Ruleset;
using Telsatra.AgiliProve.Core.API.Extensions;

namespace Telsatra.AgiliProve.ALM.API.Ruleset
{
    public class CPlugIn : IPlugIn
    {
        /// <summary>
        /// Linear, case-sensitive search of the data-extension entries found by LoadPlugIn, matched
        /// on the full type name. It returns false before LoadPlugIn has run, since the list starts
        /// empty.
        /// </summary>
        public bool HasOtaExtensionType(string name)
        {
            foreach (OtaExtensionUtil.OtaExtensionTypeInfo extensionInfo in otaExtensionTypeInfos)
                if (extensionInfo.Name.Equals(name))
                    return true;

            return false;
        }

        /// <summary>
        /// Same search as HasOtaExtensionType, but it returns the stored type, or null when nothing
        /// matches; PlugInManager.GetOtaExtensionType calls HasOtaExtensionType first and then
        /// this.
        /// </summary>
        public Type GetOtaExtensionType(string name)
        {
            foreach (OtaExtensionUtil.OtaExtensionTypeInfo extensionInfo in otaExtensionTypeInfos)
                if (extensionInfo.Name.Equals(name))
                    return extensionInfo.t;

            return null;
        }

        #region Fields

        /// <summary>
        /// These three lists are filled only by LoadPlugIn and only with types that expose a public
        /// SHORT_DESC field; a second LoadPlugIn call appends the same entries again.
        /// </summary>
        private List<IConditionTypeInfo> conditionTypeInfos = new List<IConditionTypeInfo>();
        private List<IConsequenceTypeInfo> consequenceTypeInfos = new List<IConsequenceTypeInfo>();
        private List<IVerificationTypeInfo> verificationTypeInfos = new List<IVerificationTypeInfo>();

        /// <summary>
        /// Unlike the three lists above, entries here are kept even when the type has no SHORT_DESC
        /// field.
        /// </summary>
        private List<OtaExtensionUtil.OtaExtensionTypeInfo> otaExtensionTypeInfos = new List<OtaExtensionUtil.OtaExtensionTypeInfo>();
        #endregion

        #region Properties

        /// <summary>
        /// Holds the last IPlugInContent type met by LoadPlugIn, or stays null when the assembly
        /// has none; PlugInManager.GetEmbeddedFileContentStream reads it through PlugInContent.
        /// </summary>
        private IPlugInContent plugInContent = null;
        public IPlugInContent PlugInContent
        {
            get
            {
                return plugInContent;
            }
        }

        /// <summary>
        ///     Stores the name of our plugIn assembly file.
        ///     In <c>FullName</c> and <c>CodeBase</c> both file and assembly names have changed in 
        ///         with the latest code version.
        /// </summary>
        public string DLLName { get; set; } = "";
        /// <summary>
        ///     Sets the max expected version this plug requests
        /// </summary>
        public String MaxVersion { get; set; } = "";
        /// <summary>
        ///     Sets the min expected version this plug requests
        /// </summary>
        public String MinVersion { get; set; } = "";
        /// <summary>
        ///     Gets or Sets the license string to work with this plug-in
        /// </summary>
        public String LicenseString { get; set; } = "";

        /// <summary>
        ///     The file version of the plugin file
        /// </summary>
        public string ActualVersion { get; set; } = "";
        /// <summary>
        ///     This is used by the CheckVersion method to store the error message
        /// </summary>
        public string ErrMsg { get; set; } = "";
        /// <summary>
        /// Supplies PlugInPath, the folder prefix that LoadPlugIn and doLoadXML put in front of
        /// DLLName.
        /// </summary>
        private IPlugInManager PlugInManager = null;

        #endregion

        #region Methods

        public CPlugIn(IPlugInManager plugInManager)
        {
            PlugInManager = plugInManager;
        }

        /// <summary>
        /// DLLName (file name without folder) and ActualVersion are only filled when the file
        /// exists; otherwise both keep their empty defaults.
        /// </summary>
        public CPlugIn(IPlugInManager plugInManager, string fileName)
        {
            PlugInManager = plugInManager;
            // Get the dll name
            if (File.Exists(fileName))
            {
                // Get the dll name
                FileInfo fi = new FileInfo(fileName);
                DLLName = fi.Name;
                // Get the version information about this plugin
                FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(fileName);
                ActualVersion = myFileVersionInfo.FileVersion;
            }
        }

        public void LoadPlugIn()
        {
            // Reuses an assembly already in the app domain whose location equals the folder plus
            // file name as an exact string, so the same file is not loaded twice; dynamic
            // assemblies are skipped before Location is read.
            Assembly currentAssembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(m => !m.IsDynamic && m.Location.Equals(PlugInManager.PlugInPath + DLLName));
            if (currentAssembly == null)
            {
                currentAssembly = Assembly.LoadFrom(PlugInManager.PlugInPath + DLLName);
            }

            // GetTypes can throw ReflectionTypeLoadException; PlugInManager.LoadAllFiles catches
            // it and records each loader message.
            foreach (Type t in currentAssembly.GetTypes())
            {

                // The else-if chain puts each type into one bucket only, checked in the order
                // condition, consequence, verification, content, data extension.
                if (typeof(ICondition).IsAssignableFrom(t))
                {
                    ConditionTypeInfo cti = new ConditionTypeInfo();
                    cti.VERSION = "Not Implemented";
                    cti.plugIn = "Not Implemented";
                    // A type without a public SHORT_DESC field is dropped entirely. The value is
                    // read with a null target, so the field must be static or const, otherwise
                    // GetValue throws.
                    FieldInfo shortDescField = t.GetField("SHORT_DESC");
                    if (shortDescField != null)
                    {
                        cti.SHORT_DESC = (string)shortDescField.GetValue(null);
                        cti.t = t;
                        
                        FieldInfo longDescField = t.GetField("LONG_DESC");
                        if (longDescField != null)
                            cti.LONG_DESC = (string)longDescField.GetValue(null);
                        
                        // Only the presence of an OBSOLETE field matters; its value is never read.
                        FieldInfo obsoleteField = t.GetField("OBSOLETE");
                        if (obsoleteField != null)
                            cti.OBSOLETE = true;

                        // Prefers IsModuleEnabled over isModuleEnabled, and mi stays null when
                        // neither public method exists. GetMethod throws AmbiguousMatchException
                        // if the name is overloaded.
                        var minfo = t.GetMethod("IsModuleEnabled");
                        if (minfo == null)
                            minfo = t.GetMethod("isModuleEnabled");
                        cti.mi = minfo;

                        conditionTypeInfos.Add(cti);
                    }
                }
                else if (typeof(IConsequence).IsAssignableFrom(t))
                {
                    // Same extraction as the condition branch, stored as consequence type info.
                    ConsequenceTypeInfo cti = new ConsequenceTypeInfo();
                    cti.VERSION = "Not Implemented";
                    cti.plugIn = "Not Implemented";
                    FieldInfo shortDescField = t.GetField("SHORT_DESC");
                    if (shortDescField != null)
                    {
                        cti.SHORT_DESC = (string)shortDescField.GetValue(null);
                        cti.t = t;

                        FieldInfo longDescField = t.GetField("LONG_DESC");
                        if (longDescField != null)
                            cti.LONG_DESC = (string)longDescField.GetValue(null);

                        FieldInfo obsoleteField = t.GetField("OBSOLETE");
                        if (obsoleteField != null)
                            cti.OBSOLETE = true;

                        var minfo = t.GetMethod("IsModuleEnabled");
                        if (minfo == null)
                            minfo = t.GetMethod("isModuleEnabled");
                        cti.mi = minfo;

                        consequenceTypeInfos.Add(cti);
                    }
                }
                else if (typeof(IVerification).IsAssignableFrom(t))
                {
                    // Same extraction again, stored as verification type info.
                    VerificationTypeInfo cti = new VerificationTypeInfo();
                    cti.VERSION = "Not Implemented";
                    cti.plugIn = "Not Implemented";
                    FieldInfo shortDescField = t.GetField("SHORT_DESC");
                    if (shortDescField != null)
                    {
                        cti.SHORT_DESC = (string)shortDescField.GetValue(null);
                        cti.t = t;

                        FieldInfo longDescField = t.GetField("LONG_DESC");
                        if (longDescField != null)
                            cti.LONG_DESC = (string)longDescField.GetValue(null);
                        
                        FieldInfo obsoleteField = t.GetField("OBSOLETE");
                        if (obsoleteField != null)
                            cti.OBSOLETE = true;

                        var minfo = t.GetMethod("IsModuleEnabled");
                        if (minfo == null)
                            minfo = t.GetMethod("isModuleEnabled");
                        cti.mi = minfo;
                        verificationTypeInfos.Add(cti);
                    }
                }
                else if (typeof(IPlugInContent).IsAssignableFrom(t))
                {
                    // Activator.CreateInstance needs a public parameterless constructor, and a
                    // later matching type replaces an earlier instance.
                    plugInContent = (IPlugInContent) Activator.CreateInstance(t);
                }else if (typeof(IDataExtension).IsAssignableFrom(t))
                {
                    // plugIn records the owning file name; unlike the branches above, the entry is
                    // kept without SHORT_DESC, which then stays null while LONG_DESC keeps its
                    // empty default.
                    OtaExtensionUtil.OtaExtensionTypeInfo extensionInfo = new OtaExtensionUtil.OtaExtensionTypeInfo();
                    extensionInfo.plugIn = DLLName;
                    FieldInfo shortDescField = t.GetField("SHORT_DESC");
                    if (shortDescField != null)
                    {
                        extensionInfo.SHORT_DESC = (string)shortDescField.GetValue(null);
                        extensionInfo.t = t;
                    }
                    FieldInfo longDescField = t.GetField("LONG_DESC");
                    if (longDescField != null)
                        extensionInfo.LONG_DESC = (string)longDescField.GetValue(null);

                    // The namespace-qualified name is the key that HasOtaExtensionType and
                    // GetOtaExtensionType match against.
                    extensionInfo.Name = t.FullName;
                    // Sets t even when the SHORT_DESC branch above skipped it.
                    extensionInfo.t = t;
                    otaExtensionTypeInfos.Add(extensionInfo);
                }
            }
        }

        #region IPlugIn

        public override string ToString()
        {
            return DLLName + " [" + ActualVersion + "]";
        }

        /// <summary>
        /// Easy access to condition types
        /// </summary>
        /// <returns></returns>
        public List<IConditionTypeInfo> GetConditionTypeInfos()
        {
            // Returns the live list rather than a copy, so changes made by a caller show up here;
            // the same holds for the two getters below.
            return conditionTypeInfos;
        }

        /// <summary>
        /// Easy access to consequence types
        /// </summary>
        /// <returns></returns>
        public List<IConsequenceTypeInfo> GetConsequenceTypeInfos()
        {
            return consequenceTypeInfos;
        }

       /// <summary>
       /// Easy access to verification types
       /// </summary>
       /// <returns></returns>
        public List<IVerificationTypeInfo> GetVerificationTypeInfos()
        {
            return verificationTypeInfos;
        }

        /// <summary>
        /// Check for the correct version of code
        /// </summary>
        /// <returns></returns>
        public bool CheckVersion()
        {
            // RemoveEmptyEntries turns an empty bound into an empty array, so an unset MinVersion
            // or MaxVersion is simply not checked.
            string[] maxVersion = MaxVersion.Split(".".ToCharArray(), StringSplitOptions.RemoveEmptyEntries); // Expected ceiling
            string[] minVersion = MinVersion.Split(".".ToCharArray(), StringSplitOptions.RemoveEmptyEntries); // Expected floor

            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            string execDir = System.IO.Path.GetDirectoryName(executingAssembly.Location);

            // ActualVersion is split without removing empties, and each bound part is compared
            // with the part at the same index.
            string[] versionArray = ActualVersion.Split(".".ToCharArray());
            string errMessage = DLLName + " :: Actual Version=" + ActualVersion;
            // We are using this evaluation because we are going to check the first value 
            // and then jump out when it doesn't match
            for (int i = 0; i < minVersion.Length; i++)
            {
                // A "*" part accepts everything from there on; for example, a min of "2.*" only
                // checks the first part.
                if (minVersion[i].Equals("*")) break;
                if (int.Parse(minVersion[i]) > int.Parse(versionArray[i]))
                {
                    // ErrMsg is only written on failure, so a passing check leaves earlier text;
                    // PlugInManager.CheckVersions reads it only after a false result.
                    ErrMsg = errMessage + " : Expected Min Version = " + MinVersion;
                    return false;
                }
                // Lets get out of the loop after we have checked the first value
                if (int.Parse(minVersion[i]) < int.Parse(versionArray[i])) break;
            }
            // We are using this evaluation because we are going to check the first value 
            // and then jump out when it doesn't match
            for (int i = 0; i < maxVersion.Length; i++)
            {
                if (maxVersion[i].Equals("*")) break;
                if (int.Parse(maxVersion[i]) < int.Parse(versionArray[i]))
                {
                    ErrMsg = errMessage + " : Expected Max Version = " + MaxVersion;
                    return false;
                }
                // Lets get out of the loop after we have checked the first value
                if (int.Parse(maxVersion[i]) > int.Parse(versionArray[i])) break;
            }

            return true;
        }

        public string getLicenseInfo(XmlElement passEl, string sDLLPath)
        {
            return "";
        }

        /// <summary>
        /// Reads the three attributes that doSaveXML writes, so the two round-trip; a missing
        /// attribute comes back from GetAttribute as an empty string.
        /// </summary>
        public bool doLoadXML(XmlElement passEl, out string sErr)
        {
            DLLName = passEl.GetAttribute("DLLName");
            MaxVersion = passEl.GetAttribute("MaxVersionNumber");
            MinVersion = passEl.GetAttribute("MinVersionNumber");

            string sPath = this.PlugInManager.PlugInPath;

            // Check for a valid file
            if (DLLName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && File.Exists(sPath + DLLName))
            {
                // Reached only when DLLName contains no invalid file-name characters, path
                // separators included, so it is a bare name, and that file exists under
                // PlugInPath.
                FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(sPath + DLLName);
                ActualVersion = myFileVersionInfo.FileVersion;
                sErr = "";
                return true;
            }
            else
            {
                // ActualVersion keeps its previous value. PlugInManager.doLoadXML collects this
                // text but still registers and activates the plug-in.
                sErr = "(" + DLLName + ")\r\nLocation(s) attempted:" + sPath + "\r\n";
                return false;
            }

        }

        /// <summary>
        /// Writes only DLLName and the version bounds; ActualVersion and the type lists are rebuilt
        /// when the plug-in is loaded again.
        /// </summary>
        public void doSaveXML(XmlWriter writer, bool excludeUID)
        {
            writer.WriteStartElement("PlugIn");
            {
                writer.WriteAttributeString("DLLName", DLLName);
                writer.WriteAttributeString("MaxVersionNumber", MaxVersion);
                writer.WriteAttributeString("MinVersionNumber", MinVersion);
            }
            writer.WriteEndElement();
        }

        #endregion
        #endregion
    }
}
