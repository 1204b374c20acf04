/*
 * Plain user account record with credential, status and nested preference data, plus a converter
 * that turns any other IUserInfo implementation into this class.
 */
using System;
using System.Collections.Generic;
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;

namespace Telsatra.AgiliProve.Core.API.Models.DAL
{
    public class UserInfo : IUserInfo
    {
        public string UserId { get; set; }
        public string Password { get; set; }
        public string PasswordEncoding { get; set; }
        public string AuthenticationService { get; set; }
        public string FullName { get; set; }
        public string Email { get; set; }
        public bool IsLocked { get; set; }
        public bool IsAdmin { get; set; }
        public DateTime LastModified { get; set; }
        /// <summary>
        /// Each outer key maps to its own key-value dictionary; starts empty rather than null.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> Preferences {get;set;} = new Dictionary<string, Dictionary<string, string>>();

        public static IUserInfo GetAPIVersion(IUserInfo otherUserInfo)
        {
            // An object already of this class is returned as is, not copied, so changes through
            // the result affect the caller's object.
            if (otherUserInfo is UserInfo)
                return otherUserInfo;
            else
            {
                // Preferences gets a new outer dictionary, but its inner dictionaries are the same
                // objects as the source's; a null source Preferences makes the dictionary
                // constructor throw.
                UserInfo ret = new UserInfo()
                {
                    FullName = otherUserInfo.FullName,
                    IsAdmin = otherUserInfo.IsAdmin,
                    IsLocked = otherUserInfo.IsLocked,
                    LastModified = otherUserInfo.LastModified,
                    Password = otherUserInfo.Password,
                    PasswordEncoding = otherUserInfo.PasswordEncoding,
                    Preferences = new Dictionary<string, Dictionary<string, string>>(otherUserInfo.Preferences),
                    UserId = otherUserInfo.UserId
                };
                return ret;
            }
        }
    }
}
