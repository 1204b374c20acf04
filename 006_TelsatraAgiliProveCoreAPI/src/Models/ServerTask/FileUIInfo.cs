/*
 * UI info for a file parameter, holding a file name and filter. ValidateParam accepts any task
 * info by returning true.
 */
using Telsatra.AgiliProve.Core.API.Interfaces.ServerTask;

namespace Telsatra.AgiliProve.Core.API.Models.ServerTask
{
    public class FileUIInfo : IParamUIInfo
    {
        public string FileName { get; set; } = "";
        public string FileFilter { get; set; } = "";

        public bool ValidateParam(ITaskInfo taskInfo)
        {
            return true;
        }

    }
}
