/*
 * A named group with the user names in it, as a data model.
 */
using System.Collections.Generic;
using Telsatra.AgiliProve.Core.API.Interfaces;

namespace Telsatra.AgiliProve.ALM.API.Interfaces
{
    public interface IGroupUsers : IDataModel
    {
        string Name { get; set; }
        List<string> Users { get; set; }
    }
}
