/*
 * One overload parameter, with its name, type text and documentation, each serialized to JSON and
 * rendered by ObjMethod.
 */
using Newtonsoft.Json;

namespace Telsatra.AgiliProve.ALM.API.ScriptParams
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ObjParam
    {
        [JsonProperty]
        public string ParamName { get; set; }

        [JsonProperty]
        public string ParamType { get; set; }

        [JsonProperty]
        public string Documentation { get; set; }
    }
}
