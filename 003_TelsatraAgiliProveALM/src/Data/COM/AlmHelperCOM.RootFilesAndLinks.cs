/*
 * Works against the ALM OTA COM API to classify bug links by what links them, read customization
 * lists, build e-mail recipient lists from users and groups, and copy or read common-settings
 * categories. It also manages the file attachments on the requirement at index 0 of the
 * requirement factory, which these methods treat as the requirements root folder. Downloading
 * fetches each stored file into a client folder and renames it to its original name. Every
 * attachment name passes the plain-file-name check before it is joined to a folder path, so folder
 * paths must already end with a separator.
 */
using Telsatra.Analyzer.Log;
using System.Collections.Generic;
using System;
using Telsatra.AgiliProve.ALM.Data.Model;
using Telsatra.AgiliProve.Core.API.Extensions;
using System.IO;
using Mercury.TD.Client.Ota.QC9;
using System.Linq;
using System.Dynamic;
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmHelperCOM : IAlmHelper, IDisposable
    {
        /// <summary>
        /// Static, so one logger named after the declaring type's full name serves every instance.
        /// </summary>
        private static log4net.ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

        #region INTERNAL_METHODS

        #region Link set

        /// <summary>
        /// Each Check*Link method tests only the runtime COM type of LinkedByEntity, so a link
        /// qualifies by the kind of entity on that side alone.
        /// </summary>
        private bool CheckReqBugLink(Link otaLink)
        {
            _logger.Trace(nameof(CheckReqBugLink) + "::" + nameof(otaLink) + "(" + otaLink.LogParam() + ")");
            return otaLink.LinkedByEntity is Req;
        }
        private bool CheckBugBugLink(Link otaLink)
        {
            _logger.Trace(nameof(CheckBugBugLink) + "::" + nameof(otaLink) + "(" + otaLink.LogParam() + ")");
            return otaLink.LinkedByEntity is Bug;
        }
        private bool CheckRunBugLink(Link otaLink)
        {
            _logger.Trace(nameof(CheckRunBugLink) + "::" + nameof(otaLink) + "(" + otaLink.LogParam() + ")");
            return otaLink.LinkedByEntity is Run;
        }

        private bool CheckStepBugLink(Link otaLink)
        {
            _logger.Trace(nameof(CheckStepBugLink) + "::" + nameof(otaLink) + "(" + otaLink.LogParam() + ")");
            return otaLink.LinkedByEntity is Step;
        }

        private bool CheckTestBugLink(Link otaLink)
        {
            _logger.Trace(nameof(CheckTestBugLink) + "::" + nameof(otaLink) + "(" + otaLink.LogParam() + ")");
            return otaLink.LinkedByEntity is Test;
        }

        private bool CheckTestCyclBugLink(Link otaLink)
        {
            _logger.Trace(nameof(CheckTestCyclBugLink) + "::" + nameof(otaLink) + "(" + otaLink.LogParam() + ")");
            return otaLink.LinkedByEntity is TSTest;
        }

        private bool CheckTestSetBugLink(Link otaLink)
        {
            _logger.Trace(nameof(CheckTestSetBugLink) + "::" + nameof(otaLink) + "(" + otaLink.LogParam() + ")");
            return otaLink.LinkedByEntity is TestSet;
        }

        #endregion

        #region Customization

        /// <summary>
        /// Walks connection, then Customization, then Lists, and indexes by name; the casts throw
        /// InvalidCastException if the API returns another object type.
        /// </summary>
        private CustomizationList GetCustomizationList(string listName)
        {
            _logger.Trace(nameof(GetCustomizationList) + "::" + nameof(listName) + "(" + listName.LogParam() + ")");
            var otaCustomization = (Customization)otaTDConn.Customization;
            var otaCustomizationLists = (CustomizationLists)otaCustomization.Lists;
            var otaCustomizationList = (CustomizationList)otaCustomizationLists[listName];
            return otaCustomizationList;
        }

        /// <summary>
        /// Both inputs are split on commas with empty entries dropped but not trimmed. With queue
        /// set, users "ann,[QA],bob" and groups "Dev" give users [ann, bob] and groups [Dev, QA];
        /// group members are then appended. Names taken directly from users are not checked for
        /// duplicates; only group members and bracketed queue names are.
        /// </summary>
        private static List<string> GetUserListForEmail(Customization otaCustomization, string users, string groups, bool queue)
        {
            _logger.Trace(nameof(GetUserListForEmail) + "::" + nameof(otaCustomization) + "(" + otaCustomization.LogParam() + ")" + "  " + nameof(users) + "(" + users.LogParam() + ")" + "  " + nameof(groups) + "(" + groups.LogParam() + ")" + "  " + nameof(queue) + "(" + queue.LogParam() + ")");
            List<string> user_list = new List<string>();

            List<string> group_list = groups.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();
            List<string> extracted_user_list  = users.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();

            var otaUsersGroups = (CustomizationUsersGroups)otaCustomization.UsersGroups;
            if (queue)
            {
                // Need to extract dynamic queue string - "[QueueName]" from the users list.
                foreach (string item in extracted_user_list)
                {
                    if (item.StartsWith("[") && item.EndsWith("]"))
                    {
                        string qname = StringExtensions.GetTextBetween(item, "[", "]");
                        if (!group_list.Contains(qname))
                            group_list.Add(qname);
                    }
                    else
                    {
                        user_list.Add(item);
                    }
                }
            }
            else
            {
                // No special characters - add all users to email.
                user_list.AddRange(extracted_user_list);
            }

            foreach (string strQueueName in group_list) // just the queue name
            {
                try
                {
                    // Any failure looking up a group or reading its members is swallowed, so an
                    // unknown group adds nobody and the remaining groups are still processed.
                    var otaUsersGroup = (CustomizationUsersGroup)otaUsersGroups[strQueueName];
                    List otaTDUsers = otaUsersGroup.UsersList();
                    int numUsers = otaTDUsers.Count;
                    // The OTA List is indexed from 1 to Count inclusive.
                    for (int j = 1; j <= numUsers; j++)
                    {
                        var otaUserGroup = (CustomizationUser)otaTDUsers[j];
                        if (!user_list.Contains(otaUserGroup.Name))
                            user_list.Add(otaUserGroup.Name); //dynamic user list or users in group            
                    }
                }
                catch
                { continue; }
            }

            return user_list;
        }

        #endregion

        #region Requirements

        /// <summary>
        /// Every root-folder attachment method below starts from this requirement.
        /// </summary>
        private Req GetRootRequirementReference()
        {
            _logger.Trace(nameof(GetRootRequirementReference) + "::");
            var otaReqFactory = (ReqFactory)_otaTDConn.ReqFactory;
            var otaReq = (Req)otaReqFactory[0];
            return otaReq;
        }

        /// <summary>
        /// Opens the same category on both connections and copies each source entry whose value
        /// differs, treating null as empty on both sides. With force false nothing is written.
        /// Entries that exist only in the target are left as they are. If any step throws, the
        /// Close calls are skipped and the exception propagates unchanged.
        /// </summary>
        private void CopyCommonSettingsCategory(IAlmHelper targetConnection, string categoryName, bool force = true)
        {
            _logger.Trace(nameof(CopyCommonSettingsCategory) + "::" + nameof(targetConnection) + "(" + targetConnection.LogParam() + ")" + "  " + nameof(categoryName) + "(" + categoryName.LogParam() + ")" + "  " + nameof(force) + "(" + force.LogParam() + ")");
            try
            {
                Settings settings = otaTDConn.CommonSettings;
                Settings targetSettings = targetConnection.otaTDConn.CommonSettings;

                settings.Open(categoryName);
                targetSettings.Open(categoryName);

                foreach (string entry in settings.EnumItems)
                {
                    string sourceValue = settings[entry] ?? "";
                    string targetValue = targetSettings[entry] ?? "";

                    // The non-short-circuit & evaluates the comparison even when force is false;
                    // the outcome equals &&.
                    if (!targetValue.Equals(sourceValue) & force)
                    {
                        targetSettings[entry] = sourceValue;
                        // Posting after each changed entry writes that entry before the next one
                        // is compared.
                        targetSettings.Post();
                    }
                }

                settings.Close();
                targetSettings.Close();
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// Returns the OTA list from the requirement's own attachment factory; callers enumerate it
        /// with foreach.
        /// </summary>
        private List GetRequirementAttachments(Req otaReq)
        {
            _logger.Trace(nameof(GetRequirementAttachments) + "::" + nameof(otaReq) + "(" + otaReq.LogParam() + ")");
            var otaAttachmentFactory = (AttachmentFactory)otaReq.Attachments;
            List otaAttachmentList = otaAttachmentFactory.NewList("");
            return otaAttachmentList;
        }



        /// <summary>
        /// Accepts only a bare name. For example, "a.txt" is returned unchanged, while "sub\a.txt"
        /// or "..\x" throws because Path.GetFileName strips the directory part and the result no
        /// longer matches. Null, empty, "." and ".." are rejected explicitly.
        /// </summary>
        private static string GetPlainFileName(string fileName)
        {
            if (string.IsNullOrEmpty(fileName) || fileName == "." || fileName == ".." || Path.GetFileName(fileName) != fileName)
                throw new InvalidOperationException("Attachment file name is not a plain file name: " + fileName);
            return fileName;
        }

        /// <summary>
        /// Returns the upload folder under the user's temp path with a trailing backslash, creating
        /// it if needed. A creation failure is rethrown wrapped, with the path in the message.
        /// </summary>
        private string GetExtendedLocalPath()
        {
            _logger.Trace(nameof(GetExtendedLocalPath) + "::");
            string TempPath = Path.GetTempPath() + @"TD_AgiliProve\";
            TempPath += @"UploadPluginTmp\";
            if (!Directory.Exists(TempPath))
            {
                try
                {
                    Directory.CreateDirectory(TempPath);
                }
                catch (Exception e)
                {
                    throw new Exception("GetExtendedLocalPath unable to create directory:\n" + TempPath, e);
                }
            }
            return TempPath;
        }

        #endregion

        #endregion

        #region EXTERNAL_METHODS

        /// <summary>
        /// filePath is concatenated directly with the file name, so it needs a trailing separator.
        /// The result is always 0.
        /// </summary>
        internal int DownloadFilesFromRequirementsRootFolder(string filePath)
        {
            _logger.Trace("DownloadFilesFromRequirementsRootFolder::" + nameof(filePath) + "(" + filePath.LogParam() + ")");
            Req reqRootFolder = GetRootRequirementReference();
            List reqAttachments = GetRequirementAttachments(reqRootFolder);
            foreach (Attachment attachment in reqAttachments)
            {
                string fileName = GetPlainFileName(attachment[(int)OTA_ATTACH_NAME_TYPE.ORIGINAL_NAME]);
                string fullPath = filePath + fileName;
                // Removing an existing local copy first matters because File.Move in DownloadFile
                // throws when the destination file already exists.
                DeleteLocalFileIfExists(fullPath);
                DownloadFile(attachment, filePath);
            }
            return 0;
        }

        /// <summary>
        /// Deletes only if the file exists; any deletion error propagates to the caller.
        /// </summary>
        internal void DeleteLocalFileIfExists(string pluginFileSpec)
        {
            _logger.Trace(nameof(DeleteLocalFileIfExists) + "::" + nameof(pluginFileSpec) + "(" + pluginFileSpec.LogParam() + ")");
            if (File.Exists(pluginFileSpec))
            {
                try
                {
                    File.Delete(pluginFileSpec);
                }
                catch
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// The storage loads the repository-named file into filePath, and it is then renamed to the
        /// original name. For example, with filePath "C:\tmp\" and original name "spec.docx", the
        /// file ends up at "C:\tmp\spec.docx". Both names are validated before any file is touched.
        /// </summary>
        internal void DownloadFile(Attachment otaAttachment, string filePath)
        {
            _logger.Trace(nameof(DownloadFile) + "::" + nameof(otaAttachment) + "(" + otaAttachment.LogParam() + ")" + "  " + nameof(filePath) + "(" + filePath.LogParam() + ")");
            var otaStorage = (ExtendedStorage)otaAttachment.AttachmentStorage;
            otaStorage.ClientPath = filePath;
            List otaList = null;
            string StorageFileName = GetPlainFileName(otaAttachment[(int)OTA_ATTACH_NAME_TYPE.REPOSITORY_NAME]);
            bool FileNotFound = false;
            string RealFileName = GetPlainFileName(otaAttachment[(int)OTA_ATTACH_NAME_TYPE.ORIGINAL_NAME]);
            string StorageTypePath = otaStorage.LoadEx(StorageFileName, true, out otaList, out FileNotFound);
            // If the storage reports the file as missing, any partial file under the repository
            // name is removed before throwing, so the rename below never runs.
            if (FileNotFound)
            {
                if (File.Exists(filePath + StorageFileName)) File.Delete(filePath + StorageFileName);
                throw new InvalidOperationException("ALM reported an error occurred when downloading file: " + StorageFileName);
            }
            File.Move(filePath + StorageFileName, filePath + RealFileName);
        }


        /// <summary>
        /// Removes every attachment of the root requirement through the same factory that owns
        /// them.
        /// </summary>
        internal void ClearRootRequirementAttachments()
        {
            _logger.Trace(nameof(ClearRootRequirementAttachments) + "::");
            Req reqRootFolder = GetRootRequirementReference();
            var otaAttachmentFactory = (AttachmentFactory)reqRootFolder.Attachments;
            List reqAttachments = GetRequirementAttachments(reqRootFolder);
            foreach (Attachment otaAttachment in reqAttachments)
            {
                otaAttachmentFactory.RemoveItem(otaAttachment);
            }
        }

        /// <summary>
        /// AddItem with DBNull.Value creates a new attachment. FileName takes the local path to
        /// upload, the type marks it as a file attachment, and Post commits it.
        /// </summary>
        internal void UploadFileToRootRequirement(string fileName)
        {
            _logger.Trace(nameof(UploadFileToRootRequirement) + "::" + nameof(fileName) + "(" + fileName.LogParam() + ")");
            Req reqRootFolder = GetRootRequirementReference();
            var otaAttachmentFactory = (AttachmentFactory)reqRootFolder.Attachments;
            var otaReqAttachment = (Attachment)otaAttachmentFactory.AddItem(DBNull.Value);
            otaReqAttachment.FileName = fileName;
            otaReqAttachment.Type = (int)tagTDAPI_ATTACH_TYPE.TDATT_FILE;
            otaReqAttachment.Post();
        }

        /// <summary>
        /// Reads every entry of the category into a dictionary, mapping null values to empty
        /// strings. Dictionary.Add throws if an entry name repeats. The category is left open after
        /// the read.
        /// </summary>
        private Dictionary<string, string> GetAllSettings(Settings settings, string categoryName)
        {
            _logger.Trace(nameof(GetAllSettings) + "::" + nameof(settings) + "(" + settings.LogParam() + ")" + "  " + nameof(categoryName) + "(" + categoryName.LogParam() + ")");
            Dictionary<string, string> settingsDic = new Dictionary<string, string>();
            settings.Open(categoryName);
            foreach (string entry in settings.EnumItems)
            {
                string sourceValue = settings[entry] ?? "";
                settingsDic.Add(entry, sourceValue);
            }
            return settingsDic;
        }
        #endregion
    }
}
