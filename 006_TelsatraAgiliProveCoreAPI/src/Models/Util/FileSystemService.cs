/*
 * Writes a string to a file with a StreamWriter, creating the file or overwriting an existing one.
 */
using Telsatra.AgiliProve.Core.API.Interfaces.Util;
using System;
using System.IO;

namespace Telsatra.AgiliProve.Core.API.Models.Util
{
    public class FileSystemService : IFileSystemService
    {
        public void SaveFile(string fileName, string fileContents)
        {
            try
            {
                FileInfo fileInfo = new FileInfo(fileName);
                using (TextWriter tw = new StreamWriter(fileInfo.FullName))
                {
                    // WriteLine adds a trailing newline after the contents.
                    tw.WriteLine(fileContents);
                }
            }
            catch (Exception eX)
            {
                // Rethrows the original exception with its stack intact, so callers still receive
                // the failure.
                throw;
            }
        }
    }
}
