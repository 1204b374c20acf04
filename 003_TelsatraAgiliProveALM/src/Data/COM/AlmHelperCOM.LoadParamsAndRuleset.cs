/*
 * Reads users, groups, modules, lists, project properties and stored settings through the OTA
 * connection in otaTDConn, and turns them into plain strings, flags and ruleset state. The user,
 * group, module and list methods go through the connection's Customization object. The parameter
 * and ruleset loaders go through CommonSettings: each opens a named settings category, reads keys
 * by name and closes the category before it returns. LoadProjectParameters fills a ruleset context
 * with global variables, script objects and extra parameters, and LoadRulesetFromProject feeds
 * stored XML into that context and its per-entity rulesets. The version-control check caches its
 * answer in fields keyed by the connection's current domain and project.
 */
using System;
using System.Text;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml.Linq;
using System.ComponentModel;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Reflection;
using System.Diagnostics;
using System.Security;

using log4net;

using Newtonsoft.Json;

using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
using Telsatra.AgiliProve.Core.API.Models;


using Mercury.TD.Client.Ota.QC9;
using Module = Mercury.TD.Client.Ota.QC9.Module;
using Telsatra.AgiliProve.ALM.Web.ServerTasks;
using Telsatra.Analyzer.Log;

namespace Telsatra.AgiliProve.ALM.Data.COM {
  public partial class AlmHelperCOM : IAlmHelper {

    /// <summary>
    /// Builds recipients from comma-separated users and groups. With queue set, a user entry
    /// wrapped in brackets is treated as a group. For example, users "ann,[QA]" with groups "Dev"
    /// gives the users ["ann"] and the groups ["Dev","QA"]. Without queue, every user entry is
    /// copied as is, brackets included. Members of each group are then appended after the direct
    /// users, and no name is added twice.
    /// </summary>
    public List<string> GetUserListForEmail(string users, string groups, bool queue) {
      _logger.Trace($"GetUserListForEmail::users({users.LogParam()})  groups({groups.LogParam()})  queue({queue.LogParam()})");

      Customization otaTDCustomization = (Customization)otaTDConn.Customization;
      List<string> returnValue = new List<string>();
      // Empty entries are dropped, so "a,,b" yields two names. Whitespace around a name is kept.
      List<string> groupsList = groups.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();
      List<string> usersList = users.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();

      CustomizationUsersGroups otaGroups = (CustomizationUsersGroups)otaTDCustomization.UsersGroups;

      if (queue) {
        foreach (string cUser in usersList) {
          if (cUser.StartsWith("[") && cUser.EndsWith("]")) {
            string group = cUser.GetTextBetween("[", "]");
            // Keeps the group list free of duplicates, so each group's members are fetched only
            // once.
            if (!groupsList.Contains(group))
              groupsList.Add(group);
          } else {
            returnValue.Add(cUser);
          }
        }
      } else {
        returnValue.AddRange(usersList);
      }

      foreach (string group in groupsList) {
        // A group whose lookup or member listing throws is skipped by the empty catch, and the
        // remaining groups are still processed.
        try {
          // get the group object
          CustomizationUsersGroup otaGroup = (CustomizationUsersGroup)otaGroups[group];

          //Get user in the group
          List otaUsers = (List)otaGroup.UsersList();

          //Iterate through all users of the selected group
          for (int counter = otaUsers.Count, i = 1; i <= counter; i++) {
            CustomizationUser otaUser = (CustomizationUser)otaUsers[i];
            if (!returnValue.Contains(otaUser.Name))
              returnValue.Add(otaUser.Name);
          }
        } catch { }
      }

      return returnValue;
    }

    /// <summary>
    /// Maps each module the connection reports as visible to an entity name, leaving out names
    /// listed in hideModules; a null hideModules hides nothing. A module name not matched in the
    /// switch adds nothing. "Test Lab" yields both TestSet and Run, each hidden on its own: with
    /// hideModules ["Run"], it gives just "TestSet".
    /// </summary>
    public List<string> GetVisisbleModules(List<string> hideModules = null) {
      _logger.Trace($"GetVisisbleModules::hideModules({hideModules.LogParam()})");

      if (hideModules == null)
        hideModules = new List<string>();

      List<string> returnValue = new List<string>();

      Customization otaCustomization = (Customization)otaTDConn.Customization;
      CustomizationModules otaModules = (CustomizationModules)otaCustomization.Modules;
      List cModules = (List)otaModules.Modules;
      for (int counter = cModules.Count, i = 1; i <= counter; i++) {
        // The Modules list holds module indices. The same index fetches the module object and
        // checks its visibility.
        int mIdx = (int)cModules[i];
        Module otaModule = (Module)otaModules[mIdx];
        if (otaTDConn.get_ModuleVisible(mIdx)) {
          switch (otaModule.Name) {
            case "Requirements": {
              if (!hideModules.Contains("Req")) {
                returnValue.Add("Req");
              }
              break;
            }
            case "Components": {
              if (!hideModules.Contains("Component")) {
                returnValue.Add("Component");
              }
              break;
            }
            case "Test Plan": {
              if (!hideModules.Contains("Test")) {
                returnValue.Add("Test");
              }
              break;
            }
            case "Test Lab": {
              if (!hideModules.Contains("TestSet")) {
                returnValue.Add("TestSet");
              }
              if (!hideModules.Contains("Run")) {
                returnValue.Add("Run");
              }
              break;
            }
            case "Defects": {
              if (!hideModules.Contains("Defect")) {
                returnValue.Add("Defect");
              }
              break;
            }
          }
        }
      }

      return returnValue;
    }

    public bool IsInGroup(string groupName) {
      _logger.Trace($"IsInGroup::groupName({groupName.LogParam()})");
      // Checks the user name that _otaTDConn reports.
      return IsInGroup(_otaTDConn.UserName, groupName);
    }

    public bool IsInGroup(string userId, string groupName) {
      _logger.Trace($"IsInGroup::userId({userId.LogParam()})  groupName({groupName.LogParam()})");

      Customization otaTDCustomization = (Customization)otaTDConn.Customization;
      CustomizationUsers otaUsers = null;
      otaUsers = (CustomizationUsers)otaTDCustomization.Users;
      // The user object is looked up by id, and its indexer, given a group name, returns whether
      // the user belongs to that group.
      CustomizationUser otaUser = (CustomizationUser)otaUsers[userId];
      return otaUser[groupName];
    }

    /// <summary>
    /// Returns true as soon as any top-level node under the list's root has children of its own. A
    /// flat list, or a list whose root has no children, returns false.
    /// </summary>
    public bool IsListHierarchical(string listName) {
      _logger.Trace($"IsListHierarchical::listName({listName.LogParam()})");
      List<String> nodeListNames = new List<string>();
      CustomizationList otaList = GetCustomizationList(listName);

      CustomizationListNode otaListRootNode = (CustomizationListNode)otaList.RootNode;
      List otaListRootChildren = (List)otaListRootNode.Children;
      for (int rootCounter = otaListRootChildren.Count, ii = 1; ii <= rootCounter; ii++) {
        CustomizationListNode otaListChildNode = (CustomizationListNode)otaListRootChildren[ii];
        if (otaListChildNode.ChildrenCount > 0)
          return true;
      }

      return false;
    }

    public bool IsVersionControlEnabled() {
      _logger.Trace($"IsVersionControlEnabled::");
      return IsVersionControlEnabled(otaTDConn.DomainName, otaTDConn.ProjectName);
    }

    public bool IsVersionControlEnabled(string domain, string project) {
      _logger.Trace($"IsVersionControlEnabled::domain({domain.LogParam()})  project({project.LogParam()})");
      // Reads the property again only on the first call, or when the connection's "domain/project"
      // key (for example "D1/P1") differs from the cached one. Otherwise the cached flag is
      // returned.
      if (!_isVerCtrlChecked || !_verCtrlCheckedProject.Equals(otaTDConn.DomainName + "/" + otaTDConn.ProjectName)) {
        _verCtrlCheckedProject = otaTDConn.DomainName + "/" + otaTDConn.ProjectName;
        _isVerCtrlChecked = true;
        ProjectProperties otaPrjProperties = (ProjectProperties)otaTDConn.ProjectProperties;
        string vcs = otaPrjProperties["VCS"];
        // Only the exact value "N" disables version control; any other string, such as "Y", counts
        // as enabled.
        if (vcs.Equals("N"))
          _isVerCtrlEnabled = false;
        else
          _isVerCtrlEnabled = true;
      }
      return _isVerCtrlEnabled;
    }

    public bool LoadProjectParameters(IRulesetContext rulesetContext, Type apGlobalType) {
      _logger.Trace($"LoadProjectParameters::rulesetContext({rulesetContext.LogParam()})  apGlobalType({apGlobalType.LogParam()})");

      TDConnection otaTDConn = this.otaTDConn;
      bool returnValue = true;

      Settings cSettings = (Settings)otaTDConn.CommonSettings;

      // Fresh dictionaries replace any earlier ones, so the results of a previous load are
      // dropped.
      rulesetContext.Scripts = new Dictionary<string, Microsoft.CodeAnalysis.Scripting.Script<Object>>();
      rulesetContext.ExtraParams = new Dictionary<string, Dictionary<string, Dictionary<string, string>>>();
      cSettings.Refresh("ProjectParams");
      cSettings.Open("ProjectParams");
      // Every declared parameter is processed even after one fails, so the returned false just
      // reports that at least one required parameter ended up empty.
      foreach (IProjectParam projectParam in rulesetContext.projectParamList.ParamList) {
        string pValue = cSettings[projectParam.VarName];
        if (pValue == null) {
          rulesetContext.SetVariable(projectParam.VarName, projectParam.DefaultValue, RulesetVarType.Global);
          // For a missing setting, the required check looks at the default. A required parameter
          // with an empty default makes the method return false.
          if (projectParam.Required && !(projectParam.DefaultValue.Length > 0)) {
            returnValue = false;
          }
        } else {
          // Only scriptable parameters whose value starts with the marker are compiled. Their raw
          // value, marker included, is still stored as a variable below.
          if ((projectParam.ParamType == ParamType.ScriptableText
            || projectParam.ParamType == ParamType.ScriptableDropDown
            || projectParam.ParamType == ParamType.Script)
            && pValue.StartsWith("~~SCRIPT~~")) {

            // Debug information is emitted, and the dynamic-binding assemblies and the core
            // extensions assembly are referenced, so script code can use dynamic objects and those
            // extension methods.
            Microsoft.CodeAnalysis.Scripting.ScriptOptions so = Microsoft.CodeAnalysis.Scripting.ScriptOptions.Default.WithEmitDebugInformation(true);
            so = so.AddReferences(typeof(System.Dynamic.DynamicObject).GetTypeInfo().Assembly,
              typeof(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo).GetTypeInfo().Assembly,
              typeof(System.Dynamic.ExpandoObject).GetTypeInfo().Assembly,
              typeof(Telsatra.AgiliProve.Core.API.Extensions.StringExtensions).GetTypeInfo().Assembly);
            // Substring(10) strips the ten-character "~~SCRIPT~~" marker, so "~~SCRIPT~~return 1;"
            // becomes the script "return 1;". apGlobalType is the globals type whose members the
            // script sees as globals. Adding a second parameter with the same VarName throws.
            Microsoft.CodeAnalysis.Scripting.Script<object> script = Microsoft.CodeAnalysis.CSharp.Scripting.CSharpScript.Create(pValue.Substring(10), so, apGlobalType);
            rulesetContext.Scripts.Add(projectParam.VarName, script);

          }

          // The value is read as JSON mapping names to string maps, for example
          // {"Defect":{"Severity":"High"}}. If it fails to parse, it is left out of ExtraParams
          // but is still set as a variable below.
          if (projectParam.ParamType == ParamType.ExtraParams) {
            try {
              Dictionary<string, Dictionary<string, string>> tmp1 = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(pValue);
              rulesetContext.ExtraParams.Add(projectParam.VarName, tmp1);
            } catch { }
          }
          
          rulesetContext.SetVariable(projectParam.VarName, pValue, RulesetVarType.Global);
          // A stored but empty value fails a required parameter, even if the parameter has a
          // non-empty default.
          if (projectParam.Required && !(pValue.Length > 0)) {
            returnValue = false;
          }
        }
      }
      cSettings.Close();

      return returnValue;
    }

    /// <summary>
    /// Loads ruleset metadata, the main Context XML, the context-entity XML and each stored
    /// entity's XML into rulesetContext. It returns a "Domain / Project" label for the loaded
    /// project.
    /// </summary>
    public string LoadRulesetFromProject(IRulesetContext rulesetContext) {
      _logger.Trace($"LoadRulesetFromProject::rulesetContext({rulesetContext.LogParam()})");

      string returnValue = null;
      Settings cSettings = (Settings)otaTDConn.CommonSettings;
      cSettings.Open("BravoTia_AgiliProve_ALM_Config");
      cSettings.Refresh("BravoTia_AgiliProve_ALM_Config");
      rulesetContext.ConfigVersion = cSettings["configVersion"];
      rulesetContext.ConfigName = cSettings["configName"];
      rulesetContext.PublishDate = cSettings["publishDate"];

      string cContext = cSettings["Context"];
      // Context is the only key checked for absence, and its absence is reported as a project
      // without a ruleset.
      if (cContext == null)
        throw new InvalidOperationException("Project doesn't appear to contain a ruleset");
      XDocument xd = XDocument.Parse(cContext);
      rulesetContext.DoLoadXML(xd.Root);
      returnValue = otaTDConn.DomainName + " / " + otaTDConn.ProjectName;

      // ContextEntity
      string cContextEntity = cSettings["CONTEXT_RULESET_ENTITY"];
      // No null check is made here. If the key is absent, XDocument.Parse throws.
      xd = XDocument.Parse(cContextEntity);
      rulesetContext.ContextEntity.DoLoadXML(xd.Root);

      // An entity whose key is absent is skipped and keeps whatever state the context already
      // holds for it.
      string[] entityNames = { "Req", "Component", "Resource", "Test", "TestSet", "Run", "Defect" };
      foreach (string entityName in entityNames) {
        string cEntity = cSettings[entityName];
        if (cEntity != null) {

          xd = XDocument.Parse(cEntity);
          rulesetContext.GetRulesetEntity(entityName).DoLoadXML(xd.Root);

        }
      }

      cSettings.Close();

      return returnValue;
    }

    public int PerformCrossProjectCustomization(string targetDomain, string targetProject) {
      _logger.Trace($"PerformCrossProjectCustomization::targetDomain({targetDomain.LogParam()})  targetProject({targetProject.LogParam()})");

      TDConnection otaTDConnection = this.otaTDConn;
      TemplateManager templateManager = otaTDConnection.TemplateManager;

      // The template manager is indexed by target domain and project, and its result decides
      // whether policy enforcement runs.
      int itemRes = templateManager[targetDomain, targetProject];
      int returnValue = 2;

      // Only results 0 and 1 go on to EnforcePolicy, whose value is returned. Any other result
      // returns 2 as it is: for example, itemRes 3 gives 2.
      if (itemRes == 0 || itemRes == 1) {
        returnValue = templateManager.EnforcePolicy[targetDomain, targetProject];
      }

      return returnValue;
    }

    public bool ProjectUpdateSupport_DoUpdate(string projectUpdateDefFile, StringBuilder errors) {
      _logger.Trace($"ProjectUpdateSupport_DoUpdate::projectUpdateDefFile({projectUpdateDefFile.LogParam()})  errors({errors.LogParam()})");
      // Hands this connection to the helper, so the update runs against the currently open
      // project.
      return Web.ServerTasks.ProjectUpdateSupport.ProjectUpdateSupportHelper.DoUpdate(otaTDConn, projectUpdateDefFile, errors);
    }

    public void ProjectUpdateSupportHelper_VerifyDataFile(string projectUpdateDefFile) {
      _logger.Trace($"ProjectUpdateSupportHelper_VerifyDataFile::projectUpdateDefFile({projectUpdateDefFile.LogParam()})");
      Web.ServerTasks.ProjectUpdateSupport.ProjectUpdateSupportHelper.VerifyDataFile(projectUpdateDefFile);
    }

    /// <summary>
    /// Overwrites only keys already present in the two dictionaries, and only when a stored value
    /// exists. A key absent from settings keeps its existing value.
    /// </summary>
    public void ReadProjectParamsAndValues(ProjectParamsAndValues ppv) {
      _logger.Trace($"ReadProjectParamsAndValues::ppv({ppv.LogParam()})");
      Settings cSettings = (Settings)otaTDConn.CommonSettings;

      // Read Project Parameters
      cSettings.Refresh("ProjectParams");
      cSettings.Open("ProjectParams");
      // The keys are copied to a list first, because the loop writes back into the same dictionary
      // while it iterates.
      foreach (string key in ppv.ProjectParameterValues.Keys.ToList()) {
        string pValue = cSettings[key];
        if (pValue != null)
          ppv.ProjectParameterValues[key] = pValue;
      }
      cSettings.Close();

      // Read Template Parameters
      cSettings.Refresh("TemplateParams");
      cSettings.Open("TemplateParams");
      foreach (string key in ppv.TemplateParameterValues.Keys.ToList()) {
        string pValue = cSettings[key];
        if (pValue != null)
          ppv.TemplateParameterValues[key] = pValue;
      }
      cSettings.Close();
    }

  }
}
