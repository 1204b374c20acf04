/*
 * A list of simple task entities, together with a TotalRecords count held as a long.
 */
using System.Collections.Generic;

namespace Telsatra.AgiliProve.Core.API.Interfaces.ServerTask
{

    public interface ITaskEntitySimpleBatch
    {
        long TotalRecords { get; set; }

        List<ITaskEntitySimple> TaskEntities { get; set; }

    }



}
