/*
 * Reads project metadata through the OTA COM connection held in otaTDConn. It renders field values
 * as text, maps a field to its owning table, and reads customization lists and their values, field
 * descriptions, user groups, users, requirement types and the project's unique id. Each public
 * method first writes a trace entry with its arguments, then walks a COM collection and copies
 * names into managed lists or models. GetOtaField depends on GetFieldTableName to pick the table
 * before it looks the field up, and it calls TryGetList for combo fields. The parameterless
 * GetProjectPUID passes the connection's own domain and project to the overload that searches the
 * visible project descriptors.
 */
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.AgiliProve.ALM.Data.Model;
using Telsatra.AgiliProve.Core.API.Extensions;
using Mercury.TD.Client.Ota.QC9;
using System;
using System.Collections.Generic;
using System.Text;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmHelperCOM : IAlmHelper, IDisposable
    {
        /// <summary>
        /// Get field
        /// </summary>
        /// <param name="fld">Field object</param>
        /// <param name="dataType">Data Type</param>
        /// <returns></returns>
        public string GetFieldStringRepresentation(Object fld, int dataType)
        {
            _logger.Trace("GetFieldStringRepresentation::fld(" + Log4NetExtensions.LogParam(fld) + ")  dataType(" + Log4NetExtensions.LogParam(dataType) + ")");
            string result = "";
            // A null field returns an empty string whatever dataType is, so callers never get null
            // back.
            if (fld != null)
            {
                // The caller must pass a dataType that matches the runtime type of fld, because
                // each case casts directly and a mismatch throws InvalidCastException out of this
                // method.
                switch (dataType)
                {
                    case 11: //OTA_DATA_TYPE_SUBJECT_TREE
                        SubjectNode snd = (SubjectNode)fld;
                        // Only reading the subject node's name is guarded, and any failure there
                        // gives an empty string; the cast on the line above still sits outside the
                        // try.
                        try
                        {
                            result = snd.Name;
                        }
                        catch (Exception)
                        {
                            result = "";
                        }
                        break;
                    case 12: //OTA_DATA_TYPE_COMBO
                        TestSetFolder tsf = (TestSetFolder)fld;
                        result = tsf.Path;
                        break;
                    case 15: //OTA_DATA_TYPE_RELEASE_TREE
                        Release rel = (Release)fld;
                        result = rel.Name;
                        break;
                    case 16: //OTA_DATA_TYPE_COMBO_MULTI
                        // Multi-value fields join the item names with ";" and leave no trailing
                        // separator, so releases named A and B give "A;B" and an empty list gives
                        // "".
                        StringBuilder sb16 = new StringBuilder();
                        string sep16 = "";
                        List rels = (List)fld;
                        foreach (Release relitem in rels)
                        {
                            sb16.Append(sep16 + relitem.Name);
                            // The separator is assigned only after the first append, so the first
                            // name gets no prefix.
                            sep16 = ";";
                        }
                        result = sb16.ToString();
                        break;
                    case 17: // Release Cycle
                        Cycle cycl = (Cycle)fld;
                        result = cycl.Name;
                        break;
                    case 18: //OTA_DATA_TYPE_COMBO_MULTI_RC Release Cycle
                        StringBuilder sb18 = new StringBuilder();
                        string sep18 = "";

                        List cycls = (List)fld;
                        foreach (Cycle cycliten in cycls)
                        {
                            sb18.Append(sep18 + cycliten.Name);
                            sep18 = ";";
                        }
                        result = sb18.ToString();
                        break;
                    case 23: //OTA_DATA_TYPE_BASELINE_TREE
                        Baseline bslNode = (Baseline)fld;
                        result = bslNode.Name;
                        break;
                    // Any data type not listed above falls back to the raw value's ToString.
                    default: //OTA_DATA_TYPE_NORMAL
                        result = fld.ToString();
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Get Field table name
        /// </summary>
        /// <param name="fieldName">field name</param>
        /// <returns></returns>
        public string GetFieldTableName(string fieldName)
        {
            _logger.Trace("GetFieldTableName::fieldName(" + Log4NetExtensions.LogParam(fieldName) + ")");
            try
            {
                // The text before the underscore chooses the owning table, so if the extension
                // returns "RQ" for a name such as RQ_REQ_NAME, the result is "REQ".
                string prefix = fieldName.GetTextBefore("_");
                switch (prefix)
                {
                    case "RQ":
                        return "REQ";
                    case "RSC":
                        return "RESOURCES";
                    case "RFO":
                        return "RESOURCE_FOLDERS";
                    case "CO":
                        return "COMPONENT";
                    case "FC":
                        return "COMPONENT_FOLDER";
                    case "CS":
                        return "COMPONENT_STEP";
                    case "FP":
                        return "FRAMEWORK_PARAM";
                    case "TS":
                        return "TEST";
                    case "DS":
                        return "DESSTEPS";
                    case "TP":
                        return "TEST_PARAMS";
                    case "TSC":
                        return "TEST_CONFIGS";
                    case "CY":
                        return "CYCLE";
                    case "TC":
                        return "TESTCYCL";
                    case "RN":
                        return "RUN";
                    case "ST":
                        return "STEP";
                    case "BG":
                        return "BUG";
                    // An unknown prefix returns an empty string rather than throwing, and
                    // GetOtaField then uses that empty string as the table name.
                    default:
                        return "";
                }
            }
            catch
            {
                // Any exception while the prefix is taken from the name is also turned into an
                // empty string.
                return "";
            }
        }

        /// <summary>
        /// Get List Names
        /// </summary>
        /// <returns></returns>
        public string[] GetListNames()
        {
            _logger.Trace("GetListNames::");
            List<string> result = new List<string>();
            Customization cust = (Customization)otaTDConn.Customization;
            CustomizationLists lists = (CustomizationLists)cust.Lists;
            // OTA collections here are 1-based, so the loop runs from 1 to Count inclusive.
            for (int i = 1; i <= lists.Count; i++)
            {
                // ListByCount reads by position rather than by name, which gives every list in the
                // project's customization.
                CustomizationList cl = (CustomizationList)lists.ListByCount[i];
                result.Add(cl.Name);
            }
            return result.ToArray();
        }

        /// <summary>
        /// Get List Values
        /// </summary>
        /// <param name="listName"> List name </param>
        /// <returns></returns>
        public string[] GetListValues(string listName)
        {
            _logger.Trace("GetListValues::listName(" + Log4NetExtensions.LogParam(listName) + ")");
            List<string> result = new List<string>();
            CustomizationList list = GetCustomizationList(listName);
            CustomizationListNode listRoot = (CustomizationListNode)list.RootNode;
            // Only the direct children of the root node are read, so nodes nested deeper in a
            // tree-shaped list are left out of the result.
            List listChildren = listRoot.Children;
            for (int i = 1; i <= listChildren.Count; i++)
            {
                CustomizationListNode listElement = (CustomizationListNode)listChildren[i];
                result.Add(listElement.Name);
            }
            return result.ToArray();
        }

        /// <summary>
        /// Get a OTA field
        /// </summary>
        /// <param name="fieldName">Field name</param>
        /// <returns></returns>
        public IOtaField GetOtaField(string fieldName)
        {
            _logger.Trace("GetOtaField::fieldName(" + Log4NetExtensions.LogParam(fieldName) + ")");
            Customization cust = (Customization)otaTDConn.Customization;
            // The table comes only from the field name prefix, so fields whose prefix has no
            // mapping are looked up with an empty table name.
            string table = GetFieldTableName(fieldName);

            CustomizationFields Fields = (CustomizationFields)cust.Fields;
            // The indexer takes both the table and the field name, which is why the table has to
            // be found first.
            CustomizationField Field = (CustomizationField)Fields[table, fieldName];
            IOtaField result = new OtaField();
            // FieldName is filled from the customization's ColumnName, not copied from the
            // fieldName argument.
            result.FieldName = Field.ColumnName;
            result.UserLabel = Field.UserLabel;
            // EditStyle sets the reported type. Release, cycle, requirement tree, requirement type
            // and date pickers are reported as plain Text with no options. List and tree combos
            // become Combo and get their options from TryGetList, and user combos list the project
            // users.
            switch (Field.EditStyle)
            {
                case "ReqTreeCombo":
                    result.FieldType = OtaFieldType.Text;
                    break;
                case "ListCombo":
                    result.FieldType = OtaFieldType.Combo;
                    TryGetList(cust, Field, result);
                    break;
                case "UserCombo":
                    result.FieldType = OtaFieldType.UserCombo;
                    CustomizationUsers users = (CustomizationUsers)cust.Users;
                    List Userslist = users.Users;
                    for (int i = 1; i <= Userslist.Count; i++)
                    {
                        CustomizationUser user = (CustomizationUser)Userslist[i];
                        // Each option pairs the login name with the full name, separated by two
                        // spaces, so a user "tester" named "Test User" appears as "(tester)  Test
                        // User".
                        result.Options.Add("(" + user.Name + ")  " + user.FullName);
                    }
                    break;
                case "ReleaseCycleMultiTreeCombo":
                    result.FieldType = OtaFieldType.Text;
                    break;
                case "ReleaseCycleSingleTreeCombo":
                    result.FieldType = OtaFieldType.Text;
                    break;
                case "ReleaseMultiTreeCombo":
                    result.FieldType = OtaFieldType.Text;
                    break;
                case "ReleaseSingleTreeCombo":
                    result.FieldType = OtaFieldType.Text;
                    break;
                case "ReqTypeCombo":
                    result.FieldType = OtaFieldType.Text;
                    break;
                case "TreeCombo":
                    result.FieldType = OtaFieldType.Combo;
                    TryGetList(cust, Field, result);
                    break;
                case "DateCombo":
                    result.FieldType = OtaFieldType.Text;
                    break;
                // Any other edit style is Memo only when ColumnType equals "memo" exactly, case
                // included; everything else is Text.
                default:
                    // Field type: memo
                    if (Field.ColumnType.Equals("memo"))
                        result.FieldType = OtaFieldType.Memo;
                    else
                        result.FieldType = OtaFieldType.Text;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Get Project groups
        /// </summary>
        /// <returns></returns>
        public List<string> GetProjectGroups()
        {
            _logger.Trace("GetProjectGroups::");
            List<string> result = new List<string>();
            Customization cust = (Customization)otaTDConn.Customization;
            CustomizationUsersGroups col = ((CustomizationUsersGroups)cust.UsersGroups);
            // Groups are read from the project customization, so the result holds this project's
            // groups only.
            List custUserGroupCol = col.Groups;
            for (int i = 1; i <= custUserGroupCol.Count; i++)
            {
                CustomizationUsersGroup ug = (CustomizationUsersGroup)custUserGroupCol[i];
                result.Add(ug.Name);
            }
            return result;
        }

        /// <summary>
        /// Get Project PUID
        /// </summary>
        /// <returns></returns>
        public string GetProjectPUID()
        {
            _logger.Trace("GetProjectPUID::");
            // The current connection supplies both the domain and the project, so this overload
            // needs an open connection to a project.
            return GetProjectPUID(otaTDConn.DomainName, otaTDConn.ProjectName);
        }

        /// <summary>
        /// Get Project PUID
        /// </summary>
        /// <param name="domain">Domain name</param>
        /// <param name="project">Project name</param>
        /// <returns></returns>
        public string GetProjectPUID(string domain, string project)
        {
            _logger.Trace("GetProjectPUID::domain(" + Log4NetExtensions.LogParam(domain) + ")  project(" + Log4NetExtensions.LogParam(project) + ")");
            // Only projects visible to the connected user are searched, so a project the user
            // cannot see fails the same way as a missing one.
            List projects = otaTDConn.GetAllVisibleProjectDescriptors();

            string result = "";
            foreach (ProjectDescriptor prj in projects)
            {
                // Domain and project names are compared without regard to case, and the loop stops
                // at the first descriptor that matches both.
                if (prj.DomainName.Equals(domain, StringComparison.OrdinalIgnoreCase)
                    && prj.Name.Equals(project, StringComparison.OrdinalIgnoreCase))
                {
                    result = prj.UId;
                    break;
                }
            }
            // A project that is not found, or one whose UId is empty, is logged as an error and
            // raises InvalidOperationException, so this method never returns an empty id.
            if (string.IsNullOrEmpty(result))
            {
                InvalidOperationException exc = new InvalidOperationException("Could not retrieve PUID for " + domain + " / " + project + ".");
                _logger.Error(exc.Message, exc);
                throw exc;
            }
            return result;
        }

        /// <summary>
        /// Get project users
        /// </summary>
        /// <returns></returns>
        public List<AlmUserInfo> GetProjectUsers()
        {
            _logger.Trace("GetProjectUsers::");
            List<AlmUserInfo> result = new List<AlmUserInfo>();
            Customization cust = (Customization)otaTDConn.Customization;
            CustomizationUsers usersCol = (CustomizationUsers)cust.Users;
            List custUsers = usersCol.Users;
            for (int i = 1; i <= custUsers.Count; i++)
            {
                CustomizationUser custUser = (CustomizationUser)custUsers[i];
                // Each user is copied into an AlmUserInfo with login name, full name and email,
                // then filled with the names of the groups that user belongs to.
                AlmUserInfo user = new AlmUserInfo();
                user.UserFullName = custUser.FullName;
                user.UserId = custUser.Name;
                user.Email = custUser.Email;
                List custUserGroups = custUser.GroupsList();
                // The inner loop is also 1-based over the groups collection returned for this
                // user.
                for (int j = 1; j <= custUserGroups.Count; j++)
                {
                    CustomizationUsersGroup custUserGroup = (CustomizationUsersGroup)custUserGroups[j];
                    user.Groups.Add(custUserGroup.Name);
                }
                result.Add(user);
            }
            return result;
        }

        /// <summary>
        /// Get Req Types
        /// </summary>
        /// <returns></returns>
        public List<string> GetReqTypes()
        {
            _logger.Trace("GetReqTypes::");
            List<string> result = new List<string>();
            Customization cust = (Customization)otaTDConn.Customization;
            CustomizationTypes cct = (CustomizationTypes)cust.Types;
            // Entity type 0 is passed, and every item is cast to CustomizationReqType, so the
            // collection returned for that argument must hold requirement types or the cast
            // throws.
            List custTypeCol = cct.GetEntityCustomizationTypes(0);
            for (int i = 1; i <= custTypeCol.Count; i++)
            {
                CustomizationReqType custType = (CustomizationReqType)custTypeCol[i];
                // Only the type names are kept, in the order the collection returns them.
                result.Add(custType.Name);
            }
            return result;
        }
    }
}
