/*
 * Writes string contents to a named file.
 */
namespace Telsatra.AgiliProve.Core.API.Interfaces.Util
{
    public interface IFileSystemService
    {
        void SaveFile(string fileName, string fileContents);
    }

}
