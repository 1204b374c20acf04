/*
 * The same fields as ITaskEntity but without TaskInfo: read-only id, status, type, name, owner,
 * extra info and the four timestamps.
 */
using Telsatra.AgiliProve.Core.API.Enums.ServerTask;
using System;

namespace Telsatra.AgiliProve.Core.API.Interfaces.ServerTask
{

    public interface ITaskEntitySimple
    {
        string Id { get; }

        TaskEntityStatus Status { get; set; }

        string AddlInfo { get; set; }

        string Type { get; set; }

        string Name { get; set; }

        string Owner { get; set; }

        DateTime CreationDateTime { get; set; }

        DateTime StartDateTime { get; set; }

        DateTime ModifiedDateTime { get; set; }

        DateTime CompleteDateTime { get; set; }
    }

}
