/*
 * Checks a parameter against a task's ITaskInfo and returns whether it is valid.
 */
namespace Telsatra.AgiliProve.Core.API.Interfaces.ServerTask
{
    public interface IParamUIInfo
    {
        bool ValidateParam(ITaskInfo taskInfo);
    }



}
