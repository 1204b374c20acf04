/*
 * Reads project customization through the OTA COM connection held in otaTDConn, both to build
 * schema field lists and to report users, groups and connection parameters. Each schema method
 * copies every active field into an IALMSchemaField made by the caller's factory. Fields named in
 * sortedFieldNames come first, in that list's order, and the remaining fields follow ordered by
 * user label. GetSortedSchemaReqType narrows this to the fields of one requirement type and falls
 * back to GetSortedSchema with "REQ" when no type is given. The user methods walk the
 * Customization users and groups collections and return sorted lists or strings.
 */
using log4net;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.Data.Model;
using Telsatra.AgiliProve.Core.API.Interfaces.Factories;
using Telsatra.Analyzer.Log;
using Mercury.TD.Client.Ota.QC9;
using Telsatra.AgiliProve.ALM.API.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telsatra.AgiliProve.ALM.Data.COM {
    public partial class AlmHelperCOM : IAlmHelper, IDisposable {

        #region Methods - AlmHelperCOM

        /// <summary>
        /// Looks up the entity's field list by type. For example, with sortedFieldNames
        /// ["RQ_REQ_NAME","RQ_REQ_ID"], RQ_REQ_NAME gets key 0 and RQ_REQ_ID gets key 1, so they
        /// lead the result in that order and all other active fields follow alphabetically by
        /// label.
        /// </summary>
        public List<IALMSchemaField> GetSortedSchema(string type, IModelFactory<IALMSchemaField> almSchemaFieldFactory, List<string> sortedFieldNames = null) {
            Log4NetExtensions.Trace(_logger, "GetSortedSchema::type(" + Log4NetExtensions.LogParam(type) + ")  " +
                              "almSchemaFieldFactory(" + Log4NetExtensions.LogParam(almSchemaFieldFactory) + ")  " +
                              "sortedFieldNames(" + Log4NetExtensions.LogParam(sortedFieldNames) + ")");
            Customization providerObject         = (Customization) this.otaTDConn.Customization;
            CustomizationFields customizationObj = (CustomizationFields) providerObject.Fields;
            // A null ordering list is treated as empty, so every field lands in unsortedFields and
            // the result is ordered purely by user label.
            if (sortedFieldNames == null) {
                sortedFieldNames = new List<string>();
            }
            // sortedFields is keyed by position in sortedFieldNames and unsortedFields by user
            // label, so each SortedList enumerates its values in key order without an explicit
            // sort step.
            SortedList<int, IALMSchemaField> sortedFields     = new SortedList<int, IALMSchemaField>();
            SortedList<string, IALMSchemaField> unsortedFields = new SortedList<string, IALMSchemaField>();

            List almFields = (List) customizationObj[type];
            // OTA COM lists are 1-based, so the loop runs from 1 through Count inclusive.
            for (int i = 1; i <= almFields.Count; i++) {
                CustomizationField field = (CustomizationField) almFields[i];

                // Inactive fields are skipped entirely and never appear in either list.
                if (field.IsActive) {
                    IALMSchemaField newField = almSchemaFieldFactory.GetNew();

                    newField.ALMFldName  = field.ColumnName;
                    newField.ALMUserLabel = field.UserLabel;
                    newField.ALMType     = field.Type;
                    newField.IsRequired  = field.IsRequired;
                    newField.IsMultiValue = field.IsMultiValue;

                    // TDTYPE_LIST is taken as a list field here; only then are the list name and verify
                    // flag copied, so other fields keep the factory defaults.
                    if (newField.ALMType == Constants.TDFIELD_TYPE.TDTYPE_LIST) {
                        // ListType
                        CustomizationList custList = (CustomizationList) field.List;
                        if (custList != null)
                            newField.ALMListName = custList.Name;

                        if (field.IsVerify)
                            newField.IsVerify = true;
                    }

                    newField.IsCanFilter = field.IsCanFilter;

                    // SortedList.Add throws on a duplicate key, for example two active fields
                    // sharing a user label. The catch logs the error and drops the later field, so
                    // the returned schema can hold fewer fields than the customization has active
                    // ones.
                    try {
                        // IndexOf returns the first matching position, so a name repeated in
                        // sortedFieldNames still yields a single key.
                        int iSorted = sortedFieldNames.IndexOf(newField.ALMFldName);

                        if (iSorted > -1) {
                            sortedFields.Add(iSorted, newField);
                        } else {
                            unsortedFields.Add(newField.ALMUserLabel, newField);
                        }
                    } catch (Exception ex) {
                        _logger.ErrorFormat("Problem adding Field to schema: FieldName({0}), UserLable({1}) Exception({2})", newField.ALMFldName,
                                            newField.ALMUserLabel, ex);
                    }
                }
            }

            // Sorted fields come first, then the label-ordered rest. Names in sortedFieldNames
            // that match no active field leave no placeholder; later positions simply close up.
            return new List<IALMSchemaField>(sortedFields.Values.Concat(unsortedFields.Values));
        }

        public List<IALMSchemaField> GetSortedSchemaReqType(string reqType, IModelFactory<IALMSchemaField> almSchemaFieldFactory, List<string> sortedFieldNames) {
            Log4NetExtensions.Trace(_logger, "GetSortedSchemaReqType::reqType(" + Log4NetExtensions.LogParam(reqType) + ")  " +
                              "almSchemaFieldFactory(" + Log4NetExtensions.LogParam(almSchemaFieldFactory) + ")  " +
                              "sortedFieldNames(" + Log4NetExtensions.LogParam(sortedFieldNames) + ")");
            // A null or empty type means the whole requirement entity, handled by the general
            // method with the "REQ" key.
            if (string.IsNullOrEmpty(reqType)) {
                return GetSortedSchema("REQ", almSchemaFieldFactory, sortedFieldNames);
            }

            if (sortedFieldNames == null) {
                sortedFieldNames = new List<string>();
            }

            SortedList<int, IALMSchemaField> sortedFields =
                new SortedList<int, IALMSchemaField>();
            SortedList<string, IALMSchemaField> unsortedFields =
                new SortedList<string, IALMSchemaField>();

            // get Entity fields
            Customization providerObject = (Customization) this.otaTDConn.Customization;
            CustomizationTypes typesObj = (CustomizationTypes) providerObject.Types;
            // Only the first type whose Name equals reqType by an exact, case-sensitive comparison
            // is used. If none matches, reqDesiredType stays null and the method throws below.
            List almReqTypes = typesObj.GetEntityCustomizationTypes(0);
            CustomizationReqType reqDesiredType = null;
            for (int i = 1; i <= almReqTypes.Count; i++) {
                CustomizationReqType almReqType = (CustomizationReqType) almReqTypes[i];
                if (almReqType.Name.Equals(reqType)) {
                    reqDesiredType = almReqType;
                    break;
                }
            }

            if (reqDesiredType != null) {
                List almFields = reqDesiredType.Fields;
                for (int j = 1; j <= almFields.Count; j++) {
                    // Entries of a requirement type wrap the base field, so per-type settings are
                    // read from typedField and the rest from the underlying CustomizationField.
                    CustomizationTypedField typedField = (CustomizationTypedField) almFields[j];
                    CustomizationField field           = (CustomizationField) typedField.Field;

                    if (field.IsActive) {
                        IALMSchemaField newField = almSchemaFieldFactory.GetNew();

                        newField.ALMFldName  = field.ColumnName;
                        newField.ALMUserLabel = field.UserLabel;
                        newField.ALMType     = field.Type;
                        // The required flag comes from the typed field, so the same column can be
                        // required for one requirement type and optional for another.
                        newField.IsRequired  = typedField.IsRequired;
                        newField.IsMultiValue = field.IsMultiValue;

                        if (newField.ALMType == Constants.TDFIELD_TYPE.TDTYPE_LIST) {
                            // ListType
                            CustomizationList custList = (CustomizationList) field.List;
                            if (custList != null)
                                newField.ALMListName = custList.Name;

                            if (field.IsVerify)
                                newField.IsVerify = true;
                        }

                        newField.IsCanFilter = field.IsCanFilter;

                        try {
                            int iSorted = sortedFieldNames.IndexOf(newField.ALMFldName);

                            if (iSorted > -1) {
                                sortedFields.Add(iSorted, newField);
                            } else {
                                unsortedFields.Add(newField.ALMUserLabel, newField);
                            }
                        } catch (Exception ex) {
                            _logger.ErrorFormat("Problem adding Field to schema: FieldName({0}), UserLable({1}) Exception({2})", newField.ALMFldName,
                                                newField.ALMUserLabel, ex);
                        }
                    }
                }
            } else {
                // An unknown type name raises ArgumentException instead of returning an empty
                // schema, so callers must handle it.
                throw new ArgumentException("Invalid Requirement Type <" + reqType + ">");
            }

            return new List<IALMSchemaField>(sortedFields.Values.Concat(unsortedFields.Values));
        }

        #endregion

        #region Methods - IAlmHelperBase

        public string GetTDParam(string paramName) {
            Log4NetExtensions.Trace(_logger, "GetTDParam::paramName(" + Log4NetExtensions.LogParam(paramName) + ")");
            // The connection's string indexer returns the value of the named project parameter.
            return this.otaTDConn[paramName];
        }

        /// <summary>
        /// Builds one snapshot that holds the admin flag, the project users and each group's member
        /// names.
        /// </summary>
        public UserGroupMembership GetUserGroupMembership() {
            Log4NetExtensions.Trace(_logger, "GetUserGroupMembership::");
            UserGroupMembership ugm = new UserGroupMembership();

            // Determine if CurrentUser is TDAdmin
            ugm.CurrentUserIsTDAdmin = IsInGroup("TDAdmin");

            // Load runs before Users and UsersGroups are read, so the group lists reflect the
            // server state and not an earlier cached customization.
            Customization providerObject = (Customization) this.otaTDConn.Customization;

            // Force Load of Data
            providerObject.Load();

            CustomizationUsers users     = (CustomizationUsers) providerObject.Users;

            // Populate AlmUser List
            ugm.Users = GetProjectUsers();

            // Get Group Users
            CustomizationUsersGroups groups = (CustomizationUsersGroups) providerObject.UsersGroups;
            List groupsList                 = (List) groups.Groups;
            for (int i = 1; i <= groupsList.Count; i++) {
                CustomizationUsersGroup group = (CustomizationUsersGroup) groupsList[i];
                var gu                        = new GroupUsers();
                gu.Name = group.Name;
                // The GroupUsers object is added before its members are filled in. Because the
                // list holds the reference, the names added in the inner loop still show up in
                // ugm.
                ugm.GroupUsers.Add(gu);
                List userList = (List) group.UsersList();
                for (int j = 1; j <= userList.Count; j++) {
                    CustomizationUser user = (CustomizationUser) userList[j];
                    // Only user names are stored per group, not the user objects.
                    gu.Users.Add(user.Name);
                }
            }

            // Sort Lists
            ugm.GroupUsers = ugm.GroupUsers.OrderBy(m => m.Name).ToList();
            // Users are ordered by UserId and groups by Name, so callers get a stable order
            // whatever order the server returns.
            ugm.Users      = ugm.Users.OrderBy(o => o.UserId).ToList();

            return ugm;
        }

        public string GetUserGroups(string userId) {
            Log4NetExtensions.Trace(_logger, "GetUserGroups::userId(" + Log4NetExtensions.LogParam(userId) + ")");

            Customization providerObject  = (Customization) this.otaTDConn.Customization;
            CustomizationUsers users      = null;
            users     = (CustomizationUsers) providerObject.Users;
            // The entry is indexed by the connection's UserName.
            var user  = (CustomizationUser) users[this.otaTDConn.UserName];
            var lst   = (List) user.GroupsList();
            var lstGr = new List<string>();
            for (int i = 1; i <= lst.Count; i++) {
                var group = (CustomizationUsersGroup) lst[i];
                lstGr.Add(group.Name);
            }

            // Group names are sorted and then joined with ", ". For example, groups "QA" and "Dev"
            // give "Dev, QA", and a user with no groups gives an empty string.
            lstGr.Sort();
            return String.Join(", ", lstGr.ToArray());
        }

        /// <summary>
        /// Returns the identity of the user the connection is logged in as, through out parameters,
        /// using the same Users lookup as GetUserGroups.
        /// </summary>
        public void GetUserInfo(out string userId, out string userFullName, out string userEmail) {
            Log4NetExtensions.Trace(_logger, "GetUserInfo::");

            Customization providerObject = (Customization) this.otaTDConn.Customization;
            CustomizationUsers users      = null;
            users                         = (CustomizationUsers) providerObject.Users;
            var user                      = (CustomizationUser) users[this.otaTDConn.UserName];
            // A null full name is turned into an empty string, while the name and email are passed
            // through as returned, so userEmail can still be null.
            userFullName                  = user.FullName ?? "";
            userId                        = user.Name;
            userEmail                     = user.Email;
        }

        #endregion
    }
}
