/*
 * Describes one helper-object method for script help and turns its overloads into tooltip entries.
 * The JsonProperty members come from serialization or from IntelliHelper.Init. HelperObjName and
 * OverloadInfoColl are not serialized, and OverloadInfoColl is filled only by BuildOverloadHelper.
 */
using System.Collections.Generic;
using Telerik.WinForms.Controls.SyntaxEditor.UI.IntelliPrompt.Overloading;
using Newtonsoft.Json;

namespace Telsatra.AgiliProve.ALM.API.ScriptParams
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ObjMethod
    {
        public ObjMethod() { }
        public ObjMethod(string objName,string methodName)
        {
            HelperObjName = objName;
            MethodName = methodName;
        }

        /// <summary>
        /// Set only by the two-argument constructor and not serialized, so it is null on
        /// deserialized methods.
        /// </summary>
        public string HelperObjName { get; private set; }

        [JsonProperty]
        public string MethodName { get; set; }

        [JsonProperty]
        public string Documentation { get; set; }

        [JsonProperty]
        public string ReturnType { get; set; }

        [JsonProperty]
        public string ReturnTypeDocumentation { get; set; }

        [JsonProperty]
        public List<ObjMethodOverload> Overloads { get; } = new List<ObjMethodOverload>();

        public OverloadInfoCollection OverloadInfoColl { get; set; } = new OverloadInfoCollection();

        /// <summary>
        /// Adds one OverloadInfo per overload, made of a coloured signature and a documentation
        /// block that ends with the method's return documentation. For GetFieldValue of
        /// AP_Requirement, the signature reads string AP_Requirement.GetFieldValue(string
        /// fieldName) once the markup is removed.
        /// </summary>
        public void BuildOverloadHelper(string objectName, string methodName)
        {
            string beginStart = "<html><font=Consolas><size=10><color=Blue>"+ CleanParam(ReturnType) + " <color=43,145,175>" + objectName + "<color=Black>." + methodName + "(";
            string beginDoc = "<html><font=Consolas><size=10>";
            foreach (ObjMethodOverload overload in Overloads)
            {
                string septmp = "";
                System.Text.StringBuilder sb = new System.Text.StringBuilder(beginStart);
                System.Text.StringBuilder sbDoc = new System.Text.StringBuilder(beginDoc);
                sbDoc.Append(overload.Documentation + "<br/>");

                foreach (ObjParam param in overload.ObjParams)
                {
                    sb.Append(septmp + "<color=Blue><b>" + CleanParam(param.ParamType) + " <color=Black>" + param.ParamName + "</b>");
                    sbDoc.Append("<br><b><i>" + param.ParamName + ":</b> " + param.Documentation + "</i>");
                    // Every parameter after the first is preceded by a comma and a space.
                    septmp = ", ";
                }

                sb.Append(")</html>");
                sbDoc.Append("<br /><br /><b><i>return:</b> " + this.ReturnTypeDocumentation);
                OverloadInfoColl.Add(new OverloadInfo(sb.ToString(), sbDoc.ToString()));
            }
        }
        /// <summary>
        /// Escapes angle brackets so generic types such as List&lt;string&gt; show as text and are
        /// not read as markup; a null ReturnType or ParamType throws NullReferenceException.
        /// </summary>
        private string CleanParam(string param)
        {
            return param
                .Replace("<", "&lt;")
                .Replace(">", "&gt;");
        }
    }
}
