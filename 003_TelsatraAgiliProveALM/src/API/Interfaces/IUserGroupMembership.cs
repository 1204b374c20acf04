/*
 * Holds a list of the concrete AlmUserInfo class next to IGroupUsers entries, as one data model.
 */
using System.Collections.Generic;
using Telsatra.AgiliProve.ALM.Data.Model;
using Telsatra.AgiliProve.Core.API.Interfaces;

namespace Telsatra.AgiliProve.ALM.API.Interfaces
{
    public interface IUserGroupMembership : IDataModel
    {
        List<AlmUserInfo> Users { get; set; }
        List<IGroupUsers> GroupUsers { get; set; }
    }
}
