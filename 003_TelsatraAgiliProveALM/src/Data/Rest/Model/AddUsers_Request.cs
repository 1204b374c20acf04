/*
 * Shapes the body for adding users as {"users":{"user":[{"name":...}]}}, the same layout as the
 * group request but with its own types; the initializers create both wrapper levels, so only Users
 * needs filling.
 */
namespace Telsatra.AgiliProve.ALM.Data.Rest.Model
{
    public class AddUsers_Request
    {
        [Newtonsoft.Json.JsonProperty("users")]
        public AddUsers_UserList UserList { get; set; } = new AddUsers_UserList();
    }

    public class AddUsers_UserList
    {
        [Newtonsoft.Json.JsonProperty("user")]
        public System.Collections.Generic.List<AddUsers_User> Users { get; set; } = new System.Collections.Generic.List<AddUsers_User>();
    }

    public class AddUsers_User
    {
        [Newtonsoft.Json.JsonProperty("name")]
        public string Name { get; set; }
    }
}
