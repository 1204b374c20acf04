using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using Telsatra.AgiliProve.Core.API.Exceptions;
using log4net;
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.Core.API.Models.Ruleset;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.ALM.API.Interfaces;

namespace Telsatra.AgiliProve.ALM.API.Ruleset
{
    /// <summary>
    /// Keeps two maps keyed by plug-in file name: AllPlugInsDictionary of every plug-in seen, and
    /// ActivePlugInsDictionary of those in use, which is what is saved and version-checked.
    /// </summary>
    public class PlugInManager : IPlugInManager
    {
        #region CTOR
        #endregion

        #region Fields

        private List<OtaExtensionUtil.OtaExtensionTypeInfo> otaExtensionTypeInfos = new List<OtaExtensionUtil.OtaExtensionTypeInfo>();
        #endregion

        #region Properties

        private static ILog _logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

        public string PlugInPath { get; set; }
        #endregion

        #region Methods

        #region IPLukInManager Specific

        /// <summary>
        ///     Checks to see if the plugins are compatible with the currently loaded code
        /// </summary>
        /// <returns>
        ///     Problems found
        /// </returns>
        public string CheckVersions()
        {
            _logger.Trace("CheckVersions::");
            StringBuilder strBldErr = new StringBuilder();

            // The separator is written before each plug-in once any text exists, so a plug-in that
            // passes still adds ", " after an earlier failure.
            foreach (IPlugIn p in ActivePlugInsDictionary.Values)
            {
                if (strBldErr.Length > 0)
                    strBldErr.AppendLine(", ");
                if (!p.CheckVersion())
                    strBldErr.Append(p.ErrMsg);
            }

            return strBldErr.ToString();
        }

        /// <summary>
        ///     Clears the currently registered plugins
        /// </summary>
        public void Clear()
        {
            // Only the active set is cleared; AllPlugInsDictionary keeps its entries, so later
            // loads find plug-ins already known.
            _logger.Trace("Clear::");
            // Clear the dictionaries
            ActivePlugInsDictionary.Clear();
        }

        /// <summary>
        ///     Loads every plugin file in the plugin folder and activates it
        /// </summary>
        public void LoadAllFiles()
        {
            _logger.Trace("LoadAllFiles::");

            Assembly assembly = Assembly.GetExecutingAssembly();
            List<string> plugInFiles = new List<string>();
            List<string> failedPlugInLoad = new List<string>();

            StringBuilder sbLoaderErr = new StringBuilder();

            // Get the directory for the executable
            if (!Directory.Exists(PlugInPath))
            {
                // If PlugInPath does not point at an existing folder it falls back to a PlugIns
                // folder beside this assembly, keeping the trailing separator that path joining
                // here relies on.
                string execDir = Path.GetDirectoryName(assembly.Location);
                PlugInPath = Path.Combine(execDir, "PlugIns") + Path.DirectorySeparatorChar;
            }

            if (Directory.Exists(PlugInPath))

            {
                string[] pluginFiles = Directory.GetFiles(PlugInPath, "*.dll");
                foreach (string dllFile in pluginFiles)
                {
                    try
                    {
                        // Create a new PlugIn object
                        if (!AllPlugInsDictionary.ContainsKey(Path.GetFileName(dllFile)))
                        {
                            CPlugIn pLib = new CPlugIn(this, dllFile);
                            // Types are loaded before the plug-in is added to either map, so a
                            // type load failure leaves neither map holding it.
                            pLib.LoadPlugIn();

                            // Add the new object to the dictionaries
                            AllPlugInsDictionary.Add(pLib.DLLName, pLib);

                            // Add throws if the name is already active but not in
                            // AllPlugInsDictionary.
                            ActivePlugInsDictionary.Add(pLib.DLLName, pLib);
                        }
                    }
                    catch (ReflectionTypeLoadException e)
                    {
                        // The collected failures and loader messages are kept only locally in this
                        // method.
                        failedPlugInLoad.Add(dllFile);

                        foreach (Exception loaderException in e.LoaderExceptions)
                        {
                            sbLoaderErr.AppendLine(string.Format("Consequence Loader {0} :: {1}", dllFile, loaderException.Message));
                        }
                    }
                }
            }

        }

        /// <summary>
        ///     Registers a plugin, loading its assembly when it isn't known yet
        /// </summary>
        /// <param name="plugIn"></param>
        /// <returns></returns>
        public IPlugIn LoadPlugIn(IPlugIn plugIn)
        {
            _logger.Trace("LoadPlugIn::plugIn(" + plugIn.LogParam() + ")");

            IPlugIn returnPlugIn;
            // A known plug-in is reused and only takes the version bounds of the one passed in, so
            // settings read from XML apply to the shared instance.
            if (AllPlugInsDictionary.ContainsKey(plugIn.DLLName))
            {
                returnPlugIn = AllPlugInsDictionary[plugIn.DLLName];
                returnPlugIn.MaxVersion = plugIn.MaxVersion;
                returnPlugIn.MinVersion = plugIn.MinVersion;
            }
            else
            {
                string plugInFile = GetPlugInFilePath(plugIn.DLLName);

                // Check to see if we have already loaded the assembly
                Assembly currentAssembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(m => !m.IsDynamic && m.Location.Equals(plugInFile));

                if (currentAssembly == null)
                {
                    // If we don't have a valid assembly then lets try to load it
                    try
                    {
                        currentAssembly = Assembly.LoadFrom(plugInFile);
                    }
                    catch
                    {
                        // Any load failure, including a missing file, becomes a
                        // RulesetLoadException naming the plug-in.
                        throw new RulesetLoadException("Couldn't load PlugIn File: " + plugIn.DLLName);
                    }
                }

                AllPlugInsDictionary.Add(plugIn.DLLName, plugIn);
                returnPlugIn = plugIn;
            }

            return returnPlugIn;
        }

        /// <summary>
        ///     Builds the full path of a plugin file, which must be a plain file name inside the plugin folder
        /// </summary>
        private string GetPlugInFilePath(string fileName)
        {
            // Rejects names with path separators or other invalid file name characters so the
            // result stays inside the plug-in folder; null passes this check.
            if (fileName != null && fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                throw new RulesetLoadException("Couldn't load PlugIn File: " + fileName);

            // Plain concatenation, so PlugInPath must end with a separator.
            return PlugInPath + fileName;
        }

        /// <summary>
        ///     Adds an active plugin to this manager
        /// </summary>
        /// <param name="fileName"></param>
        public void ActivatePlugIn(string fileName)
        {
            _logger.Trace("ActivatePlugIn::fileName(" + fileName.LogParam() + ")");

            if (!ActivePlugInsDictionary.ContainsKey(fileName))
            {
                string plugInFile = GetPlugInFilePath(fileName);

                IPlugIn plugIn;
                // A plug-in already known is reused; otherwise the file must exist and a new
                // instance is made without loading its types.
                AllPlugInsDictionary.TryGetValue(fileName, out plugIn);
                if (plugIn == null)
                {
                    // Check for the file existing
                    if (!File.Exists(plugInFile))
                        throw new KeyNotFoundException("PlugIn file '" + fileName + "' was not found.");

                    // Load Plug In from file
                    plugIn = new CPlugIn(this, plugInFile);
                    AllPlugInsDictionary.Add(plugIn.DLLName, plugIn);
                }

                // Keyed by the DLLName of the instance, which for a new CPlugIn is the file name
                // taken from the path.
                ActivePlugInsDictionary.Add(plugIn.DLLName, plugIn);

                // Check to see if we have already loaded the assembly
                Assembly currentAssembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(m => !m.IsDynamic && m.Location.Equals(fileName));
                if (currentAssembly == null)
                {
                    // If we don't have a valid assembly then lets try to load it
                    currentAssembly = Assembly.LoadFrom(plugInFile);
                }
            }
        }

        /// <summary>
        ///     Adds an active plugin to the manager
        /// </summary>
        /// <param name="plugIn"></param>
        public void ActivatePlugIn(IPlugIn plugIn)
        {
            _logger.Trace("ActivatePlugIn::plugIn(" + plugIn.LogParam() + ")");

            // The check is by instance, but Add is by name, so a different instance with an
            // already active name throws.
            if (!ActivePlugInsDictionary.ContainsValue(plugIn))
            {
                string plugInFile = GetPlugInFilePath(plugIn.DLLName);

                ActivePlugInsDictionary.Add(plugIn.DLLName, plugIn);

                // Check to see if we have already loaded the assembly
                Assembly currentAssembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(m => !m.IsDynamic && m.Location.Equals(plugInFile));
                if (currentAssembly == null)
                {
                    // If we don't have a valid assembly then lets try to load it
                    currentAssembly = Assembly.LoadFrom(plugInFile);
                }
            }
        }

        /// <summary>
        ///     Removes a plugin from the active list
        /// </summary>
        /// <param name="plugIn"></param>
        public void DeActivatePlugIn(IPlugIn plugIn)
        {
            _logger.Trace("DeActivatePlugIn::plugIn(" + plugIn.LogParam() + ")");

            // Remove from the dictionary
            if (ActivePlugInsDictionary.ContainsValue(plugIn))
            {
                // Removal is by name, so it removes whatever instance is active under that name.
                ActivePlugInsDictionary.Remove(plugIn.DLLName);
            }
        }

        /// <summary>
        ///     This method de-activates all plugins.
        /// </summary>
        public void DeActivateAll()
        {
            _logger.Trace("DeActivateAll::");
            // Loop thru each item and deactivate it
            foreach (IPlugIn plugIn in ActivePlugInsDictionary.Values)
            {
                // Active plug-ins lose their version bounds; since CheckVersion skips empty
                // bounds, these would pass a later check.
                plugIn.MinVersion = "";
                plugIn.MaxVersion = "";
            }

            // Remove from the dictionary
            ActivePlugInsDictionary.Clear();
        }
        #endregion

        #region IPlugInContent
        public Stream GetEmbeddedFileContentStream(string fileName)
        {
            // Returns the first plug-in whose content holds the file, or null when none does;
            // every entry must be a CPlugIn or the cast throws.
            foreach(IPlugIn pi in AllPlugInsDictionary.Values)
            {
                CPlugIn cpi = (CPlugIn)pi;
                if (cpi.PlugInContent.ContainsItem(fileName))
                {
                    return cpi.PlugInContent.GetStream(fileName);
                }
            }

            return null;
        }
        #endregion

        #region IOtaExtensionType

        /// <summary>
        /// Null or empty input does nothing; entries are appended, so loading the same assembly
        /// twice gives duplicates.
        /// </summary>
        public void LoadOtaExtensions(List<Assembly> assemblies)
        {
            if (assemblies != null && assemblies.Count > 0)
                foreach (Assembly assembly in assemblies)
                {
                    foreach (Type t in assembly.GetTypes())
                        if (typeof(IDataExtension).IsAssignableFrom(t))
                        {
                            OtaExtensionUtil.OtaExtensionTypeInfo extensionInfo = new OtaExtensionUtil.OtaExtensionTypeInfo();
                            // Unlike plug-in files, the assembly full name is stored here, so
                            // these entries do not match a DLLName.
                            extensionInfo.plugIn = assembly.FullName;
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
                            otaExtensionTypeInfos.Add(extensionInfo);
                        }
                }
        }

        public Type GetOtaExtensionType(string name)
        {
            // Types from directly loaded assemblies take precedence over those found in plug-in
            // files; null when nothing matches.
            foreach (var extensionInfo in otaExtensionTypeInfos)
                if (extensionInfo.Name.Equals(name))
                    return extensionInfo.t;


            foreach (CPlugIn plugIn in AllPlugInsDictionary.Values)
                if (plugIn.HasOtaExtensionType(name))
                    return plugIn.GetOtaExtensionType(name);
            return null;
        }

        #endregion

        #region IXmlReaderWriter

        public string ErrorTitle { get; set; } = "Problem with PlugIns";
        public string ErrorMessage { get; set; } = "Unable to process the following PlugIn File(s): \r\n#DLLInfo#";
         
        public Dictionary<string, IPlugIn> ActivePlugInsDictionary { get; set; } = new Dictionary<string, IPlugIn> { };
        public Dictionary<string, IPlugIn> AllPlugInsDictionary { get; set; } = new Dictionary<string, IPlugIn> { };

        
        /// <summary>
        /// Each PlugIn element is registered and activated even when its file check failed, so a
        /// missing file is reported but still listed.
        /// </summary>
        public bool doLoadXML(XmlElement elPass, out string sPlugInLoadProblems)
        {
            _logger.Trace("doLoadXML::elPass(" + elPass.LogParam() + ")");

            bool lastLoadResult = false;
            bool fileVersionOK = true;
            StringBuilder sbTmpErr = new StringBuilder();

            string tmpVal = "";

            // Empty or absent attributes keep the current values, since GetAttribute gives an
            // empty string when missing.
            tmpVal = elPass.GetAttribute("ErrorTitle");
            if (tmpVal.Length > 0)
                ErrorTitle = tmpVal;

            // Load the error message portion
            tmpVal = elPass.GetAttribute("ErrorMessage");
            if (tmpVal.Length > 0)
                ErrorMessage = tmpVal;

            // Loop thru the plugin records
            foreach (XmlNode plugInNode in elPass.ChildNodes)
            {
                string message = ""; // Result from file load
                // Text, comment and whitespace nodes are skipped, as are elements with any other
                // name.
                if (plugInNode.NodeType == XmlNodeType.Element)
                {
                    XmlElement plugInElement = (XmlElement)plugInNode;

                    switch (plugInElement.Name)
                    {
                        case "PlugIn":
                            // Create a new PlugIn object
                            IPlugIn plugIn = new CPlugIn(this);
                            // Load the plugin
                            lastLoadResult = plugIn.doLoadXML(plugInElement, out message);
                            if (!lastLoadResult)
                            {
                                // Load of this signature failed, so keep the error message
                                fileVersionOK = false;
                                sbTmpErr.AppendLine(message);
                            }

                            plugIn = LoadPlugIn(plugIn);
                            // A plug-in already active by name causes Add to throw and stops the
                            // whole load.
                            ActivatePlugIn(plugIn);


                            break;
                    }
                }
            }

            sPlugInLoadProblems = sbTmpErr.ToString();
            // False once any plug-in failed its file check; the joined messages come back in
            // sPlugInLoadProblems.
            return fileVersionOK;
        }
        public void doSaveXML(XmlWriter writer, bool excludeUID)
        {
            _logger.Trace("doSaveXML::writer(" + writer.LogParam() + ")");

            // Write the starter element
            writer.WriteStartElement("PlugIns");

            writer.WriteAttributeString("ErrorTitle", ErrorTitle);
            writer.WriteAttributeString("ErrorMessage", ErrorMessage);

            // Loop thru the plugins and write the data
            foreach (IPlugIn plugIn in ActivePlugInsDictionary.Values)
            {
                plugIn.doSaveXML(writer, excludeUID);
            }

            // Close the starter element
            writer.WriteEndElement();
        }

        #endregion
        #endregion
    }
}
