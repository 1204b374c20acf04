/*
 * Defines a kind of server task: its name, UI module and module URL, and named parameters set and
 * read as strings. Execute, Verify and Delete each take the task entity. It also has
 * external-execution settings and an IsUsable check.
 */
using System.Collections.Generic;
using Telsatra.AgiliProve.Core.API.Enums.ServerTask;
using Telsatra.AgiliProve.Core.API.Models.ServerTask;


namespace Telsatra.AgiliProve.Core.API.Interfaces.ServerTask
{

    public interface ITaskInfo
    {
        string Name { get; }

        string UIModule { get; }
        string UIModuleUrl { get; }

        bool ExternalExecute { get; set; }

        string ExternalProcessID { get; set; }
 
        List<TaskParam> Params { get; }

        void Initialize();

        void SetValue(string name, string value);

        string GetValue(string name);

        void Execute(ITaskEntity taskEntity);

        TaskVerifyReturn Verify(ITaskEntity taskEntity);

        void Delete(ITaskEntity taskEntity);

        bool IsUsable();

    }





}
