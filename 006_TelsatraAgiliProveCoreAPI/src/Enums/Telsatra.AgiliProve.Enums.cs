/*
 * Enums shared across the core API: lock kinds, UI action outcomes, diff results, ruleset
 * parameter and editor kinds, audit actions and entity types, and filter-field keys for the paged
 * audit, task and user queries.
 */
using System;
using System.Web;
using Telsatra.AgiliProve.Core.API.Attributes;
using Telsatra.AgiliProve.Core.API.Extensions;

namespace Telsatra.AgiliProve.Core.API.Enums
{
    #region Lock Types
    /// <summary>
    /// Values are set explicitly from 1, so zero, the default of an unassigned LockType, names no
    /// member.
    /// </summary>
    public enum LockType
    {
        User = 1, SystemParam = 2, Task = 3, ApProc = 4
    }
    #endregion

	#region UI Action Response
    /// <summary>
    /// Type of IUIActionResponse.Status; members number from 0 in declared order, so inserting one
    /// mid-list renumbers every later member.
    /// </summary>
    public enum UIActionResponseType
    {
        Complete,
        CompletePostProcessing,
        NeedsInfoUI,
        FailedShowMessage,
        FailedSilent,
        CustomUI,
		UnhandledException,
		RunAction
    }
    #endregion

	#region HandleUIActionResult
    public enum HandleUIActionResult
    {
        TRUE,FALSE,CONTINUE
    }
    #endregion

	#region DiffType
        /// <summary>
        /// Returned by IDiff.GetDiffType; CHILD_DIFF is kept apart from DIFFERENT, so the two can
        /// be told apart.
        /// </summary>
        public enum DiffType
        {
          SAME,DIFFERENT,CHILD_DIFF
        }
    #endregion

	#region Ruleset
        public enum RulesetVarType { Global, Local, Transaction }
        /// <summary>
        /// Type of IProjectParam.ParamType; numbering starts at 1, so a default value of 0 matches
        /// no member.
        /// </summary>
        public enum ParamType { Text = 1, Checkbox = 2, Group = 3, DropDown = 4, ScriptableText = 5, ScriptableDropDown = 6,
            Script = 7, RiskConfig = 8, RunReportConfig = 9, TestReportConfig = 10, ReqReportConfig = 11, ReqDocumentConfig = 12, ExtraParams = 13}

        /// <summary>
        /// Returned by GetParameterType on ICondition and IConsequence for each parameter index.
        /// </summary>
        public enum ParamEditorType { TEXTBOX, CHECKBOX, COMBOBOX, CONSEQUENCELIST, CONDITIONLIST, RULELIST, VERIFICATIONLIST, GROUPLIST, FIELDLIST, DIALOG, DELEGATE}
    public enum ParamBlankAction { WarnOnBlank, ErrorOnBlank, IgnoreBlank}

    public enum SearchType { CONSEQUENCE, CONDITION, VERIFICATION, TEXT}

    public enum CustomDialogResult { Success, Failure}

        #region User Action
    public enum PreExecuteActionType { None, Refresh, Lock}
    #endregion
    #endregion

	#region Custom/Core Audit Events
    public enum CustomAuditAction { Info, Warning }
    /// <summary>
    /// Type of IAudit.Action; EnumLabel gives display text only to the members that carry it, such
    /// as LoginFailure.
    /// </summary>
    public enum AuditAction
    {
        Custom,
        Login, [EnumLabel("Login Failure")] LoginFailure,
        Logout, Connect, [EnumLabel("Connect Failure")] ConnectFailure,
        Disconnect, Signature, [EnumLabel("Signature Failure")] SignatureFailure,
        SetProjectParams,  CustomInfo, CustomWarning,
        [EnumLabel("Delete Server Task")] DeleteServerTask,
        [EnumLabel("Task Complete")] TaskComplete,
        [EnumLabel("Project Creation")] ProjectCreation,
        EntityUpdate,
        DeleteUser,
        CreateUser,
        AutoCreateUser,
        MovedLinkedProject,
        DebugRunScript,
        StartAPProc,
        DeleteAPProc,
        UpdateAPProc,
        InsertAPProc,
        UpdateSig,
        DeleteSig
    }
    public enum AuditEntityType
    {
        None,
        Signature,
        ProjectParams,
        ServerTask,
        UserInfo,
        UserSecurity,
        DebugRunScript,
        APProcDefinition
    }
    #endregion

    #region Filter Fields
    /// <summary>
    /// Key type of the object-valued filter dictionary taken by the audit service's filtered
    /// queries.
    /// </summary>
    public enum AuditFilterField
    {
        TimestampFrom,
        TimestampTo,
        ObjectUpdated,
        UserId,
        Type,
        Action
    }

    public enum SignatureFilterField
    {
        EntityType,
        EntityId,
        UserId,
        Active
    }

    /// <summary>
    /// Key type for the filter dictionary of ITaskService.GetFilteredTasks.
    /// </summary>
    public enum TaskFilterField
    {
        Status,
        AddlInfo,
        Type,
        Name,
        Owner,
        CreationDateTime
    }

    /// <summary>
    /// Key type for the filter dictionary of IUserInfoService.GetFilteredUserInfos.
    /// </summary>
    public enum UserFilterField
    {
        UserId,
        FullName,
        Email,
        IsAdmin,
        IsLocked,
        AuthService
    }
    #endregion
}
