/*
 * Describes an ALM domain and project pair stored under a PUID, together with the AgiliProve
 * database name it maps to.
 */
using System;

namespace Telsatra.AgiliProve.ALM.API.Interfaces.DBService.ALMSystem
{
    public interface IALMDomainProject
    {
        String PUID { get; set; }
        String DomainName { get; set; }
        String ProjectName { get; set; }
        String AgiliProveDBName { get; set; }
    }
}
