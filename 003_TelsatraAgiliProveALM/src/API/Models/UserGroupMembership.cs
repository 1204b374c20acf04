/*
 * Carries user and group membership data with a CurrentUserIsTDAdmin flag. Both lists start empty,
 * and the group list goes through a JsonConverter given IGroupUsers and GroupUsers as type
 * arguments.
 */
using System.Collections.Generic;
using log4net;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Newtonsoft.Json;
using Telsatra.AgiliProve.Core.API.Converters;
using Telsatra.AgiliProve.ALM.Data.Model;

namespace Telsatra.AgiliProve.ALM.API.Models
{
    public class UserGroupMembership : IUserGroupMembership, IDataModel
    {
        public bool CurrentUserIsTDAdmin { get; set; }

        public List<AlmUserInfo> Users { get; set; } = new List<AlmUserInfo>();

        [JsonConverter(typeof(ConcreteListTypeConverter<IGroupUsers, GroupUsers>))]
        public List<IGroupUsers> GroupUsers { get; set; } = new List<IGroupUsers>();
    }
}
