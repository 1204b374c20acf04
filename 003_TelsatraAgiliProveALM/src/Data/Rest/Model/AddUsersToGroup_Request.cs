/*
 * Shapes the body for adding users to a group as {"users":{"user":[{"name":...}]}}; the
 * initializers create both wrapper levels, so callers only add AddUsersToGroup_User entries to
 * Users.
 */
namespace Telsatra.AgiliProve.ALM.Data.Rest.Model
{
    public class AddUsersToGroup_Request
    {
        [Newtonsoft.Json.JsonProperty("users")]
        public AddUsersToGroup_UserList UserList { get; set; } = new AddUsersToGroup_UserList();
    }

    public class AddUsersToGroup_UserList
    {
        [Newtonsoft.Json.JsonProperty("user")]
        public System.Collections.Generic.List<AddUsersToGroup_User> Users { get; set; } = new System.Collections.Generic.List<AddUsersToGroup_User>();
    }

    public class AddUsersToGroup_User
    {
        [Newtonsoft.Json.JsonProperty("name")]
        public string Name { get; set; }
    }
}
