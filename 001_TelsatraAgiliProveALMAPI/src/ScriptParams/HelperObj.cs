/*
 * Holds one named helper object and its methods for script-editor help; only the JsonProperty
 * members are serialized.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Telsatra.AgiliProve.ALM.API.ScriptParams
{
    [JsonObject(MemberSerialization.OptIn)]
    public class HelperObj
    {
        public HelperObj() { }
        public HelperObj(string objName)
        {
            HelperObjName = objName;
        }

        [JsonProperty]
        public string HelperObjName { get; set; }

        [JsonProperty]
        public List<ObjMethod> Methods { get; set; } = new List<ObjMethod>();

        /// <summary>
        /// Creates a method tagged with this object's current name, appends it to Methods and
        /// returns it so the caller can fill in the details.
        /// </summary>
        public ObjMethod AddMethod(string methodName)
        {
            var ret = new ObjMethod(HelperObjName, methodName);
            Methods.Add(ret);
            return ret;
        }

    }
}
