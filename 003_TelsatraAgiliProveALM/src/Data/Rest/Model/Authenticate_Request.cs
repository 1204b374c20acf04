/*
 * Wraps a user name and password under the "alm-authentication" key; the initializer creates the
 * nested object, so callers set AlmAuthentication.User and Password directly.
 */
namespace Telsatra.AgiliProve.ALM.Data.Rest.Model
{
    public class Authenticate_Request
    {
        [Newtonsoft.Json.JsonProperty("alm-authentication")]
        public AlmAuthentication AlmAuthentication { get; set; } = new AlmAuthentication();
    }

    public class AlmAuthentication
    {
        [Newtonsoft.Json.JsonProperty("user")]
        public string User { get; set; }

        [Newtonsoft.Json.JsonProperty("password")]
        public string Password { get; set; }
    }
}
