using System;
using System.IO;
using System.Reflection;
using Telsatra.Analyzer.Log;

namespace Telsatra.AgiliProve.ALM.COM.ALM_12_53
{
    public partial class EngineExtractor
    {
        /// <summary>
        /// Creates the engine of the server project: the "@version!...engine.zip" attachment of the
        /// root requirement, unpacked into its version folder under
        /// %LOCALAPPDATA%\Telsatra_AgiliProve\ALM_12_53\ (downloaded again when the engine there has
        /// another file version). Returns null when the project holds no engine.
        /// </summary>
        private object LoadDefaultEngine(Mercury.TD.Client.Ota.QC9.TDConnection otaTDConn)
        {
            _logger.Trace($"LoadDefaultEngine::otaTDConn({otaTDConn.LogParam()})");

            foreach (Mercury.TD.Client.Ota.QC9.Attachment otaAttachment in GetRequirementAttachments(GetRootRequirementReference(otaTDConn)))
            {
                string originalName = otaAttachment[(int)OTA_ATTACH_NAME_TYPE.ORIGINAL_NAME];
                if (!AttachmentIsEngine(originalName))
                    continue;

                var versionNumber = GetServerVersion(originalName);
                var engineFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Telsatra_AgiliProve", "ALM_12_53", versionNumber);
                var engineLocation = engineFolder + Path.DirectorySeparatorChar;
                if (DownloadNeeded(engineLocation, versionNumber))
                {
                    if (Directory.Exists(engineFolder))
                        Directory.Delete(engineFolder, true);
                    Directory.CreateDirectory(engineFolder);
                    string repositoryName = otaAttachment[(int)OTA_ATTACH_NAME_TYPE.REPOSITORY_NAME];
                    DownloadAndUnpack(engineLocation, otaAttachment, repositoryName, originalName);
                }

                SetupPlugIns(engineFolder, otaTDConn);
                _logger.Trace($"Loading Engine Assembly: {engineLocation}{MainEngineDll}");
                var ptr = Assembly.LoadFrom(engineLocation + MainEngineDll);
                var returnObj = ptr.CreateInstance(MainEngineClass);
                if (returnObj == null) returnObj = ptr.CreateInstance(MainEngineClass_Legacy);
                return returnObj;
            }
            return null;
        }

        /// <summary>
        /// Brings the plug-ins of the server project ("@version!Name.dll" attachments of the root
        /// requirement) into PlugInPath as Name.dll, where the local copy is missing or has another
        /// file version.
        /// </summary>
        private void DownloadPlugIns(Mercury.TD.Client.Ota.QC9.TDConnection otaTDConn)
        {
            _logger.Trace($"DownloadPlugIns::otaTDConn({otaTDConn.LogParam()})");

            EnsurePlugInPath();
            foreach (Mercury.TD.Client.Ota.QC9.Attachment otaAttachment in GetRequirementAttachments(GetRootRequirementReference(otaTDConn)))
            {
                string originalName = otaAttachment[(int)OTA_ATTACH_NAME_TYPE.ORIGINAL_NAME];
                if (!AttachmentIsPlugIn(originalName) || !DownloadNeeded(originalName))
                    continue;

                var dllName = GetDLLName(originalName);
                string repositoryName = otaAttachment[(int)OTA_ATTACH_NAME_TYPE.REPOSITORY_NAME];
                repositoryName = Path.GetFileName(repositoryName);
                CheckLocalPluginIsNotInUse(PlugInPath + dllName);
                File.Delete(PlugInPath + dllName);

                var sRemoteFileName = "";
                otaAttachment.Load(true, ref sRemoteFileName);
                File.Copy(Path.Combine(sRemoteFileName, repositoryName), PlugInPath + repositoryName, true);
                RenameLocalPlugin(repositoryName, dllName, PlugInPath);
            }
        }
    }
}
