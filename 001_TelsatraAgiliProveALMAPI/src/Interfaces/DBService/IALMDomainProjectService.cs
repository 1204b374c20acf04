/*
 * Persistence contract for domain and project records: create an empty record, fetch one by PUID,
 * insert or update a record, and list them all.
 */
using System.Collections.Generic;
using Telsatra.AgiliProve.ALM.API.Interfaces.DBService.ALMSystem;

namespace Telsatra.AgiliProve.ALM.API.Interfaces.DBService
{
    public interface IALMDomainProjectService
    {
        IALMDomainProject New();
        IALMDomainProject Get(string puid);
        void Insert(IALMDomainProject almDomainProject);
        void Update(IALMDomainProject almDomainProject);
        List<IALMDomainProject> GetALMDomainProjects();
    }
}
