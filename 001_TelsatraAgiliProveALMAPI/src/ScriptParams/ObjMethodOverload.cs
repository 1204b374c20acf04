/*
 * One overload of a helper method, holding its documentation and its ordered parameters, which
 * ObjMethod renders into signature and tooltip markup.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Telsatra.AgiliProve.ALM.API.ScriptParams
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ObjMethodOverload
    {
        [JsonProperty]
        public string Documentation { get; set; }

        [JsonProperty]
        public List<ObjParam> ObjParams { get; set; } = new List<ObjParam>();

    }
}
