/*
 * A server task record with a read-only id, status, type, name, owner and extra info. It holds the
 * ITaskInfo that defines it and timestamps for creation, start, last change and completion.
 */
using Telsatra.AgiliProve.Core.API.Enums.ServerTask;
using System;

namespace Telsatra.AgiliProve.Core.API.Interfaces.ServerTask
{

    public interface ITaskEntity
    {
        string Id { get; }

        TaskEntityStatus Status { get; set; }

        string AddlInfo { get; set; }

        string Type { get; set; }

        string Name { get; set; }

        string Owner { get; set; }

        ITaskInfo TaskInfo { get; set; }

        DateTime CreationDateTime { get; set; }

        DateTime StartDateTime { get; set; }

        DateTime ModifiedDateTime { get; set; }

        DateTime CompleteDateTime { get; set; }
    }

}
