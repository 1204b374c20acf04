/*
 * Builds folder and file paths that do not yet exist on disk, starting from a requested name under
 * a base folder and, when that name is taken, appending _01 up to _99. Both general methods make
 * sure the base folder ends in a separator, can shorten the name to a length limit, and throw
 * ArgumentException when the base folder is missing or all 99 suffixes are in use. Returned folder
 * paths end with a separator; file paths end with the extension.
 */
using System;
using System.IO;
using Telsatra.AgiliProve.Core.API.Extensions;

namespace Telsatra.AgiliProve.Core.API.Helpers
{
    public static class FolderFileHelper
    {
        ///<summary>
        /// Folder helper method to return unique string based on a starting requested folder name, with _## for uniqueness
        ///</summary>
        public static string GetUniqueFolder_MyDocuments(string folderName)
        {
            // Uses the Personal special folder as the base, with no length limit.
            return FolderFileHelper.GetUniqueFolder(Environment.GetFolderPath(Environment.SpecialFolder.Personal), folderName);
        }
        public static string GetUniqueFolder_Temp(string folderName, int maxItemLength = -1)
        {
            return FolderFileHelper.GetUniqueFolder(System.IO.Path.GetTempPath(), folderName, maxItemLength);
        }

        public static string GetUniqueFolder(string passBaseFolder, string folderName, int maxItemLength = -1)
        {
            if (!Directory.Exists(passBaseFolder))
            {
                throw new ArgumentException("Directory '" + passBaseFolder + "' does not exist");
            }
            string baseFolder = passBaseFolder;
            if (!baseFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseFolder = baseFolder + Path.DirectorySeparatorChar;
            }
            var truncatedFolderName = folderName;
            // When over the limit, keeps maxItemLength-1 characters and adds "_": limit 10 and
            // "ProjectAlpha" (12 chars) gives "ProjectAl_", exactly 10 long.
            if (maxItemLength > 0 && truncatedFolderName.Length > maxItemLength)
                truncatedFolderName = truncatedFolderName.Substring(0, maxItemLength - 1) + "_";
            if (!Directory.Exists(baseFolder + truncatedFolderName))
            {
                return baseFolder + truncatedFolderName + Path.DirectorySeparatorChar;
            }
            // Before suffixing, the name is cut to maxItemLength-3 so the name plus "_NN" still
            // fits: with limit 10, "ProjectAl_" becomes "Project" and candidates are "Project_01",
            // "Project_02" and so on. Limits of 4 or less skip this cut.
            if (maxItemLength > 4 && truncatedFolderName.Length > maxItemLength - 3)
                truncatedFolderName = truncatedFolderName.Substring(0, maxItemLength - 3);
            // Tries 01 through 99 in order and returns the first free one; the "00" format keeps
            // two digits.
            for (int i = 1; i < 100; i++)
            {
                var folderCheck = baseFolder + truncatedFolderName + "_" + i.ToString("00") + Path.DirectorySeparatorChar.ToString();
                if (!Directory.Exists(folderCheck))
                {
                    return folderCheck;
                }
            }
            throw new ArgumentException("Couldn't make unique Directory '" + passBaseFolder + folderName + "'");
        }

        public static string GetUniqueFileName(string passBaseFolder, string fileName, int maxItemLength = -1)
        {
            if (!Directory.Exists(passBaseFolder))
            {
                throw new ArgumentException("Directory '" + passBaseFolder + "' does not exist");
            }
            string baseFolder = passBaseFolder;
            if (!baseFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseFolder = baseFolder + Path.DirectorySeparatorChar;
            }

            // Name and extension are split so the limit and the suffix apply only to the part
            // before the extension, which is joined back with a dot.
            string justFileName = fileName.GetTextBeforeLast(".");
            string extension = fileName.GetTextAfterLast(".");
            var truncatedFileName = justFileName;
            // Same truncation rule as for folders; the extension does not count toward the limit.
            if (maxItemLength > 0 && truncatedFileName.Length > maxItemLength)
                truncatedFileName = truncatedFileName.Substring(0, maxItemLength - 1) + "_";
            if (!File.Exists(baseFolder + truncatedFileName + "." + extension))
            {
                return baseFolder + truncatedFileName + "." + extension;
            }
            if (maxItemLength > 4 && truncatedFileName.Length > maxItemLength - 3)
                truncatedFileName = truncatedFileName.Substring(0, maxItemLength - 3);
            for (int i = 1; i < 100; i++)
            {
                // For example, if "report.txt" exists, the first candidate is "report_01.txt".
                var fileCheck = baseFolder + truncatedFileName + "_" + i.ToString("00") + "." + extension;
                if (!File.Exists(fileCheck))
                {
                    return fileCheck;
                }
            }
            throw new ArgumentException("Couldn't make unique File Name '" + passBaseFolder + fileName + "'");
        }

    }
}
