/*
 * Holds a user's id, full name, e-mail and group names; Groups starts empty and ToString builds a
 * display label.
 */
using System.Collections.Generic;

namespace Telsatra.AgiliProve.ALM.Data.Model
{
    public class AlmUserInfo
    {
        public string UserId { get; set; }

        public string UserFullName { get; set; }

        public string Email { get; set; }

        public List<string> Groups { get; set; }

        public AlmUserInfo()
        {
            Groups = new List<string>();
        }

        public override string ToString()
        {
            // For example, full name "Full Name" and id "uid" give "Full Name [uid]"; a null part
            // becomes an empty string.
            return UserFullName + " [" + UserId + "]";
        }
    }
}
