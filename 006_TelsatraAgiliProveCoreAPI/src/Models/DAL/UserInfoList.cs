/*
 * Holds a list of users with a separate Total count; the list starts empty.
 */
using System.Collections.Generic;
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;

namespace Telsatra.AgiliProve.Core.API.Models.DAL
{
    public class UserInfoList : IUserInfoList
    {
        public int Total { get; set; }
        public List<IUserInfo> UserInfos { get; set; } = new List<IUserInfo>();
    }
}
