using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service;

namespace Telsatra.AgiliProve.ALM.Integration.Service
{
    /// <summary>
    /// Servizi disponibili per l'entità    
    /// </summary>
    internal partial class EntTestSet: IEntTestSet, IVirtualFieldSupport
    {
    }
}
