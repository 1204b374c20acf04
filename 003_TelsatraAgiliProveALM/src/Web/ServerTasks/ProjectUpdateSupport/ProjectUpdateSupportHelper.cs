/*
 * Reads an XML definition into a ProjectCustomization and applies it to an ALM project through an
 * open OTA connection. DoUpdate parses the file and runs verifyData, which loads the project
 * customization and compares the project's fields with the expected fields. Only if that check
 * passes does it call updateData, which changes groups, module access, lists, requirement types,
 * fields and transition rules on the same loaded Customization object, committing section by
 * section. The small setters change a value only when it differs from the current one, and they
 * print and swallow their own errors. ReadItem and GetResourceName supply requirement type icon
 * text from embedded resources, which updateData writes to the database with an SQL UPDATE.
 */
using System;
using System.Text;
using System.Reflection;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.IO;
using System.Xml.Serialization;
using System.Data.OleDb;

using Mercury.TD.Client.Ota.QC9;
using Module = Mercury.TD.Client.Ota.QC9.Module;
using Telsatra.Analyzer.Log;
using log4net;

namespace Telsatra.AgiliProve.ALM.Web.ServerTasks.ProjectUpdateSupport
{
    /// <summary>
    /// Stateless static helper: its only field is the logger, and every method gets the OTA objects
    /// it works on as parameters.
    /// </summary>
    [AnalyzeLogging()]
    internal class ProjectUpdateSupportHelper
    {
        /// <summary>
        /// Logger named after this class's full type name, taken by reflection from the static
        /// initializer's declaring type; every method writes its Trace entry line through it.
        /// </summary>
        static ILog _logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

        /// <summary>
        /// Parses the definition file into a ProjectCustomization and returns it without contacting
        /// any project, so it only shows that the file deserializes. Any failure while opening or
        /// parsing, such as a missing file or XML that doesn't fit the type, is logged and rethrown
        /// as an ArgumentException that names the file, with the original exception as its inner
        /// exception.
        /// </summary>
        public static ProjectCustomization VerifyDataFile(String xmlDefinitionFile)
        {
            _logger.Trace($"VerifyDataFile::xmlDefinitionFile({xmlDefinitionFile.LogParam()})");

            try
            {
                // Built for the same root type as in DoUpdate, so both methods accept the same
                // file layout.
                XmlSerializer serializer = new XmlSerializer(typeof(ProjectCustomization));
                TextReader reader = new StreamReader(xmlDefinitionFile);
                ProjectCustomization data = (ProjectCustomization)serializer.Deserialize(reader);
                reader.Close();

                return data;
            }
            catch (Exception e)
            {
                _logger.Error($"Error verifying datafile: {xmlDefinitionFile}", e);
                throw new ArgumentException($"Error verifying datafile: {xmlDefinitionFile}", e);
            }
        }

        /// <summary>
        /// Entry point for applying a definition file to the connected project. It parses the file
        /// itself, and here parse failures propagate unwrapped, unlike in VerifyDataFile. Returns
        /// false, with one line per problem appended to errors, when verification fails, and then
        /// nothing in the project is changed. Returns true once updateData has run, and the bool
        /// returned by updateData is ignored.
        /// </summary>
        public static Boolean DoUpdate(TDConnection otaTDConn, String xmlDefinitionFile, StringBuilder errors)
        {
            _logger.Trace($"DoUpdate::otaTDConn({otaTDConn.LogParam()})" +
                $"  xmlDefinitionFile({xmlDefinitionFile.LogParam()})" +
                $"  errors({errors.LogParam()})"
                );

            XmlSerializer serializer = new XmlSerializer(typeof(ProjectCustomization));
            TextReader reader = new StreamReader(xmlDefinitionFile);
            ProjectCustomization data = (ProjectCustomization)serializer.Deserialize(reader);
            reader.Close();

            // verifyData calls Customization.Load, and updateData works on that loaded
            // customization without loading it again, so this call has to come first.
            if (!verifyData(otaTDConn, data, errors))
                return false;

            updateData(otaTDConn, data);

            return true;
        }

        /// <summary>
        /// For each entity type in the Verification section, compares the project's active
        /// non-system fields with the expected fields by column name and user label. Each mismatch
        /// adds a line to errors and makes the result false. Checking goes on after a failure, so
        /// every problem is reported in one pass. The expected field lists in data are consumed:
        /// matched entries are removed, so running this twice on the same object doesn't give the
        /// same result.
        /// </summary>
        private static Boolean verifyData(TDConnection otaTDConn, ProjectCustomization data, StringBuilder errors)
        {
            _logger.Trace($"verifyData::otaTDConn({otaTDConn.LogParam()})  data({data.LogParam()})  errors({errors.LogParam()})");

            var result = true;

            Customization otaCust = otaTDConn.Customization;
            // Load reads the current customization from the server. The Fields read below, and
            // everything updateData does later, are based on this state.
            otaCust.Load();

            CustomizationFields otaFields = otaCust.Fields;


            List otaEntityFields;
            CustomizationField otaField;

            // Example: the expected fields are A, B and C, and the project has active non-system
            // fields A (same label) and D. A matches and is removed, and D gives "exists and
            // wasn't defined". After the inner loop, B and C each give "was defined and doesn't
            // exist", so the result is false with three error lines.
            foreach(var almVerifyEntity in data.Verification.AlmVerifyEntities)
            {
                otaEntityFields = otaFields.Fields[almVerifyEntity.EntityType];
                int fn = 1;
                // The OTA list is indexed from 1, so the loop runs from 1 to Count inclusive.
                while (fn <= otaEntityFields.Count)
                {
                    otaField = otaEntityFields[fn];

                    // Inactive and system fields are skipped. An expected column that matches only
                    // such a field stays in the list and is reported below as not existing in the
                    // project.
                    if (otaField.IsActive && !otaField.IsSystem)
                    {
                        var entity = almVerifyEntity.AlmVerifyFields.Where(m => m.ColumnName.Equals(otaField.ColumnName));

                        // Only the first definition with a matching column name is compared. Any
                        // duplicates are removed together with it.
                        if (entity.Count() > 0)
                        {
                            var currentDefinition = entity.First();

                            // The label comparison is ordinal and case-sensitive. The message
                            // shows the project label first and the expected label second.
                            if (!currentDefinition.UserLabel.Equals(otaField.UserLabel))
                            {
                                errors.AppendLine($"{otaField.ColumnName} invalid label: {otaField.UserLabel} :: {currentDefinition.UserLabel}");
                                result = false;
                            }
                            almVerifyEntity.AlmVerifyFields.RemoveAll(m => m.ColumnName.Equals(otaField.ColumnName));
                        }
                        else
                        {
                            errors.AppendLine($"{otaField.ColumnName} exists and wasn't defined");
                            result = false;
                        }
                    }
                    fn++;
                }

                // What is left here matched no active non-system field of this entity type.
                foreach (var entity in almVerifyEntity.AlmVerifyFields)
                {
                    errors.AppendLine($"{entity.ColumnName} was defined and doesn't exist in project");
                    result = false;
                }
            }


            return result;
        }

        /// <summary>
        /// Applies the Update section in a fixed order: add, modify and remove groups; module
        /// access; add and remove list items; remove, modify and add requirement types; icons;
        /// field changes per entity; transition rules; and finally a server version increment. Most
        /// sections end with Commit, so an exception in a later section leaves the earlier ones
        /// already stored. Progress is printed to standard output. Returns true when it reaches the
        /// end; otherwise an exception escapes to the caller.
        /// </summary>
        private static Boolean updateData(TDConnection otaTDConn, ProjectCustomization data)
        {
            _logger.Trace($"updateData::otaTDConn({otaTDConn.LogParam()})  data({data.LogParam()})");

            Customization otaCust = otaTDConn.Customization;
            CustomizationFields otaFields = otaCust.Fields;
            CustomizationLists otaRootList = otaCust.Lists;
            CustomizationTypes otaRootTypes = otaCust.Types;
            // Entity type passed to RemoveCustomizationType and AddCustomizationType. It is the
            // same 0 that the lookup helpers pass to GetEntityCustomizationTypes, so both work on
            // the same type list.
            var entityType = 0;

            #region Add Groups
            if (data.Update.AlmGroups.AddGroup.Count > 0)
            {
                foreach (var addGroup in data.Update.AlmGroups.AddGroup)
                {
                    // The first pass only creates the groups. With FromName set, the new group is
                    // created as a copy of that group; without it, an empty group is added.
                    var otaGroups = otaCust.UsersGroups;

                    if (!String.IsNullOrEmpty(addGroup.FromName))
                    {
                        Console.WriteLine($"        Adding Group {addGroup.NewName} as {addGroup.FromName}");
                        otaGroups.AddGroupAsGroup(addGroup.NewName, addGroup.FromName);
                    }
                    else
                    {
                        Console.WriteLine($"        Adding Group {addGroup.NewName}");
                        otaGroups.AddGroup(addGroup.NewName);
                    }
                }

                // Commit and reload before the second pass, so that the new groups exist when
                // actions and permissions are set on them by name.
                Console.WriteLine("    Committing...");
                otaCust.Commit();
                otaCust.Load();

                foreach (var addGroup in data.Update.AlmGroups.AddGroup)
                {
                    // Actions and permissions are applied only to groups copied from another
                    // group. A group added without FromName receives none of the ActionSecurities,
                    // TablePermissions or TableFieldPermissions listed for it.
                    if (!String.IsNullOrEmpty(addGroup.FromName))
                    {
                        // A copy of TDAdmin loses its administration rights unless PreserveTDAdmin
                        // is set. This runs before the explicit settings below, so those settings
                        // can grant some of these rights back.
                        if (addGroup.FromName.Equals("TDAdmin"))
                        {
                            if (!addGroup.PreserveTDAdmin)
                            {
                                Console.WriteLine($"        Removing TDAdmin Administration Security from {addGroup.NewName}...");
                                RemoveTDAdminExtras(otaCust, addGroup.NewName);
                            }
                        }

                        if (addGroup.ActionSecurities.Count > 0)
                        {
                            // Each action is set by name for the new group; an unknown action name
                            // is printed by SetQCAction and skipped.
                            var otaActions = otaCust.Actions;
                            foreach (var actionSecurity in addGroup.ActionSecurities)
                            {
                                SetQCAction(otaActions, actionSecurity.ActionName, addGroup.NewName, actionSecurity.Value);
                            }
                        }

                        if (addGroup.TablePermissions.Count > 0)
                        {
                            var otaPermissions = otaCust.Permissions;
                            foreach (var tablePermission in addGroup.TablePermissions)
                            {
                                // Uses the six-argument overload, so add, delete and modify
                                // permissions are all written for each listed table.
                                SetTablePermissions(otaPermissions, tablePermission.TableName, addGroup.NewName, tablePermission.Add, tablePermission.Delete, tablePermission.Modify);
                            }
                        }

                        if (addGroup.TableFieldPermissions.Count > 0)
                        {
                            var otaPermissions = otaCust.Permissions;
                            foreach (var tableFieldPermission in addGroup.TableFieldPermissions)
                            {
                                // "*" expands to every field the project lists for the table,
                                // whether active, inactive or system, and gives each the same
                                // value. The modify-group section below has no such expansion and
                                // passes "*" on as a field name.
                                if (tableFieldPermission.FieldName.Equals("*"))
                                {
                                    List otaTableFields = otaFields.Fields[tableFieldPermission.TableName];

                                    int fn = 1;
                                    while (fn <= otaTableFields.Count)
                                    {
                                        CustomizationField otaField = otaTableFields[fn];
                                        SetTableFieldPermissions(otaPermissions, tableFieldPermission.TableName, otaField.ColumnName, addGroup.NewName, tableFieldPermission.Value);
                                        fn++;
                                    }
                                }
                                else
                                {
                                    SetTableFieldPermissions(otaPermissions, tableFieldPermission.TableName, tableFieldPermission.FieldName, addGroup.NewName, tableFieldPermission.Value);
                                }
                            }
                        }
                    }
                }

                // The second commit stores the action and permission changes made after the
                // reload.
                Console.WriteLine("    Committing...");
                otaCust.Commit();
            }
            #endregion

            #region Modify Groups
            // Each group's actions and permissions are set under its current name. The rename
            // comes last, so those calls still find the group.
            if (data.Update.AlmGroups.ModifyGroup.Count > 0)
            {
                foreach (var modifyGroup in data.Update.AlmGroups.ModifyGroup)
                {
                    Console.WriteLine($"        Modifying Group {modifyGroup.Name}");

                    if (modifyGroup.ActionSecurities.Count > 0)
                    {
                        var otaActions = otaCust.Actions;
                        foreach (var actionSecurity in modifyGroup.ActionSecurities)
                        {
                            SetQCAction(otaActions, actionSecurity.ActionName, modifyGroup.Name, actionSecurity.Value);
                        }
                    }

                    if (modifyGroup.TablePermissions.Count > 0)
                    {
                        var otaPermissions = otaCust.Permissions;
                        foreach(var tablePermission in modifyGroup.TablePermissions)
                        {
                            SetTablePermissions(otaPermissions, tablePermission.TableName, modifyGroup.Name, tablePermission.Add, tablePermission.Delete, tablePermission.Modify);
                        }
                    }

                    if (modifyGroup.TableFieldPermissions.Count > 0)
                    {
                        var otaPermissions = otaCust.Permissions;
                        foreach(var tableFieldPermission in modifyGroup.TableFieldPermissions)
                        {
                            // FieldName is passed as is; "*" is not expanded here.
                            SetTableFieldPermissions(otaPermissions, tableFieldPermission.TableName, tableFieldPermission.FieldName, modifyGroup.Name, tableFieldPermission.Value);
                        }
                    }

                    if (!String.IsNullOrEmpty(modifyGroup.NewName))
                    {
                        Console.WriteLine($"     Renaming group {modifyGroup.Name} to {modifyGroup.NewName}");
                        var otaGroups = otaCust.UsersGroups;
                        var otaGroup = otaGroups[modifyGroup.Name];
                        // The rename is made on the group object and stored by the Commit after
                        // the loop.
                        otaGroup.Name = modifyGroup.NewName;
                    }
                }
            }
            // This Commit is outside the if, so it runs even when there are no groups to modify.
            otaCust.Commit();
            #endregion

            #region Remove Groups
            // Each removal is tried separately. A failure prints the exception and the loop goes
            // on with the next group, then one Commit stores the removals that succeeded.
            if (data.Update.AlmGroups.RemoveGroup.Count > 0)
            {
                var otaGroups = otaCust.UsersGroups;
                foreach (var removeGroup in data.Update.AlmGroups.RemoveGroup)
                {
                    Console.WriteLine($"        Removing Group {removeGroup.Name}");

                    try
                    {
                        otaGroups.RemoveGroup(removeGroup.Name);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.ToString());
                    }
                }

                otaCust.Commit();
            }
            #endregion

            #region Enable Modules
            // EnableModule commits by itself, so each module's access change is stored as soon as
            // it is made.
            foreach (var moduleAccess in data.Update.ModuleAccesses)
            {
                Console.WriteLine($"        ModuleAccess {moduleAccess.ModuleName}");
                EnableModule(otaCust, moduleAccess.ModuleName, moduleAccess.Groups);
            }
            #endregion

            #region Add List Items
            if (data.Update.ListItems.AddListItems.Count > 0)
            {
                Console.WriteLine("        Adding List Items...");
                foreach (var addListItem in data.Update.ListItems.AddListItems)
                {
                    CustomizationList otaList = null;
                    // The list is looked up by name and created when it doesn't exist, so later
                    // items for the same name add to the same list.
                    if (otaRootList.IsListExist[addListItem.ListName])
                    {
                        otaList = otaRootList[addListItem.ListName];
                    }
                    else
                    {
                        otaList = otaRootList.AddList(addListItem.ListName);
                    }

                    // An item with an empty Value still creates a missing list but adds no node to
                    // it.
                    if (!String.IsNullOrEmpty(addListItem.Value))
                    {
                        var otaNode = otaList.RootNode;

                        try
                        {
                            var otaChildNode = otaNode.AddChild(addListItem.Value);
                            if (!String.IsNullOrEmpty(addListItem.SubNodes))
                            {
                                // SubNodes is split on commas with empty entries dropped, so
                                // "High,,Low" adds High and Low under the new node. Names are not
                                // trimmed, so "High, Low" adds " Low" with its leading space.
                                var subNodes = addListItem.SubNodes.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                                foreach (var subNode in subNodes)
                                {
                                    otaChildNode.AddChild(subNode);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // A failure while adding the value or its children prints the list and
                            // value to standard error and the exception to standard output.
                            // Children added before the failure are kept, and the next item is
                            // processed.
                            Console.Error.WriteLine($"Error on List : {addListItem.ListName} : {addListItem.Value}");
                            Console.Out.WriteLine(e.ToString());
                        }
                    }
                }

                Console.WriteLine("    Committing...");
                otaCust.Commit();
            }
            #endregion

            #region Remove List Items
            if (data.Update.ListItems.RemoveListItems.Count > 0)
            {
                Console.WriteLine("        Removing List Items...");
                foreach (var removeListItem in data.Update.ListItems.RemoveListItems)
                {
                    CustomizationList otaList = null;
                    // A list that doesn't exist is skipped without a message. A failing
                    // RemoveChild prints the exception, and the loop moves on.
                    if (otaRootList.IsListExist[removeListItem.ListName])
                    {
                        try
                        {
                            otaList = otaRootList[removeListItem.ListName];
                            var otaNode = otaList.RootNode;
                            otaNode.RemoveChild(removeListItem.Value);
                        }
                        catch (Exception e)
                        {
                            Console.Out.WriteLine(e.ToString());
                        }
                    }
                }

                Console.WriteLine("    Committing...");
                otaCust.Commit();
            }
            #endregion

            #region Remove Req Types
            // Each name is turned into an ID by GetCustomizationReqTypeId, which gives -1 for an
            // unknown name, and the ID is passed on unchanged. No try/catch surrounds this loop,
            // so an exception here ends updateData with the earlier sections already committed.
            foreach (var removeReqType in data.Update.ReqTypes.RemoveReqTypes)
            {
                Console.WriteLine($"        Removing Req Type <{removeReqType.Name}>...");

                var reqTypeId = GetCustomizationReqTypeId(otaRootTypes, removeReqType.Name);
                otaRootTypes.RemoveCustomizationType(entityType, reqTypeId);
            }
            #endregion

            #region Modify Req Types
            foreach (var modifyReqType in data.Update.ReqTypes.ModifyReqTypes)
            {
                Console.WriteLine($"        Modifying Req Type <{modifyReqType.OrigName}>...");

                // GetCustomizationReqType returns null for an unknown name, and such an entry is
                // skipped.
                CustomizationReqType otaReqType = GetCustomizationReqType(otaRootTypes, modifyReqType.OrigName);
                if (otaReqType == null) continue;

                // An empty NewName, template, coverage or icon leaves the current value.
                // RiskAnalysisType further down is written every time.
                if (!String.IsNullOrEmpty(modifyReqType.NewName))
                {
                    otaReqType.Name = modifyReqType.NewName;
                }

                if (!String.IsNullOrEmpty(modifyReqType.RichTextTemplate))
                {
                    otaReqType.RichTextTemplate = modifyReqType.RichTextTemplate;
                }

                if (!String.IsNullOrEmpty(modifyReqType.Coverage))
                {
                    // Coverage "Y" or "N", in either case, sets direct coverage; any other value
                    // leaves it unchanged.
                    if (modifyReqType.Coverage.Equals("Y", StringComparison.InvariantCultureIgnoreCase)) otaReqType.HasDirectCoverage = true;
                    else if (modifyReqType.Coverage.Equals("N", StringComparison.InvariantCultureIgnoreCase)) otaReqType.HasDirectCoverage = false;
                }

                if (!String.IsNullOrEmpty(modifyReqType.IconName))
                {
                    // The icon is written by an SQL UPDATE through the connection's Command
                    // object, keyed by the type's ID, instead of through a property of the
                    // requirement type.
                    var reqId = otaReqType.ID;
                    var otaCommand = otaTDConn.Command;
                    // The icon text comes from an embedded resource through ReadItem. Each single
                    // quote is doubled so the text fits inside the single-quoted SQL literal; for
                    // example, it's becomes it''s.
                    var iconValue = ReadItem(modifyReqType.IconName).Replace("'", "''");
                    var commandText = $"UPDATE REQ_TYPE SET TPR_ICON_STREAM2 = '{iconValue}' WHERE TPR_TYPE_ID = {reqId}";
                    otaCommand.CommandText = commandText;
                    otaCommand.Execute();
                }

                // Mapping is case-insensitive: ASSESS gives 1, ANALYSIS gives 2, and anything
                // else, including an empty string, gives 0. An entry without a risk type therefore
                // resets it to 0.
                switch (modifyReqType.RiskAnalysisType.ToUpper())
                {
                    case "ASSESS":
                        otaReqType.RiskAnalysisType = 1;
                        break;
                    case "ANALYSIS":
                        otaReqType.RiskAnalysisType = 2;
                        break;
                    default:
                        otaReqType.RiskAnalysisType = 0;
                        break;
                }
            }
            #endregion

            #region Add Req Types
            foreach (var addReqType in data.Update.ReqTypes.AddReqTypes)
            {
                Console.WriteLine($"        Adding Req Type <{addReqType.NewName}>...");

                // FromName names the existing type the new one is based on. It resolves to -1 when
                // that name isn't found, and the value goes to AddCustomizationType unchanged.
                var prevReqId = GetCustomizationReqTypeId(otaRootTypes, addReqType.FromName);
                var newReqId = GetCustomizationReqTypeId(otaRootTypes, addReqType.NewName);
                // A type whose NewName already exists is not changed here, so running the same
                // file again adds no duplicate type. Its icon is still written in the loop after
                // the commit.
                if (newReqId == -1)
                {
                    var otaReqType = otaRootTypes.AddCustomizationType(entityType, addReqType.NewName, prevReqId);

                    if (!String.IsNullOrEmpty(addReqType.RichTextTemplate))
                    {
                        otaReqType.RichTextTemplate = addReqType.RichTextTemplate;
                    }
                    else
                    {
                        // Without a template, the new type's rich text template is set to the
                        // empty string, replacing whatever the type had when it was created.
                        otaReqType.RichTextTemplate = String.Empty;
                    }

                    if (!String.IsNullOrEmpty(addReqType.Coverage))
                    {
                        if (addReqType.Coverage.Equals("Y", StringComparison.InvariantCultureIgnoreCase)) otaReqType.HasDirectCoverage = true;
                        else if (addReqType.Coverage.Equals("N", StringComparison.InvariantCultureIgnoreCase)) otaReqType.HasDirectCoverage = false;
                    }

                    // Same mapping as for modified types: any value other than ASSESS or ANALYSIS
                    // stores 0.
                    switch (addReqType.RiskAnalysisType.ToUpper())
                    {
                        case "ASSESS":
                            otaReqType.RiskAnalysisType = 1;
                            break;
                        case "ANALYSIS":
                            otaReqType.RiskAnalysisType = 2;
                            break;
                        default:
                            otaReqType.RiskAnalysisType = 0;
                            break;
                    }
                }

            }
            #endregion

            Console.WriteLine("    Committing...");
            // This commit stores the removal, modification and addition of requirement types.
            otaCust.Commit();


            // Runs after that commit and looks each type up again by NewName, so the UPDATE uses
            // the ID of the stored type. It covers every entry that has an icon, including names
            // that already existed and were not added above. Any failure, including a lookup that
            // returns null, prints the message and the loop continues.
            foreach (var addReqType in data.Update.ReqTypes.AddReqTypes)
            {
                if (!String.IsNullOrEmpty(addReqType.IconName))
                {
                    Console.WriteLine($"        Modifying Req Type <{addReqType.NewName}> Icon <{addReqType.IconName}>...");

                    try
                    {
                        CustomizationReqType otaReqType = GetCustomizationReqType(otaRootTypes, addReqType.NewName);
                        var reqId = otaReqType.ID;
                        var otaCommand = otaTDConn.Command;
                        var iconValue = ReadItem(addReqType.IconName).Replace("'", "''");
                        var commandText = $"UPDATE REQ_TYPE SET TPR_ICON_STREAM2 = '{iconValue}' WHERE TPR_TYPE_ID = {reqId}";
                        otaCommand.CommandText = commandText;
                        otaCommand.Execute();
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine($"               Error : {e.Message}");                        
                    }
                }
            }

            Console.WriteLine("    Committing...");
            otaCust.Commit();

            #region Alm Entities Update
            #region Alm Entities Modifications

            // For each entity, ModifyFields are applied before AddFields. All of this work, for
            // every entity, is stored by one Commit after the outer loop.
            foreach (var almUpdateEntity in data.Update.AlmUpdateEntities)
            {
                foreach (var modifyField in almUpdateEntity.ModifyFields)
                {
                    // The field is looked up by entity type and field name. No try/catch surrounds
                    // this section, so an exception here ends updateData before that Commit.
                    CustomizationField otaField = otaFields[almUpdateEntity.EntityType, modifyField.FieldName];

                    //Edit Mask
                    if (!String.IsNullOrEmpty(modifyField.EditMask))
                    {
                        // "#NULL#" clears the mask; an empty EditMask leaves the current mask as
                        // it is.
                        if (modifyField.EditMask.Equals("#NULL#"))
                        {
                            otaField.EditMask = "";
                        }
                        else
                        {
                            otaField.EditMask = modifyField.EditMask;
                        }
                    }


                    // For REQ, ReqTypes decides which requirement types carry the field, and
                    // ReqTypesReqd decides for each type whether it is required. The entity-wide
                    // Reqd value is not applied to REQ fields.
                    if (almUpdateEntity.EntityType.Equals("REQ"))
                    {
                        if (!String.IsNullOrEmpty(modifyField.ReqTypes))
                        {
                            var modReqTypes = new List<String>();
                            if (!String.IsNullOrEmpty(modifyField.ReqTypes) && !modifyField.ReqTypes.Equals("*"))
                            {
                                modReqTypes.AddRange(modifyField.ReqTypes.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
                            }

                            var reqTypesReqd = new List<String>();
                            if (!String.IsNullOrEmpty(modifyField.ReqTypesReqd))
                            {
                                reqTypesReqd.AddRange(modifyField.ReqTypesReqd.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
                            }

                            var otaReqTypeList = otaRootTypes.GetEntityCustomizationTypes(0);  // Req=0
                            for (int rtlctr = 1; rtlctr <= otaReqTypeList.Count; rtlctr++)
                            {
                                var otaReqType = otaReqTypeList[rtlctr];
                                // "*" selects every requirement type; otherwise the type name must
                                // appear in the comma list, matched exactly. Types that are not
                                // selected lose the field, and errors from that removal are
                                // ignored. Example: with ReqTypes "Business,Functional" and
                                // ReqTypesReqd "Functional", Business gets the field as optional,
                                // Functional as required, and all other types lose it.
                                if (modifyField.ReqTypes.Equals("*") || modReqTypes.Contains(otaReqType.Name))
                                {
                                    try
                                    {
                                        // Reading a field the type doesn't carry can return null
                                        // or throw. Either way the field is added, so the next
                                        // line can read it.
                                        if (otaReqType[modifyField.FieldName] == null) otaReqType.AddField(modifyField.FieldName);
                                    }
                                    catch
                                    {
                                        otaReqType.AddField(modifyField.FieldName);
                                    }

                                    var otaTypedField = otaReqType[modifyField.FieldName];
                                    // Required is written on every selected type, so a type
                                    // missing from ReqTypesReqd is set back to optional. "*" is
                                    // checked as an element of the split list, so "A,*" also means
                                    // all types.
                                    if (reqTypesReqd.Contains(otaReqType.Name) || reqTypesReqd.Contains("*"))
                                    {
                                        otaTypedField.IsRequired = true;
                                    }
                                    else
                                    {
                                        otaTypedField.IsRequired = false;
                                    }
                                }
                                else
                                {
                                    try
                                    {
                                        otaReqType.RemoveField(modifyField.FieldName);
                                    }
                                    catch
                                    {
                                        // do nothing
                                    }
                                }

                            }
                        }
                    }
                    else
                    {
                        //Required
                        if (!String.IsNullOrEmpty(modifyField.Reqd))
                        {
                            // Only an exact "Y" or "N" changes required. Lower case or any other
                            // value is ignored, unlike AddFields, which upper-cases Reqd first.
                            switch(modifyField.Reqd)
                            {
                                case "Y":
                                    otaField.IsRequired = true;
                                    break;
                                case "N":
                                    otaField.IsRequired = false;
                                    break;
                            }
                        }
                    }

                    //User Label
                    if (!String.IsNullOrEmpty(modifyField.UserLabel))
                    {
                        otaField.UserLabel = modifyField.UserLabel;
                    }

                    // Any non-empty History other than "Y" (in any case) turns history off.
                    if (!String.IsNullOrEmpty(modifyField.History))
                    {
                        Console.WriteLine($"Modify {modifyField.FieldName}/{modifyField.UserLabel} History : {modifyField.History}");
                        if (modifyField.History.Equals("Y", StringComparison.OrdinalIgnoreCase)) otaField.IsHistory = true;
                        else otaField.IsHistory = false;
                    }


                    //LIST:
                    if (otaField.Type == Constants.TDFIELD_TYPE.TDTYPE_STRING && !String.IsNullOrEmpty(modifyField.List))
                    {
                        // A string field with a List named becomes a list field bound to that
                        // list. The list is looked up by name among the project's lists, which at
                        // this point include the ones created in the Add List Items section.
                        otaField.Type = Constants.TDFIELD_TYPE.TDTYPE_LIST;
                        otaField.List = otaRootList[modifyField.List];

                        if (!String.IsNullOrEmpty(modifyField.ListVerify))
                        {
                            switch(modifyField.ListVerify)
                            {
                                case "Y":
                                    otaField.IsVerify = true;
                                    break;
                                case "N":
                                    otaField.IsVerify = false;
                                    break;
                            }
                        }
                    }
                    else if (otaField.Type == Constants.TDFIELD_TYPE.TDTYPE_LIST)
                    {
                        // A field that is already a list field can be bound to another list and
                        // have its verify flag changed. Fields of other types ignore List and
                        // ListVerify.
                        if (!String.IsNullOrEmpty(modifyField.List))
                        {
                            otaField.List = otaRootList[modifyField.List];
                        }

                        if (!String.IsNullOrEmpty(modifyField.ListVerify))
                        {
                            switch (modifyField.ListVerify)
                            {
                                case "Y":
                                    otaField.IsVerify = true;
                                    break;
                                case "N":
                                    otaField.IsVerify = false;
                                    break;
                            }
                        }
                    }

                    // Only "Y" deactivates a field; this section never reactivates one.
                    if (!String.IsNullOrEmpty(modifyField.Deactivate) && modifyField.Deactivate.Equals("Y"))
                        otaField.IsActive = false;
                }
               
                #endregion

                // Each entry creates a new active field of the entity, with settings chosen by
                // ColType: char, number, date or memo, compared case-insensitively. Any other
                // ColType adds nothing beyond the progress line.
                foreach (var addField in almUpdateEntity.AddFields)
                {
                    Console.WriteLine($"{almUpdateEntity.EntityType.ToString()} Add field: {addField.UserLabel}");

                    var reqTypes = new List<String>();
                    // An empty ReqTypes or "*" leaves reqTypes empty, and the REQ step below
                    // treats an empty list as every requirement type.
                    if (!String.IsNullOrEmpty(addField.ReqTypes) && !addField.ReqTypes.Equals("*"))
                    {
                        reqTypes.AddRange(addField.ReqTypes.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
                    }

                    var reqTypesReqd = new List<String>();
                    if (!String.IsNullOrEmpty(addField.ReqTypesReqd))
                    {
                        reqTypesReqd.AddRange(addField.ReqTypesReqd.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
                    }

                    CustomizationField otaField;

                    switch (addField.ColType.ToLower())
                    {
                        case "char":
                            otaField = otaCust.Fields.AddActiveField(almUpdateEntity.EntityType);
                            otaField.UserLabel = addField.UserLabel;
                            // char fields take their size from Length. The number and date
                            // branches use 255, and memo uses -1.
                            otaField.FieldSize = addField.Length;
                            // History is on by default and is turned off only by a non-empty
                            // History other than "Y".
                            otaField.IsHistory = true;
                            // Search must be exactly "Y" for the field to be searchable.
                            otaField.IsSearchable = addField.Search.Equals("Y");
                            if (!String.IsNullOrEmpty(addField.History))
                            {
                                Console.WriteLine($"Add Field {addField.UserLabel} History : {addField.History}");
                                if (addField.History.Equals("Y", StringComparison.OrdinalIgnoreCase)) otaField.IsHistory = true;
                                else otaField.IsHistory = false;
                            }

                            if(!String.IsNullOrEmpty(addField.EditMask))
                            {
                                if(addField.EditMask.Equals("#NULL#"))
                                {
                                    otaField.EditMask = "";
                                }
                                else
                                {
                                    otaField.EditMask = addField.EditMask;
                                }
                            }

                            // A named list takes precedence over UserList. With neither set, the
                            // field is a plain TDTYPE_STRING field.
                            if (!String.IsNullOrEmpty(addField.List))
                            {
                                otaField.List = otaRootList[addField.List];
                                otaField.Type = Constants.TDFIELD_TYPE.TDTYPE_LIST;
                                // ListVerify and ListMultiple must be exactly "Y". ListMultiple is
                                // read only for fields bound to a named list.
                                otaField.IsVerify = addField.ListVerify.Equals("Y");
                                otaField.IsMultiValue = addField.ListMultiple.Equals("Y");
                            }
                            else if (!String.IsNullOrEmpty(addField.UserList) && addField.UserList.ToUpper().Equals("Y"))
                            {
                                // UserList "Y", in any case, makes a user-list field, and its
                                // verify flag also comes from ListVerify.
                                otaField.Type = Constants.TDFIELD_TYPE.TDTYPE_USER;
                                otaField.IsVerify = addField.ListVerify.Equals("Y");
                            }
                            else
                            {
                                otaField.Type = Constants.TDFIELD_TYPE.TDTYPE_STRING;
                            }

                            if (!String.IsNullOrEmpty(addField.Reqd))
                            {
                                switch(addField.Reqd.ToUpper())
                                {
                                    case "Y":
                                        otaField.IsRequired = true;
                                        break;

                                    case "N":
                                        otaField.IsRequired = false;
                                        break;
                                }
                            }

                            // For REQ, RESOURCES, COMPONENT and TEST, IsVersioned "N" (any case)
                            // turns version control off, and any other non-empty value turns it
                            // on. An empty value leaves the new field's default. All other
                            // entities get version control off.
                            if ((almUpdateEntity.EntityType.Equals("REQ")) || (almUpdateEntity.EntityType.Equals("RESOURCES")) || (almUpdateEntity.EntityType.Equals("COMPONENT")) || (almUpdateEntity.EntityType.Equals("TEST")))
                            {
                                if(!String.IsNullOrEmpty(addField.IsVersioned))
                                {
                                    switch(addField.IsVersioned.ToUpper())
                                    {
                                        case "N":
                                            otaField.VersionControl = false;
                                            break;
                                        default:
                                            otaField.VersionControl = true;
                                            break;
                                    } 
                                }
                            }
                            else
                            {
                                otaField.VersionControl = false;
                            }

                            if (almUpdateEntity.EntityType.Equals("REQ"))
                            {
                                var otaReqTypeList = otaRootTypes.GetEntityCustomizationTypes(0);  // Req=0
                                for (int rtlctr = 1; rtlctr <= otaReqTypeList.Count; rtlctr++)
                                {
                                    var otaReqType = otaReqTypeList[rtlctr];
                                    // The field is attached to every type when reqTypes is empty,
                                    // or else to the listed types. The others have it removed,
                                    // with errors ignored.
                                    if (reqTypes.Count == 0 || reqTypes.Contains(otaReqType.Name))
                                    {
                                        try
                                        {
                                            // AddField attaches the new column to the type. If it
                                            // throws, the catch reads the typed field the type
                                            // already has and applies the same required check to
                                            // it.
                                            var otaTypedField = otaReqType.AddField(otaField.ColumnName);
                                            // Here "*" is tested on the raw ReqTypesReqd string.
                                            // Unlike modify, the flag is only ever set to true
                                            // here, never cleared.
                                            if (reqTypesReqd.Contains(otaReqType.Name) || "*".Equals(addField.ReqTypesReqd))
                                            {
                                                otaTypedField.IsRequired = true;
                                            }
                                        }
                                        catch
                                        {
                                            var otaTypedField = otaReqType[otaField.ColumnName];
                                            if (reqTypesReqd.Contains(otaReqType.Name) || "*".Equals(addField.ReqTypesReqd))
                                            {
                                                otaTypedField.IsRequired = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        try
                                        {
                                            otaReqType.RemoveField(otaField.ColumnName);
                                        }
                                        catch
                                        {
                                            // do nothing
                                        }
                                    }

                                }
                            }
                            break;

                        case "number":
                            otaField = otaCust.Fields.AddActiveField(almUpdateEntity.EntityType);
                            otaField.UserLabel = addField.UserLabel;
                            // number fields get a fixed size of 255 and UserColumnType "number"
                            // instead of a Type assignment. No EditMask or list settings are read
                            // for them.
                            otaField.FieldSize = 255;
                            otaField.IsHistory = true;
                            otaField.IsSearchable = addField.Search.Equals("Y");
                            otaField.UserColumnType = "number";
                            if (!String.IsNullOrEmpty(addField.History))
                            {
                                Console.WriteLine($"Add Field {addField.UserLabel} History : {addField.History}");
                                if (addField.History.Equals("Y", StringComparison.OrdinalIgnoreCase)) otaField.IsHistory = true;
                                else otaField.IsHistory = false;
                            }

                            if (!String.IsNullOrEmpty(addField.Reqd))
                            {
                                switch (addField.Reqd.ToUpper())
                                {
                                    case "Y":
                                        otaField.IsRequired = true;
                                        break;

                                    case "N":
                                        otaField.IsRequired = false;
                                        break;
                                }
                            }

                            if ((almUpdateEntity.EntityType.Equals("REQ")) || (almUpdateEntity.EntityType.Equals("RESOURCES")) || (almUpdateEntity.EntityType.Equals("COMPONENT")) || (almUpdateEntity.EntityType.Equals("TEST")))
                            {
                                if (!String.IsNullOrEmpty(addField.IsVersioned))
                                {
                                    switch (addField.IsVersioned.ToUpper())
                                    {
                                        case "N":
                                            otaField.VersionControl = false;
                                            break;
                                        default:
                                            otaField.VersionControl = true;
                                            break;
                                    }
                                }
                            }
                            else
                            {
                                otaField.VersionControl = false;
                            }

                            if (almUpdateEntity.EntityType.Equals("REQ"))
                            {
                                var otaReqTypeList = otaRootTypes.GetEntityCustomizationTypes(0);  // Req=0
                                for (int rtlctr = 1; rtlctr <= otaReqTypeList.Count; rtlctr++)
                                {
                                    var otaReqType = otaReqTypeList[rtlctr];
                                    if (reqTypes.Count == 0 || reqTypes.Contains(otaReqType.Name))
                                    {
                                        try
                                        {
                                            var otaTypedField = otaReqType.AddField(otaField.ColumnName);
                                            // In the number branch, both the add path and the
                                            // fallback compare "*" with the raw ReqTypesReqd
                                            // string, so "*" counts only when it is the whole
                                            // value. With "A,*", only type A becomes required.
                                            if (reqTypesReqd.Contains(otaReqType.Name) || addField.ReqTypesReqd.Equals("*"))
                                            {
                                                otaTypedField.IsRequired = true;
                                            }
                                        }
                                        catch
                                        {
                                            var otaTypedField = otaReqType[otaField.ColumnName];
                                            if (reqTypesReqd.Contains(otaReqType.Name) || addField.ReqTypesReqd.Equals("*"))
                                            {
                                                otaTypedField.IsRequired = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        try
                                        {
                                            otaReqType.RemoveField(otaField.ColumnName);
                                        }
                                        catch
                                        {
                                            // do nothing
                                        }
                                    }

                                }
                            }
                            break;

                        case "date":
                            otaField = otaCust.Fields.AddActiveField(almUpdateEntity.EntityType);
                            otaField.UserLabel = addField.UserLabel;
                            otaField.FieldSize = 255;
                            otaField.IsHistory = true;
                            otaField.IsSearchable = addField.Search.Equals("Y");
                            // date fields set TDTYPE_DATE. Like number fields, they read no
                            // EditMask or list settings.
                            otaField.Type = Constants.TDFIELD_TYPE.TDTYPE_DATE;
                            if (!String.IsNullOrEmpty(addField.History))
                            {
                                Console.WriteLine($"Add Field {addField.UserLabel} History : {addField.History}");
                                if (addField.History.Equals("Y", StringComparison.OrdinalIgnoreCase)) otaField.IsHistory = true;
                                else otaField.IsHistory = false;
                            }

                            if (!String.IsNullOrEmpty(addField.Reqd))
                            {
                                switch (addField.Reqd.ToUpper())
                                {
                                    case "Y":
                                        otaField.IsRequired = true;
                                        break;

                                    case "N":
                                        otaField.IsRequired = false;
                                        break;
                                }
                            }

                            if ((almUpdateEntity.EntityType.Equals("REQ")) || (almUpdateEntity.EntityType.Equals("RESOURCES")) || (almUpdateEntity.EntityType.Equals("COMPONENT")) || (almUpdateEntity.EntityType.Equals("TEST")))
                            {
                                if (!String.IsNullOrEmpty(addField.IsVersioned))
                                {
                                    switch (addField.IsVersioned.ToUpper())
                                    {
                                        case "N":
                                            otaField.VersionControl = false;
                                            break;
                                        default:
                                            otaField.VersionControl = true;
                                            break;
                                    }
                                }
                            }
                            else
                            {
                                otaField.VersionControl = false;
                            }

                            if (almUpdateEntity.EntityType.Equals("REQ"))
                            {
                                var otaReqTypeList = otaRootTypes.GetEntityCustomizationTypes(0);  // Req=0
                                for (int rtlctr = 1; rtlctr <= otaReqTypeList.Count; rtlctr++)
                                {
                                    var otaReqType = otaReqTypeList[rtlctr];
                                    if (reqTypes.Count == 0 || reqTypes.Contains(otaReqType.Name))
                                    {
                                        try
                                        {
                                            var otaTypedField = otaReqType.AddField(otaField.ColumnName);
                                            // Here the add path looks for "*" in the split list,
                                            // but the fallback compares the raw string. With
                                            // ReqTypesReqd "A,*", a type newly given the field
                                            // becomes required, while a type that already had it
                                            // becomes required only if it is A.
                                            if (reqTypesReqd.Contains(otaReqType.Name) || reqTypesReqd.Contains("*"))
                                            {
                                                otaTypedField.IsRequired = true;
                                            }
                                        }
                                        catch
                                        {
                                            var otaTypedField = otaReqType[otaField.ColumnName];
                                            if (reqTypesReqd.Contains(otaReqType.Name) || addField.ReqTypesReqd.Equals("*"))
                                            {
                                                otaTypedField.IsRequired = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        try
                                        {
                                            otaReqType.RemoveField(otaField.ColumnName);
                                        }
                                        catch
                                        {
                                            // do nothing
                                        }
                                    }

                                }
                            }
                            break;

                        case "memo":
                            // Memo fields are created with AddActiveMemoField and size -1. The
                            // rest follows the date branch, including the mixed "*" checks.
                            otaField = otaCust.Fields.AddActiveMemoField(almUpdateEntity.EntityType);
                            otaField.UserLabel = addField.UserLabel;
                            otaField.FieldSize = -1;
                            otaField.IsHistory = true;
                            otaField.IsSearchable = addField.Search.Equals("Y");
                            otaField.Type = Constants.TDFIELD_TYPE.TDTYPE_MEMO;
                            if (!String.IsNullOrEmpty(addField.History))
                            {
                                Console.WriteLine($"Add Field {addField.UserLabel} History : {addField.History}");
                                if (addField.History.Equals("Y", StringComparison.OrdinalIgnoreCase)) otaField.IsHistory = true;
                                else otaField.IsHistory = false;
                            }

                            if (!String.IsNullOrEmpty(addField.Reqd))
                            {
                                switch (addField.Reqd.ToUpper())
                                {
                                    case "Y":
                                        otaField.IsRequired = true;
                                        break;

                                    case "N":
                                        otaField.IsRequired = false;
                                        break;
                                }
                            }

                            if ((almUpdateEntity.EntityType.Equals("REQ")) || (almUpdateEntity.EntityType.Equals("RESOURCES")) || (almUpdateEntity.EntityType.Equals("COMPONENT")) || (almUpdateEntity.EntityType.Equals("TEST")))
                            {
                                if (!String.IsNullOrEmpty(addField.IsVersioned))
                                {
                                    switch (addField.IsVersioned.ToUpper())
                                    {
                                        case "N":
                                            otaField.VersionControl = false;
                                            break;
                                        default:
                                            otaField.VersionControl = true;
                                            break;
                                    }
                                }
                            }
                            else
                            {
                                otaField.VersionControl = false;
                            }

                            if (almUpdateEntity.EntityType.Equals("REQ"))
                            {
                                var otaReqTypeList = otaRootTypes.GetEntityCustomizationTypes(0);  // Req=0
                                for (int rtlctr = 1; rtlctr <= otaReqTypeList.Count; rtlctr++)
                                {
                                    var otaReqType = otaReqTypeList[rtlctr];
                                    if (reqTypes.Count == 0 || reqTypes.Contains(otaReqType.Name))
                                    {
                                        try
                                        {
                                            var otaTypedField = otaReqType.AddField(otaField.ColumnName);
                                            if (reqTypesReqd.Contains(otaReqType.Name) || reqTypesReqd.Contains("*"))
                                            {
                                                otaTypedField.IsRequired = true;
                                            }
                                        }
                                        catch
                                        {
                                            var otaTypedField = otaReqType[otaField.ColumnName];
                                            if (reqTypesReqd.Contains(otaReqType.Name) || addField.ReqTypesReqd.Equals("*"))
                                            {
                                                otaTypedField.IsRequired = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        try
                                        {
                                            otaReqType.RemoveField(otaField.ColumnName);
                                        }
                                        catch
                                        {
                                            // do nothing
                                        }
                                    }

                                }
                            }
                            break;
                    }
                }
            }
            // One commit stores the modify and add work of every entity.
            otaCust.Commit();
            #endregion

            #region Transition Rules

            var otaRulePermissions = otaCust.Permissions;

            foreach(var transitionRules in data.Update.TransitionRules)
            {
                // Each entry addresses the rule set for one table, field and group.
                var otaTransitionRules = otaRulePermissions.TransitionRules[transitionRules.TableName, transitionRules.FieldName, transitionRules.GroupName];

                // RemoveExisting "Y", in any case, clears the existing rules first. The loop keeps
                // removing the rule at index 1, since the remaining ones shift down, until Count
                // reaches 0.
                if(transitionRules.RemoveExisting.ToUpper().Equals("Y"))
                {
                    while (otaTransitionRules.Count > 0)
                    {
                        var sourceTransitionRule = otaTransitionRules[1];
                        otaTransitionRules.RemoveTransitionRule(sourceTransitionRule);
                    }
                }

                // Each added rule is a pair of source and destination values. Existing rules are
                // kept unless they were cleared above.
                foreach(var addTransitionRule in transitionRules.AddTransitionRule)
                {
                    var transitionRule = otaTransitionRules.AddTransitionRule();
                    transitionRule.SourceValue = addTransitionRule.SourceValue;
                    transitionRule.DestinationValue = addTransitionRule.DestinationValue;
                }
            }

            otaCust.Commit();
            #endregion

            // After every section has been committed, the server version is incremented and
            // committed as a last step.
            otaCust.IncrementServerVersion();
            otaCust.Commit();

            return true;
        }

        /// <summary>
        /// Remove TDAdmin Administrator security from cloned TDAdmin group
        /// </summary>
        /// <param name="otaCust"></param>
        /// <param name="groupName"></param>
        private static void RemoveTDAdminExtras(Customization otaCust, String groupName)
        {
            _logger.Trace($"RemoveTDAdminExtras::otaCust({otaCust.LogParam()})  groupName({groupName.LogParam()})");

            // Each listed action is revoked from the group, and modify permission on each listed
            // table is cleared through the four-argument SetTablePermissions, which leaves add and
            // delete permissions unchanged. Every call catches its own errors, so a name the
            // project doesn't know is printed and the remaining calls still run. Nothing is
            // committed here; updateData's commit after the group loop stores these changes.
            var otaActions = otaCust.Actions;
            var otaPermissions = otaCust.Permissions;

            SetQCAction(otaActions, "ac_add_public_favorite_folders", groupName, false);
            SetQCAction(otaActions, "ac_add_public_favorites", groupName, false);
            SetQCAction(otaActions, "ac_modify_major_change", groupName, false);
            SetQCAction(otaActions, "ac_clear_history", groupName, false);
            SetQCAction(otaActions, "ac_configure_mail", groupName, false);

            SetTablePermissions(otaPermissions, "MAILCOND", groupName, false);
            SetTablePermissions(otaPermissions, "MODULES", groupName, false);
            SetTablePermissions(otaPermissions, "SYSTEM_FIELD", groupName, false);
            SetTablePermissions(otaPermissions, "LISTS", groupName, false);

            SetQCAction(otaActions, "ac_reportTemplate_category", groupName, false);
            SetTablePermissions(otaPermissions, "REQ_TYPE", groupName, false);
            SetQCAction(otaActions, "ac_rbt_customize", groupName, false);
            SetQCAction(otaActions, "ac_customize_sprinter", groupName, false);
            SetQCAction(otaActions, "ac_delete_public_favorite_folders", groupName, false);
            SetQCAction(otaActions, "ac_delete_public_favorites", groupName, false);
            SetQCAction(otaActions, "ac_configure_analysis_menu", groupName, false);
            SetQCAction(otaActions, "ac_business_views_category", groupName, false);
            SetQCAction(otaActions, "ac_QPM_Category", groupName, false);
            SetQCAction(otaActions, "ac_modify_public_favorite_folders", groupName, false);
            SetQCAction(otaActions, "ac_modify_public_favorites", groupName, false);
            SetTablePermissions(otaPermissions, "RULES", groupName, false);
            SetQCAction(otaActions, "ac_process_enablement_customize", groupName, false);
            SetTablePermissions(otaPermissions, "GROUPS", groupName, false);
            SetTablePermissions(otaPermissions, "USERS", groupName, false);
            SetTablePermissions(otaPermissions, "SCRIPTS", groupName, false);
            SetQCAction(otaActions, "ac_force_undo_checkout", groupName, false);
        }



        /// <summary>
        /// Makes the group's membership of an action match value. It reads otaAction[groupName] and
        /// calls AddGroup or RemoveGroup only when that differs, so repeating a call changes
        /// nothing. Any failure, such as an unknown action name, is printed and swallowed, and the
        /// message says "removing" whatever value is.
        /// </summary>
        private static void SetQCAction(CustomizationActions otaCustActions, String actionName, String groupName, Boolean value)
        {
            _logger.Trace($"SetQCAction::otaCustActions({otaCustActions.LogParam()})  actionName({actionName.LogParam()})  groupName({groupName.LogParam()})  value({value.LogParam()})");

            try
            {
                var otaAction = otaCustActions[actionName];
                if (otaAction[groupName] != value)
                {
                    if (value) otaAction.AddGroup(groupName);
                    else otaAction.RemoveGroup(groupName);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine($"        Error on removing actionName={actionName} groupName={groupName} value={value}");
            }
        }

        /// <summary>
        /// Changes only CanModifyItem for the table and group, and only when it differs from the
        /// current value. Failures are printed and swallowed.
        /// </summary>
        private static void SetTablePermissions(CustomizationPermissions otaCustPermissions, String tableName, String groupName, Boolean modifyValue)
        {
            _logger.Trace($"SetTablePermissions::otaCustPermissions({otaCustPermissions.LogParam()})  tableName({tableName.LogParam()})  groupName({groupName.LogParam()})  modifyValue({modifyValue.LogParam()})");

            try
            {
                if (otaCustPermissions.CanModifyItem[tableName, groupName] != modifyValue) otaCustPermissions.CanModifyItem[tableName, groupName] = modifyValue;
            }
            catch (Exception e)
            {
                Console.WriteLine($"        Error on removing Group from Table={tableName} groupName={groupName} value={modifyValue}");
            }
        }

        /// <summary>
        /// Sets add, delete and modify permissions for a table and group, writing each one only
        /// when it differs. Add goes through the permissions indexer and modify through
        /// CanModifyItem, both as booleans. CanRemoveItem takes an int with the opposite mapping:
        /// deleteValue true writes 0 and false writes 1. All three writes share one try, so an
        /// exception on one skips the ones after it.
        /// </summary>
        private static void SetTablePermissions(CustomizationPermissions otaCustPermissions, String tableName, String groupName, Boolean addValue, Boolean deleteValue, Boolean modifyValue)
        {
            _logger.Trace($"SetTablePermissions::otaCustPermissions({otaCustPermissions.LogParam()})  tableName({tableName.LogParam()})  groupName({groupName.LogParam()})  addValue({addValue.LogParam()})  deleteValue({deleteValue.LogParam()})  modifyValue({modifyValue.LogParam()})");

            try
            {
                if (otaCustPermissions[tableName, groupName] != addValue) otaCustPermissions[tableName, groupName] = addValue;
                if (otaCustPermissions.CanRemoveItem[tableName, groupName] != (deleteValue ? 0 : 1)) otaCustPermissions.CanRemoveItem[tableName, groupName] = deleteValue ? 0 : 1;
                if (otaCustPermissions.CanModifyItem[tableName, groupName] != modifyValue) otaCustPermissions.CanModifyItem[tableName, groupName] = modifyValue;
            }
            catch (Exception e)
            {
                Console.WriteLine($"        Error on SteTablePremissions for Table={tableName} groupName={groupName} addValue={addValue} deleteValue={deleteValue}");
            }
        }

        private static void SetTableFieldPermissions(CustomizationPermissions otaCustPermissions, String tableName, String fieldName, String groupName, Boolean value)
        {
            _logger.Trace($"SetTableFieldPermissions::otaCustPermissions({otaCustPermissions.LogParam()})  tableName({tableName.LogParam()})  fieldName({fieldName.LogParam()})  groupName({groupName.LogParam()})  value({value.LogParam()})");

            try
            {
                // Same inverted mapping as CanRemoveItem: value true is stored as 0 and false as
                // 1. The value is written only when it changes.
                if (otaCustPermissions.CanModifyField[tableName, fieldName, groupName] != (value ? 0 : 1)) otaCustPermissions.CanModifyField[tableName, fieldName, groupName] = value ? 0 : 1;
            }
            catch(Exception e)
            {
                Console.WriteLine($"        Error on updating Field Security: Table={tableName} Field={fieldName} groupName={groupName} Value={value}");
            }
        }

        /// <summary>
        /// Sets access to the named module for every group in the project. A group gets access when
        /// groupList is "*" or contains its exact name, and loses access otherwise. Example:
        /// "Dev,QA" enables Dev and QA and disables every other group. Commits at the end, even
        /// when no module has that name.
        /// </summary>
        private static void EnableModule(Customization otaCust, String moduleName, String groupList = "*")
        {
            _logger.Trace($"EnableModule::otaCust({otaCust.LogParam()})  moduleName({moduleName.LogParam()})  groupList({groupList.LogParam()})");

            var groups = groupList.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            CustomizationModules otaModules = otaCust.Modules;
            var otaModulesList = otaModules.Modules;

            // Modules gives a 1-based list of IDs. Each module is fetched by ID, and its name is
            // compared exactly with moduleName.
            for (int mctr = 1; mctr <= otaModulesList.Count; mctr++)
            {
                int id = otaModulesList[mctr];
                Module module = otaModules[id];

                if (module.Name.Equals(moduleName))
                {
                    CustomizationUsersGroups otaGroups = otaCust.UsersGroups;
                    var otaGroupsList = otaGroups.Groups;
                    for (int gctr = 1; gctr <= otaGroupsList.Count; gctr++)
                    {
                        CustomizationUsersGroup curGroup = otaGroupsList[gctr];
                        // "*" counts only as the whole groupList. Inside a list such as "Dev,*",
                        // it matches only a group literally named *.
                        if (groupList.Equals("*") || groups.Contains(curGroup.Name))
                        {
                            // The module's access flag is indexed by group ID, not by group name.
                            module[curGroup.ID] = true;
                        }
                        else
                        {
                            module[curGroup.ID] = false;
                        }
                    }
                }
            }

            otaCust.Commit();
        }

        /// <summary>
        /// Request type id search from the entity customization object
        /// </summary>
        /// <param name="otaCustTypes"></param>
        /// <param name="name"></param>
        /// <returns>if found, returns the id, if not, returns -1</returns>
        private static int GetCustomizationReqTypeId(CustomizationTypes otaCustTypes, string name)
        {
            _logger.Trace($"GetCustomizationReqTypeId::otaCustTypes({otaCustTypes.LogParam()})  name({name.LogParam()})");

            var entityType = 0;
            var otaReqTypeList = otaCustTypes.GetEntityCustomizationTypes(entityType);  // Req=0

            // Linear scan of the requirement types; the first exact, case-sensitive name match
            // wins.
            for (int rtlctr = 1; rtlctr <= otaReqTypeList.Count; rtlctr++)
            {
                CustomizationReqType otaReqType = otaReqTypeList[rtlctr];
                if (otaReqType.Name.Equals(name))
                    return otaReqType.ID;
            }

            return -1;
        }

        /// <summary>
        /// Request type search from the entity customization object
        /// </summary>
        /// <param name="otaCustTypes"></param>
        /// <param name="name"></param>
        /// <returns>if found, returns the request type, if not, returns null</returns>
        private static CustomizationReqType GetCustomizationReqType(CustomizationTypes otaCustTypes, string name)
        {
            _logger.Trace($"GetCustomizationReqType::otaCustTypes({otaCustTypes.LogParam()})  name({name.LogParam()})");

            var entityType = 0;
            var otaReqTypeList = otaCustTypes.GetEntityCustomizationTypes(entityType);  // Req=0

            // Same scan as GetCustomizationReqTypeId, returning the type object instead of its ID.
            for (int rtlctr = 1; rtlctr <= otaReqTypeList.Count; rtlctr++)
            {
                CustomizationReqType otaReqType = otaReqTypeList[rtlctr];
                if (otaReqType.Name.Equals(name))
                {
                    return otaReqType;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the full text of the embedded resource that GetResourceName finds for name.
        /// updateData uses it as the requirement type icon value.
        /// </summary>
        public static string ReadItem(String name)
        {
            _logger.Trace($"ReadItem::name({name.LogParam()})");

            var resourceName = GetResourceName(name);
            string result;

            // The using blocks dispose the stream and the reader after the whole resource has been
            // read.
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            using (StreamReader reader = new StreamReader(stream))
                result = reader.ReadToEnd();

            return result;
        }

        /// <summary>
        /// Returns the first manifest resource name of the executing assembly that ends with
        /// searchName + ".txt", or "" when none does. Matching is by suffix, so "Bug" also matches
        /// a resource ending in "RedBug.txt". When several names match, the first in
        /// GetManifestResourceNames order wins.
        /// </summary>
        public static string GetResourceName(string searchName)
        {
            _logger.Trace($"GetResourceName::searchName({searchName.LogParam()})");

            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            var allNames = assembly.GetManifestResourceNames();

            foreach (var name in allNames)
            {
                if (name.EndsWith($"{searchName}.txt"))
                    return name;
            }

            return "";
        }
    }
}
