/*
 * Builds and serves help data for a script editor, as a list of helper objects whose methods carry
 * overloads and parameters. The data comes from JSON, either the embedded resource or a file, or
 * is built in code by Init. Afterwards BuildOverloadHelper must run so each method's
 * OverloadInfoColl holds formatted signatures and documentation; both factories and Init call it.
 * OverloadInfo then answers overload tooltips from a four-word caret context. CompletionInfo fills
 * the editor's completion list with either one object's methods or every object name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Telerik.WinForms.Controls.SyntaxEditor.UI.IntelliPrompt.Completion;
using Telerik.WinForms.Controls.SyntaxEditor.UI.IntelliPrompt.Overloading;
using Telerik.WinControls.UI;

namespace Telsatra.AgiliProve.ALM.API.ScriptParams
{
    [JsonObject(MemberSerialization.OptIn)]
    public class IntelliHelper
    {
        /// <summary>
        /// Serialized under the name _HelperObjs; its order sets the order of the object-name
        /// completion list.
        /// </summary>
        [JsonProperty]
        public List<HelperObj> _HelperObjs { get; set; } = new List<HelperObj>();

        private HelperObj AddHelperObj(string objName)
        {
            HelperObj ret = new HelperObj(objName);
            _HelperObjs.Add(ret);
            return ret;

        }
        /// <summary>
        /// Reads the single embedded resource whose name ends with CodeHelper.json; Single throws
        /// InvalidOperationException when there is none or more than one. BuildOverloadHelper runs
        /// after deserialization because the formatted overload lists are not part of the JSON.
        /// </summary>
        public static IntelliHelper CreateWithResource()
        {
            IntelliHelper ret;
            Assembly asm = Assembly.GetExecutingAssembly();
            var resource = asm.GetManifestResourceNames().Single(str => str.EndsWith("CodeHelper.json"));
            JsonSerializer serializer = new JsonSerializer();
            using (var stream = asm.GetManifestResourceStream(resource))
            using (var reader = new StreamReader(stream))
            {
                ret = (IntelliHelper)serializer.Deserialize(reader, typeof(IntelliHelper));
            }

            ret.BuildOverloadHelper();
            return ret;
        }
        /// <summary>
        /// Same as CreateWithResource, but the JSON is read from a path; a missing file raises the
        /// StreamReader's exception.
        /// </summary>
        public static IntelliHelper CreateWithFile(string filePath)
        {
            IntelliHelper ret;
            JsonSerializer serializer = new JsonSerializer();
            using (StreamReader reader = new StreamReader(filePath))
            {
                ret = (IntelliHelper)serializer.Deserialize(reader, typeof(IntelliHelper));
            }

            ret.BuildOverloadHelper();
            return ret;
        }

        /// <summary>
        /// Appends two objects to whatever _HelperObjs already holds: AP_Helper with one method,
        /// and AP_Requirement with three, the last of which has two overloads. It ends with
        /// BuildOverloadHelper, so on an instance from a factory, every earlier method gets a
        /// second copy of its overload entries.
        /// </summary>
        public void Init()
        {
            #region alm.AddPostProcessingMessage 
            string objName = "AP_Helper";
            HelperObj helpObj = AddHelperObj(objName);
            ObjMethod method = helpObj.AddMethod("AddPostProcessingMessage");
            method.ReturnType = "void";
            method.ReturnTypeDocumentation = "nothing is returned";
            ObjMethodOverload overload = new ObjMethodOverload();
            overload.Documentation = "This is overload documentation";
            overload.ObjParams.Add(new ObjParam() { ParamName = "name", ParamType = "string", Documentation = "the top level item in the display dialog" });
            overload.ObjParams.Add(new ObjParam() { ParamName = "description", ParamType = "string", Documentation = "the detailed description" });
            overload.ObjParams.Add(new ObjParam() { ParamName = "category", ParamType = "string", Documentation = "the grouping category if wanted (can be blank)" });
            method.Overloads.Add(overload);
            #endregion

            #region alm.GetRequirementFields
            objName = "AP_Requirement";
            helpObj = AddHelperObj(objName);
            method = helpObj.AddMethod("GetChildRequirementFields");
            method.ReturnType = "Dictionary<string, Dictionary<string, string>>";
            method.ReturnTypeDocumentation = "main key is the requirement id and the dictionary is the returned field name/values";
            overload = new ObjMethodOverload();
            overload.Documentation = "will return the value of the <strong>fieldName</strong> from the RequirementSystemEntitySupport";
            overload.ObjParams.Add(new ObjParam() { ParamName = "fieldNames", ParamType = "list<string>", Documentation = "the list of field names you would like returned" });
            method.Overloads.Add(overload);

            method = helpObj.AddMethod("GetFieldValue");
            method.ReturnType = "string";
            method.ReturnTypeDocumentation = "value of the field";
            overload = new ObjMethodOverload();
            overload.Documentation = "will return the value of the given field name";
            overload.ObjParams.Add(new ObjParam() { ParamName = "fieldName", ParamType = "string", Documentation = "the field name you want the value of" });
            method.Overloads.Add(overload);

            method = helpObj.AddMethod("GetParentRequirementFields");
            method.ReturnType = "Dictionary<string, Dictionary<string, string>>";
            method.ReturnTypeDocumentation = "requirement ids and fields for each requirement id";
            overload = new ObjMethodOverload();
            overload.Documentation = "will return the parent requirement ids and asked for fields for the currently selected requirement";
            overload.ObjParams.Add(new ObjParam() { ParamName = "fieldNames", ParamType = "List<string>", Documentation = "the field names you want the values of" });
            method.Overloads.Add(overload);
            overload = new ObjMethodOverload();
            overload.Documentation = "will return the parent requirement ids and asked for fields for the passed reqId";
            overload.ObjParams.Add(new ObjParam() { ParamName = "reqId", ParamType = "string", Documentation = "the id of the requirement to use" });
            overload.ObjParams.Add(new ObjParam() { ParamName = "fieldNames", ParamType = "List<string>", Documentation = "the field names you want the values of" });
            method.Overloads.Add(overload);
            #endregion

            BuildOverloadHelper();
        }

        /// <summary>
        /// Each call appends to every method's OverloadInfoColl, so running it twice on the same
        /// methods lists each overload twice.
        /// </summary>
        public void BuildOverloadHelper()
        {
            // build up the Overload Help Dictionary method to overload 
            foreach (HelperObj helpObj in _HelperObjs)
            {
                foreach (ObjMethod method in helpObj.Methods)
                {
                    // The name comes from the HelperObj because ObjMethod.HelperObjName is not
                    // serialized and is null on methods read from JSON.
                    method.BuildOverloadHelper(helpObj.HelperObjName, method.MethodName);
                }
            }
        }


        /// <summary>
        /// Expects exactly four words, with words[3] as the object name and words[1] as the method
        /// name, both matched case-sensitively; any other count or a failed match gives a new empty
        /// collection. After Init, words[3] = "AP_Requirement" and words[1] =
        /// "GetParentRequirementFields" return that method's own collection, which holds two
        /// entries.
        /// </summary>
        internal OverloadInfoCollection OverloadInfo(List<string> words)
        {
            if (words.Count != 4)
                return new OverloadInfoCollection();
            var helperObj = _HelperObjs.Where(o => o.HelperObjName.Equals(words[3])).FirstOrDefault();
            if (helperObj == null)
                return new OverloadInfoCollection();
            var thisMethod = helperObj.Methods.Where(o => o.MethodName.Equals(words[1])).FirstOrDefault();
            if (thisMethod == null)
                return new OverloadInfoCollection();
            return thisMethod.OverloadInfoColl;

        }
        /// <summary>
        /// If textBeforeCaret equals an object name, the list offers that object's methods,
        /// inserting addPrefix, then the name and an opening parenthesis: prefix "" with AP_Helper
        /// gives "AddPostProcessingMessage(". Otherwise it lists every object name and ignores
        /// addPrefix. In both cases the editor's current list is replaced.
        /// </summary>
        internal void CompletionInfo(RadSyntaxEditorElement syntaxEditor,
                                       string textBeforeCaret, string addPrefix)
        {
            var helperObj = _HelperObjs.Where(o => o.HelperObjName.Equals(textBeforeCaret)).FirstOrDefault();
            if (helperObj != null)
            {
                CompletionInfoCollection completionInfo = new CompletionInfoCollection();
                foreach (var objMethod in helperObj.Methods)
                {
                    completionInfo.Add(new CompletionInfo(addPrefix + objMethod.MethodName + "(", objMethod.MethodName, null));
                }

                syntaxEditor.IntelliPrompts.CompletionListWindow.Presenter.CompletionListItems = completionInfo;
            }
            else
            {
                CompletionInfoCollection completionInfo = new CompletionInfoCollection();
                foreach (var objHelp in _HelperObjs)
                {
                    completionInfo.Add(new CompletionInfo(objHelp.HelperObjName, objHelp.HelperObjName, null));
                }
                syntaxEditor.IntelliPrompts.CompletionListWindow.Presenter.CompletionListItems = completionInfo;
            }
        }
    }
}
