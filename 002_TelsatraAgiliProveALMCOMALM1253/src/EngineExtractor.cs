using System;
using System.Reflection;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.IO.Compression;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Diagnostics;
using log4net;
using Telsatra.Analyzer.Log;

//Change Namespace to Analyze & Specific Project Versions
namespace Telsatra.AgiliProve.ALM.COM.ALM_12_53
{
    //Must be called to turn logging on for all functions and methods
    [AnalyzeLogging]
    [ComVisible(false)]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [SuppressMessage("ReSharper", "ArrangeMethodOrOperatorBody")]
    [SuppressMessage("ReSharper", "RedundantStringFormatCall")]
    public partial class EngineExtractor

    {
        //not pretty, but I need to get the proper logger type.

        //Declare ILog - declaring names like this avoids collision with the class/file name
        //Declare as static so one instance servers entire AppDomain
        private static ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);

        private enum OTA_ATTACH_NAME_TYPE
        {
            REPOSITORY_NAME,
            ORIGINAL_NAME
        }

        private const string MainEngineDll = "AgiliProve.ALM.Integration.dll";
        private const string MainEngineClass = "Telsatra.AgiliProve.ALM.Integration.Service.AlmContext";
        private const string MainEngineClass_Legacy = "BravoTia.AgiliProve.ALM.Integration.Service.AlmContext";
        private const string TestingEngineDll = "AgiliProve.ALM.Integration.Testing.dll";
        private const string TestingEngineClass = "Telsatra.AgiliProve.ALM.Integration.Testing.Service.AlmContext";
        private const string TestingEngineClass_Legacy = "BravoTia.AgiliProve.ALM.Integration.Testing.Service.AlmContext";

        private const string StartingVersionDelimiter = "@";
        private const string EndingVersionDelimeter = "!";

        /// <summary>
        /// Creates the engine instance for the given connection
        /// </summary>
        /// <param name="otaTDConn"></param>
        /// <returns></returns>
        public object CreateEngineInstance(Mercury.TD.Client.Ota.QC9.TDConnection otaTDConn)
        {
            _logger.Trace($"CreateEngineInstance::otaTDConn({otaTDConn.LogParam()})");

            var omitEngineExtraction = false;
            var loadOverride = false;
            var isTesting = false;
            var localLocation = "";

            Assembly assemblyRef;
            //Test if running from Server Project (when we are in that case engine should already be loaded)
            var isAssemblyLoaded = IsAssemblyLoaded(out assemblyRef);
         
            // CORE-9075: Allow local enging by site parameter setting
            var pLocalEng = otaTDConn["AGILIPROVE_LOCAL_ENGINE"];
            if (!string.IsNullOrEmpty(pLocalEng))
            {
                // Only the first character is checked, ignoring case, so "Y", "yes" and "y" all
                // force the local engine.
                if (pLocalEng[0].ToString().ToUpper().Equals("Y"))
                {
                    omitEngineExtraction = true;
                }
            }

            //Check whether Shift+Ctrl is pressed (Manully overriding which engine to run)
            if ((Control.ModifierKeys & Keys.Shift) == Keys.Shift && (Control.ModifierKeys & Keys.Control) == Keys.Control)
                //Select if builtin engine should be used
                if (!isAssemblyLoaded)
                {
                    if (omitEngineExtraction)
                    {
                        MessageBox.Show("Site parameter to force local is set, you can't select which engine to run.", "Option not Available", MessageBoxButtons.OK);
                    }
                    else
                    {
                        //select list of directories
                        List<EngineLocation> engineList = GetEngineLists();

                        //open engine form
                        new frmEngineSelection(engineList).ShowDialog();
                    }
                }
                else
                {
                    var checkAssemblyRef = assemblyRef.GetType(MainEngineClass);
                    try
                    {
                        MessageBox.Show("Engine Assembly is already loaded from \"" + checkAssemblyRef.Assembly.Location + "\".  You can't select a new location.  Please close instance and try again.", "Assembly Already Loaded", MessageBoxButtons.OK , MessageBoxIcon.Information);
                    }
                    catch (Exception err)
                    {
                        MessageBox.Show("Exception: " + err.ToString());
                    }
                }

            //Decide if to use the default Engine
            if (omitEngineExtraction)
            {
                // A forced local engine always loads from the folder of this executing assembly,
                // never the testing engine.
                loadOverride = true;
                isTesting = false;
                localLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }
            else
            {
                loadOverride = Properties.Settings.Default.OverrideEngine;
                isTesting = Properties.Settings.Default.TestingEngine;
                localLocation = Properties.Settings.Default.EngineLocation;
            }

            if (isAssemblyLoaded)
            {
                _logger.Trace("isAssemblyLoaded was true");

                //When testing, simply take the location from the module that is already attached to the Application Domain
                if (isTesting)
                {
                    // Takes the directory of the loaded engine without a trailing backslash. For
                    // example, "C:\Eng\AgiliProve.ALM.Integration.dll" gives "C:\Eng".
                    // SetupPlugIns adds the separators itself.
                    var currentEngineLoc = assemblyRef.Location.getTextBeforeLast("\\");
                    var returnObj = assemblyRef.CreateInstance(TestingEngineClass);
                    // Assembly.CreateInstance returns null when the type name is not found, so a
                    // null here means the assembly uses the older namespace.
                    if (returnObj == null) returnObj = assemblyRef.CreateInstance(TestingEngineClass_Legacy);
                    return returnObj;
                }
                else
                {
                    var currentEngineLoc = assemblyRef.Location.getTextBeforeLast("\\");
                    SetupPlugIns(currentEngineLoc, otaTDConn);
                    var returnObj = assemblyRef.CreateInstance(MainEngineClass);
                    if (returnObj == null) returnObj = assemblyRef.CreateInstance(MainEngineClass_Legacy);
                    return returnObj;
                }
            }
            else
            {
                _logger.Trace("isAssemblyLoaded was false");

                // CORE-9075: I changed the loadOverride to use this logic, the required folders must exist
                if (loadOverride && Directory.Exists(localLocation))
                {
                    SetupPlugIns(localLocation, otaTDConn);
                    if (isTesting) // if this is a TESTING instance, don't load stuff
                    {
                        _logger.Trace($"Loading Testing Engine Assembly: {localLocation}\\AgiliProve.ALM.Integration.Testing.dll");
                        var ptr = Assembly.LoadFrom(localLocation + "\\" + TestingEngineDll);
                        _logger.Trace($"Creating Engine: {TestingEngineClass}");
                        var returnObj = ptr.CreateInstance(TestingEngineClass);
                        if (returnObj == null) returnObj = ptr.CreateInstance(TestingEngineClass_Legacy);
                        return returnObj;
                    }
                    else
                    {
                        _logger.Trace($"Loading Engine Assembly: {localLocation}\\AgiliProve.ALM.Integration.dll");
                        var ptr = Assembly.LoadFrom(localLocation + "\\" + MainEngineDll);
                        _logger.Trace($"Creating Engine: {MainEngineClass}");
                        var returnObj = ptr.CreateInstance(MainEngineClass);
                        if (returnObj == null) returnObj = ptr.CreateInstance(MainEngineClass_Legacy);
                        return returnObj;
                    }
                }
                else
                {
                    _logger.Trace("loading Default");
                    var returnObj = LoadDefaultEngine(otaTDConn);
                    return returnObj;
                }
            }
        }

        public string PlugInPath { get; set; }

        /// <summary>
        /// Setup PlugIn Update Functions
        /// </summary>
        /// <param name="rootPath"></param>
        /// <param name="otaTDConn"></param>
        private void SetupPlugIns(string rootPath, Mercury.TD.Client.Ota.QC9.TDConnection otaTDConn)
        {
            _logger.Trace($"SetupPlugIns::rootPath({rootPath.LogParam()})  otaTDConn({otaTDConn.LogParam()})");

            //Setup local plugin directory location
            if (Directory.Exists(rootPath + "\\PlugIns\\"))
            {
                // A PlugIns folder next to the engine takes precedence, and in that case nothing
                // is downloaded.
                PlugInPath = rootPath + "\\PlugIns\\";
            }
            else
            {
                // This folder is per domain and project, e.g. "C:\Eng\DOM__PROJ\". Like the
                // PlugIns branch, it always ends with a backslash, because callers append file
                // names to PlugInPath directly.
                PlugInPath = rootPath + "\\" + otaTDConn.DomainName + "__" + otaTDConn.ProjectName + "\\";
                DownloadPlugIns(otaTDConn);
            }
            
        }

        private void EnsurePlugInPath()
        {
            _logger.Trace("EnsurePlugInPath::");

            // Directory.CreateDirectory also creates any missing parent folders.
            if (!Directory.Exists(PlugInPath))
                Directory.CreateDirectory(PlugInPath);
        }

        private bool IsAssemblyLoaded(out Assembly assemblyRef)
        {
            _logger.Trace("IsAssemblyLoaded::");
            //Load a new instance of the Main Engine
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly assembly in assemblies)
            {
                try
                {
                    // The check matches on file name only, for either the main or the testing DLL,
                    // and returns the first match. Location can throw for in-memory or dynamic
                    // assemblies, which is why each check is wrapped.
                    if (assembly.Location.getTextAfterLast("\\") == MainEngineDll || assembly.Location.getTextAfterLast("\\") == TestingEngineDll)
                    {
                        assemblyRef = assembly;
                        return true;
                    }
                }
                catch
                {
                    //do nothing, not all dll's will be checkable. don't stop running
                }
            }

            assemblyRef = null;
            return false;
        }

        private void RenameLocalPlugin(string SourceFileName, string TargetFileName, string sFilePath)
        {
            _logger.Trace($"RenameLocalPlugin::SourceFileName({SourceFileName.LogParam()})  TargetFileName({TargetFileName.LogParam()})  sFilePath({sFilePath.LogParam()})");

            try
            {
                System.IO.File.Move(sFilePath + SourceFileName, sFilePath + TargetFileName);
            }

            catch (System.UnauthorizedAccessException Err)
            {
                // Both handlers wrap the failure with the same message and keep the original
                // exception as the inner exception.
                throw (new Exception("Problem initializing updated Rule part from Server." + "Attempting to rename " + SourceFileName + " to " + TargetFileName, Err));
            }
            catch (Exception Err)
            {
                throw (new Exception("Problem initializing updated Rule part from Server." + "Attempting to rename " + SourceFileName + " to " + TargetFileName, Err));
            }
        }

        private bool DownloadNeeded(string OriginalAttachmentName)
        {
            _logger.Trace($"DownloadNeeded::OriginalAttachmentName({OriginalAttachmentName.LogParam()})");

            var PluginClassName = GetDLLName(OriginalAttachmentName);
            string PluginFileSpec = PlugInPath + PluginClassName;
            // A missing local file always needs a download, so the version check only runs on
            // existing files.
            if (!System.IO.File.Exists(PluginFileSpec))
                return true;
            var VersionString = GetServerVersion(OriginalAttachmentName);
            System.Diagnostics.FileVersionInfo vfInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(PluginFileSpec);
            var VersionString_Local = vfInfo.FileVersion;
            if (VersionString.Equals(VersionString_Local))
            {
                return false;
            }

            return true;
        }

        // CORE-8030: 12.5 Engine Optimization
        // do not allow external access
        internal string GetDLLName(string OriginalAttachmentName)
        {
            _logger.Trace($"GetDLLName::OriginalAttachmentName({OriginalAttachmentName.LogParam()})");

            // Anything after the first "!" is reduced to a bare file name. For example,
            // "@1.0!Sub\Foo.dll" gives "Foo.dll". If there is no "!", the result is "".
            return Path.GetFileName(OriginalAttachmentName.getTextAfter(EndingVersionDelimeter));
        }

        // CORE-8030: 12.5 Engine Optimization
        // do not allow external access
        internal string GetServerVersion(string PluginAsAttachmentName)
        {
            _logger.Trace($"GetServerVersion::PluginAsAttachmentName({PluginAsAttachmentName.LogParam()})");

            // "@1.0!Foo.dll" becomes "1.0!Foo.dll" here and then "1.0". If either delimiter is
            // missing, the result is "".
            var sAfterStart = PluginAsAttachmentName.getTextAfter(StartingVersionDelimiter);
            return sAfterStart.getTextBefore(EndingVersionDelimeter);
        }

        private Mercury.TD.Client.Ota.QC9.Req GetRootRequirementReference(Mercury.TD.Client.Ota.QC9.TDConnection otaTDConn)
        {
            _logger.Trace($"GetRootRequirementReference::otaTDConn({otaTDConn.LogParam()})");

            dynamic OTAReqFactory = otaTDConn.ReqFactory;
            // Item 0 of the requirement factory is taken as the root requirement.
            Mercury.TD.Client.Ota.QC9.Req OTARootReq = OTAReqFactory[0];

            return OTARootReq;
        }
        private Mercury.TD.Client.Ota.QC9.List GetRequirementAttachments(Mercury.TD.Client.Ota.QC9.Req OTARootReq)
        {
            _logger.Trace($"GetRequirementAttachments::OTARootReq({OTARootReq.LogParam()})");

            dynamic OTAAttachmentFactory = OTARootReq.Attachments;
            //God forbid there is anything but requirement
            Mercury.TD.Client.Ota.QC9.List OTAAttachmentList = OTAAttachmentFactory.NewList("");
            return OTAAttachmentList;
        }

        private void CheckLocalPluginIsNotInUse(string PluginFileSpec)
        {
            _logger.Trace($"CheckLocalPluginIsNotInUse::PluginFileSpec({PluginFileSpec.LogParam()})");

            if (!File.Exists(PluginFileSpec))
                return;

            // This probes whether the plug-in is locked without changing it. The file is copied
            // aside, then the original is deleted, which fails if the file is loaded elsewhere.
            // Finally the copy is moved back under the original name.
            var GUID = System.Guid.NewGuid() ;
            var Temp_Dll_FileSpec = PlugInPath + GUID.ToString() + ".tmp";
            // The GUID name keeps the temporary copy from colliding with any existing file,
            // because File.Copy throws when the target exists.
            File.Copy(PluginFileSpec, Temp_Dll_FileSpec);

            try
            {
                File.Delete(PluginFileSpec);
            }
            catch (IOException Ex)
            {
                // The temporary copy is removed on every failure path, so a locked plug-in leaves
                // only its original file behind.
                File.Delete(Temp_Dll_FileSpec);
                throw new Exception("AgiliProve is not able to initialize updated behavior from the server project. " + "\nThis is typically caused by local customization files ('Plugins') being used" + "\nin another session.", Ex);

            }
            catch (UnauthorizedAccessException Ex)
            {
                File.Delete(Temp_Dll_FileSpec);
                throw new Exception("AgiliProve is not able to initialize updated behavior from the server project. " + "\nThis is typically caused by local customization files ('Plugins') being used" + "\nin another session.", Ex);
            }
            catch (Exception Ex)
            {
                File.Delete(Temp_Dll_FileSpec);
                throw new Exception("AgiliProve is not able to initialize updated behavior from the server project. " + "\nThis is typically caused by local customization files ('Plugins') being used" + "\nin another session.", Ex);
            }

            // Between the delete and this move, the plug-in file does not exist at its path.
            System.IO.File.Move(Temp_Dll_FileSpec, PluginFileSpec);
        }

        private bool AttachmentIsEngine(string OriginalAttachmentName)
        {
            _logger.Trace($"AttachmentIsEngine::OriginalAttachmentName({OriginalAttachmentName.LogParam()})");

            //Ensure that Engine attachment is ZIP
            var LowerTypeText = OriginalAttachmentName.ToLower();
            // Lowering the case does not affect "@" or "!". "engine.zip" has no leading dot, so
            // any name ending in those letters matches, e.g. "@1.0!MyEngine.zip".
            if (LowerTypeText.EndsWith("engine.zip") && LowerTypeText.StartsWith(StartingVersionDelimiter) && LowerTypeText.Contains(EndingVersionDelimeter))
            {
                return true;
            }
            return false;
        }

        private bool AttachmentIsPlugIn(string OriginalAttachmentName)
        {
            _logger.Trace($"AttachmentIsPlugIn::OriginalAttachmentName({OriginalAttachmentName.LogParam()})");

            //Ensure that plug-in attachment is DLL
            var LowerTypeText = OriginalAttachmentName.ToLower();
            if (LowerTypeText.EndsWith(".dll") && LowerTypeText.StartsWith(StartingVersionDelimiter) && LowerTypeText.Contains(EndingVersionDelimeter))
            {
                return true;
            }
            return false;
        }

        private bool DownloadNeeded(string engineLocation, string versionNumber)
        {
            _logger.Trace($"DownloadNeeded::engineLocation({engineLocation.LogParam()})  versionNumber({versionNumber.LogParam()})");

            // engineLocation must already end with a separator, because the DLL name is appended
            // to it directly.
            if (File.Exists(engineLocation + MainEngineDll))
            {
                //Compair Version Numbers                
                System.Diagnostics.FileVersionInfo vfInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(engineLocation + MainEngineDll);
                if (vfInfo.FileVersion.Equals(versionNumber))
                    return false;
            }
            return true;
        }

        private void DownloadAndUnpack(string engineLocation, Mercury.TD.Client.Ota.QC9.Attachment otaAttachment, string repositoryName, string originalAttachmentName)
        {
            _logger.Trace($"DownloadAndUnpack::engineLocation({engineLocation.LogParam()})  otaAttachment({otaAttachment.LogParam()})  repositoryName({repositoryName.LogParam()})  originalAttachmentName({originalAttachmentName.LogParam()})");

            var sRemoteFileName = "";
            // The returned path is treated as the folder that holds the downloaded file, which is
            // stored under its repository file name.
            otaAttachment.Load(true, ref sRemoteFileName);

            //rename the remote file name to the local file name
            var localFileName = Path.GetFileName(originalAttachmentName);
            // File.Copy throws if the ZIP already exists under engineLocation. ExtractToDirectory
            // also throws if any extracted file already exists, so this step expects a folder
            // without these files.
            System.IO.File.Copy(sRemoteFileName + "\\" + Path.GetFileName(repositoryName), engineLocation + localFileName);

            //unpack the local file
            ZipFile.ExtractToDirectory(engineLocation + localFileName, engineLocation);
        }

        private List<EngineLocation> GetEngineLists()
        {
            _logger.Trace("GetEngineLists::");

            List<EngineLocation> aList = new List<EngineLocation>();

            // Every subfolder of this per-user folder is offered as a selectable engine, whether
            // or not it holds an engine DLL.
            string engineAppDataRootPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\" + @"Telsatra_AgiliProve\ALM_12_53\";
            if (!Directory.Exists(engineAppDataRootPath))
            {
                Directory.CreateDirectory(engineAppDataRootPath);
            }

            // look for plugin locations to add to the list
            foreach (var direct in Directory.GetDirectories(engineAppDataRootPath))
            {
                var loc = new EngineLocation();
                loc.Name = direct.getTextAfterLast(@"\");
                loc.Location = direct;
                aList.Add(loc);
            }

            // see if there is a local file eng
            string localOverride = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); ;
            if (File.Exists(localOverride + @"\" + MainEngineDll))
            {
                // add to the list
                System.Diagnostics.FileVersionInfo vfInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(localOverride + @"\" + MainEngineDll);

                var loc = new EngineLocation();
                loc.Name = "[[ Local <" + vfInfo.FileVersion + ">]]";
                loc.Location = localOverride;
                // Local entries are inserted at the front. Because Testing is inserted last, the
                // final order is Testing, then Local, then the app-data folders. Both local
                // entries point to the same folder.
                aList.Insert(0,loc);
            }
            if (File.Exists(localOverride + @"\" + TestingEngineDll))
            {
                var loc = new EngineLocation();
                loc.Name = "[[ Testing ]]";
                loc.Location = localOverride;
                aList.Insert(0, loc);
            }
            return aList;
        }

    }

    /// <summary>
    /// One entry in the engine selection list, with a display name and the folder it loads from.
    /// </summary>
    public class EngineLocation
    {
        public string Name = "";
        public string Location = "";
    }
}

namespace Telsatra.AgiliProve.ALM.COM.ALM_12_53
{
    public static class ExtMethods
    {
        public static string LogParam(this object param)
        {
            // A null argument logs as an empty string instead of throwing.
            if (param == null) return "";
            return param.ToString();
        }

        public static string LogFields(dynamic fields)
        {
                if (fields == null) return "";
            try
            {
                // Objects without a usable Count property log as "" instead of throwing.
                return "Fields(Count=" + fields.Count.ToString() + ")";
            }
            catch
            {
                return "";
            }
            

        }
        /// <summary>
        ///  Return the substring found before the given char sequence.  If the char seq is not
        ///  found, an empty string is returned.
        /// </summary>
        /// <param name="s"></param>
        /// <param name="sBefore"></param>
        /// <returns></returns>
        public static string getTextBefore(this string s, string sBefore)
        {
            int iFirstBefore = s.IndexOf(sBefore);
            // Unlike String.Split, a missing sequence gives "" rather than the whole string. For
            // example, "1.0!x" with "!" gives "1.0".
            if (iFirstBefore >= 0) return s.Substring(0, iFirstBefore);
            return "";
        }

        /// <summary>
        ///  Return the substring found before the last instance of the given character sequence.
        ///  If the char seq is not found, an empty string is returned.
        /// </summary>
        /// <param name="s"></param>
        /// <param name="sBefore"></param>
        /// <returns></returns>
        public static string getTextBeforeLast(this string s, string sBefore)
        {
            int iLastBefore = s.LastIndexOf(sBefore);
            // "C:\a\b.dll" with "\" gives "C:\a".
            if (iLastBefore >= 0) return s.Substring(0, iLastBefore);
            return "";
        }

        /// <summary>
        ///  Return the substring found after the given char sequence.  If the char seq is not
        ///  found, an empty string is returned.
        /// </summary>
        /// <param name="s"></param>
        /// <param name="sAfter"></param>
        /// <returns></returns>
        public static string getTextAfter(this string s, string sAfter)
        {
            int iFirstAfter = s.IndexOf(sAfter);

            if (iFirstAfter == -1)
                return "";
            // A sequence found at the very end gives "", the same as one that is not found.
            if (s.Length > iFirstAfter + sAfter.Length)
                return s.Substring(iFirstAfter + sAfter.Length);
            return "";
        }

        /// <summary>
        ///  Return the substring found after the last instance of the given char sequence.  If the char seq is not
        ///  found, an empty string is returned.
        /// </summary>
        /// <param name="s"></param>
        /// <param name="sAfter"></param>
        /// <returns></returns>
        public static string getTextAfterLast(this string s, string sAfter)
        {
            var iLastAfter = s.LastIndexOf(sAfter);
            if (iLastAfter == -1)
                return "";
            // "C:\a\b.dll" with "\" gives "b.dll". A trailing "\" gives "".
            if (s.Length > iLastAfter + sAfter.Length)
                return s.Substring(iLastAfter + sAfter.Length);

            return "";
        }

        /// <summary>
        ///  Return the string found between the first instance of the given char seqs.  If the char seqs are not
        ///  found, an empty string is returned.
        /// </summary>
        /// <param name="s"></param>
        /// <param name="sFirst"></param>
        /// <param name="sSecond"></param>
        /// <returns></returns>
        public static string getTextBetween(this string s, string sFirst, string sSecond)
        {
            // "@1.0!x" with "@" and "!" gives "1.0". If either sequence is missing, the result is
            // "".
            return getTextBefore(getTextAfter(s, sFirst), sSecond);
        }
    }
}
