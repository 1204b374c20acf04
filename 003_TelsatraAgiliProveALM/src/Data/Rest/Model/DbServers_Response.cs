/*
 * Maps the JSON that lists database servers: a "db-servers" object holding a "db-server" array.
 * Each entry gives a name, a numeric id and type, a connection string, admin credentials and
 * flags. Nothing here has an initializer, so after deserialization a missing key leaves
 * DbServerList or DbServers null, and callers must check before iterating.
 */
using System;

namespace Telsatra.AgiliProve.ALM.Data.Rest.Model
{
    public class DbServers_Response
    {
        [Newtonsoft.Json.JsonProperty("db-servers")]
        public DbServers_List DbServerList { get; set; }
    }

    public class DbServers_List
    {
        [Newtonsoft.Json.JsonProperty("db-server")]
        public System.Collections.Generic.List<DbServer> DbServers { get; set; }
    }

    public class DbServer
    {
        [Newtonsoft.Json.JsonProperty("name")]
        public string Name { get; set; }

        [Newtonsoft.Json.JsonProperty("id")]
        public int Id { get; set; }

        [Newtonsoft.Json.JsonProperty("type")]
        public int Type { get; set; }

        [Newtonsoft.Json.JsonProperty("connection-string")]
        public string ConnectionString { get; set; }

        /// <summary>
        /// Typed as string, unlike the bool IsTextSearchEnabled, so callers read its value as text.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("is-native-auth")]
        public string IsNativeAuth { get; set; }

        [Newtonsoft.Json.JsonProperty("admin-user")]
        public string AdminUser { get; set; }

        [Newtonsoft.Json.JsonProperty("admin-password")]
        public string AdminPassword { get; set; }

        [Newtonsoft.Json.JsonProperty("is-text-search-enabled")]
        public bool IsTextSearchEnabled { get; set; }
    }
}
