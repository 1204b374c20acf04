/*
 * Turns a JSON document configuration string into a ReqDocumentConfig. It first reads the string
 * as the current shape; if Json.NET throws a serialization error, it reads it as the older shape
 * and converts it. In the older shape additional fields sit on the document type, so conversion
 * copies that one value onto each child type and stamps the result as version 2.0.
 */
using System.Collections.Generic;
using Telsatra.AgiliProve.Core.API.Models.Ruleset;
using Newtonsoft.Json;

namespace Telsatra.AgiliProve.ALM.API.Helper
{
    public class DocumentConfigHelper
    {
        /// <summary>
        /// Older layout: child types are bare names, and one AddlFields string covers the whole
        /// document type.
        /// </summary>
        private class ReqDocumentConfigOld
        {
            public List<string> TopLevelReqTypes { get; set; } = new List<string>();
            public List<ReqDocumentTypeOld> DocTypes { get; set; } = new List<ReqDocumentTypeOld>();
        }

        private class ReqDocumentTypeOld
        {
            public string DocTypeName { get; set; }
            public string AddlFields { get; set; }
            public List<string> ChildTypes { get; set; } = new List<string>();
        }


        public static ReqDocumentConfig DeserializeDocumentConfig(string config)
        {
            try
            {
                ReqDocumentConfig rdc = JsonConvert.DeserializeObject<ReqDocumentConfig>(config);
                return rdc;
            }
            catch (JsonSerializationException)
            {
                // Only JsonSerializationException reaches this fallback; other exception types
                // propagate to the caller unchanged.
                ReqDocumentConfigOld rdc = JsonConvert.DeserializeObject<ReqDocumentConfigOld>(config);
                ReqDocumentConfig newDocConfig = new ReqDocumentConfig();
                newDocConfig.ConfigVersion = "2.0";
                newDocConfig.TopLevelReqTypes.AddRange(rdc.TopLevelReqTypes);
                foreach (ReqDocumentTypeOld rd in rdc.DocTypes)
                {
                    ReqDocumentType newRD = new ReqDocumentType();
                    newRD.DocTypeName = rd.DocTypeName;
                    // Document-level extra fields start empty, and the old value moves to each
                    // child. For example, old AddlFields "X" with children A and B yields A and B
                    // each carrying "X".
                    newRD.AddlFields = "";
                    foreach (string ct in rd.ChildTypes)
                    {
                        ReqDocumentChildType newCT = new ReqDocumentChildType();
                        newCT.Name = ct;
                        newCT.AddlFields = rd.AddlFields;
                        newRD.ChildTypes.Add(newCT);
                    }
                    newDocConfig.DocTypes.Add(newRD);
                }

                return newDocConfig;
            }


        }

    }
}
