using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Telsatra.AgiliProve.Core.API;

namespace Telsatra.AgiliProve.ALM.API
{
    /// <summary>
    /// Defines a set of ALM Specific Constants
    /// </summary>
    public class ALMConstants
    {
        /// <summary>
        /// System Name
        /// </summary>
        public const string SYSTEM_NAME = "ALM";
        /// <summary>
        /// Env Variable for Polling Email Queue
        /// </summary>
        public const string EMAIL_QUEUE_INTERVAL = "EMAIL_QUEUE_INTERVAL";
        /// <summary>
        /// Env Variale for Purgeing the Email Queue
        /// </summary>
        public const string EMAIL_PURGE_DAYS = "EMAIL_PURGE_DAYS";
        /// <summary>
        /// Email Status Queued
        /// </summary>
        public const string EMAIL_STATUS_QUEUE = "Queue";
        /// <summary>
        /// Email Status Processing
        /// </summary>
        public const string EMAIL_STATUS_PROCESSING = "Processing";
        /// <summary>
        /// Email Status Sent
        /// </summary>
        public const string EMAIL_STATUS_SENT = "Sent";
        /// <summary>
        /// ALM License Cleanupe Interval
        /// </summary>
        public const string ALM_LICENSE_CLEANUP_INTERVAL = "ALM_LICENSE_CLEANUP_INTERVAL";
        /// <summary>
        /// Env Variable HTML Signature
        /// </summary>
        public const string HTML_SIG_VARNAME = "HTML_SIG";

        /// <summary>
        /// Starting Version Delimiter
        /// </summary>
        public static readonly char StartingVersionDelimiter = '@';
        /// <summary>
        /// Ending Version Delimiter
        /// </summary>
        public static readonly char EndingVersionDelimeter = '!';
        /// <summary>
        /// Excel System Name
        /// </summary>
        public const string EXCEL_SYSTEM_NAME = "Excel Add-in";
        /// <summary>
        /// Licensed Product
        /// </summary>
        public const string LICENSED_PRODUCT = @"qc12_53.agiliprove";
        #region Error Codes
        /// <summary>
        /// No ALM Session found
        /// </summary>
        public const string Error_NoAlmSession= "NoAlmSession";
        #endregion
        #region OTA Entity Types
        /// <summary>
        /// an instance of the Admin.Admin Collection
        /// </summary>
        public const string EntityType_Admin = "Admin";
        /// <summary>
        /// An instance of the Entities.Req Collection
        /// </summary>
        public const string EntityType_Req = "Req";
        /// <summary>
        /// An instance of the Entities.ComponentFolder Collection
        /// </summary>
        public const string EntityType_ComponentFolder = "ComponentFolder";
        /// <summary>
        /// An instance of the Entities.Component Collection
        /// </summary>
        public const string EntityType_Component = "Component";
        /// <summary>
        /// An instance of Entities.ComponentStep Collection
        /// </summary>
        public const string EntityType_ComponentStep = "ComponentStep";
        /// <summary>
        /// An instance of Entities.ComponentParam Collection
        /// </summary>
        public const string EntityType_ComponentParam = "ComponentParam";
        /// <summary>
        /// Resource Folder
        /// </summary>
        public const string EntityType_ResourceFolder = "ResourceFolder";
        /// <summary>
        /// Resource
        /// </summary>
        public const string EntityType_Resource = "Resource";
        /// <summary>
        /// Test Folder
        /// </summary>
        public const string EntityType_TestFolder = "TestFolder";
        /// <summary>
        /// Test
        /// </summary>
        public const string EntityType_Test = "Test";
        /// <summary>
        /// Design Step
        /// </summary>
        public const string EntityType_DesignStep = "DesginStep";
        /// <summary>
        /// Test Configuration
        /// </summary>
        public const string EntityType_TestConfiguration = "TestConfiguration";
        /// <summary>
        /// Test Param
        /// </summary>
        public const string EntityType_TestParam = "TestParam";
        /// <summary>
        /// Lab Folder
        /// </summary>
        public const string EntityType_TestLabFolder = "TestLabFolder";
        /// <summary>
        /// Test Set
        /// </summary>
        public const string EntityType_TestSet = "TestSet";
        /// <summary>
        /// TS Test
        /// </summary>
        public const string EntityType_TSTest = "TSTest";
        /// <summary>
        /// Run
        /// </summary>
        public const string EntityType_Run = "Run";
        /// <summary>
        /// Step
        /// </summary>
        public const string EntityType_Step = "Step";
        /// <summary>
        /// Defect
        /// </summary>
        public const string EntityType_Defect = "Defect";
        /// <summary>
        /// Release
        /// </summary>
        public const string EntityType_Release = "Release";
        #endregion
        #region Link Types
        /// <summary>
        /// Link Req to Req - TraceTo
        /// </summary>
        public const string LinkType_ReqTraceTo = "LinkReqTraceTo";
        /// <summary>
        /// Req to Req - Trace From
        /// </summary>
        public const string LinkType_ReqTraceFrom = "LinkReqTraceFrom";
        /// <summary>
        /// Test to Req - COVERED BY 
        /// </summary>
        public const string LinkType_TestCoverage = "TestCoverage";
        /// <summary>
        /// Req to Test - Covers
        /// </summary>
        public const string LinkType_ReqCoverage = "ReqCoverage";
        /// <summary>
        /// Defect
        /// </summary>
        public const string LinkType_Defect = "Defect";
        /// <summary>
        /// Req
        /// </summary>
        public const string LinkType_Req = "Req";
        /// <summary>
        /// Component
        /// </summary>
        public const string LinkType_Component = "Component";
        /// <summary>
        /// Test
        /// </summary>
        public const string LinkType_Test = "Test";
        /// <summary>
        /// TestSet
        /// </summary>
        public const string LinkType_TestSet = "TestSet";
        /// <summary>
        /// TSTest
        /// </summary>
        public const string LinkType_TSTest = "TSTest";
        /// <summary>
        /// Run 
        /// </summary>
        public const string LinkType_Run = "Run";
        /// <summary>
        /// Step
        /// </summary>
        public const string LinkType_Step = "Step";
        #endregion
        #region Excel Sequence Name

        /// <summary>
        /// Excel Context Dialog Request
        /// </summary>
        public const string EXSUPP_CONTEXT_DIALOG = "ContextDialog";

        /// <summary>
        /// Excel Context Can Login
        /// </summary>
        public const string EXSUPP_CONTEXT_CANLOGIN = "ContextCanLogin";

        /// <summary>
        /// Excel Context Can Logout
        /// </summary>
        public const string EXSUPP_CONTEXT_CANLOGOUT = "ContextCanLogout";

        /// <summary>
        /// Excel Context Failed Sig Request
        /// </summary>
        public const string EXSUPP_CONTEXT_FAILEDSIG = "FAILED_SIG";

        /// <summary>
        /// Excel Requirements New
        /// </summary>
        public const string EXSUPP_REQ_NEW = "ReqNew";

        /// <summary>
        /// Excel Requirements Move To
        /// </summary>
        public const string EXSUPP_REQ_MOVETO = "ReqMoveTo";

        /// <summary>
        /// Excel Requirements Can Post
        /// </summary>
        public const string EXSUPP_REQ_CANPOST = "ReqCanPost";

        /// <summary>
        /// Excel Requirements After Post
        /// </summary>
        public const string EXSUPP_REQ_AFTERPOST = "ReqAfterPost";

        /// <summary>
        /// Excel Requirements Can Delete
        /// </summary>        
        public const string EXSUPP_REQ_CANDELETE = "CanDelete";

        /// <summary>
        /// Excel Requirement Dialog Request
        /// </summary>
        public const string EXSUPP_REQ_DIALOG = "ReqDialog";

        /// <summary>
        ///  Excel Requirement Can Add Req Traces
        /// </summary>
        public const string EXSUPP_REQ_CANADDREQTRACES = "CanAddReqTraces";

        /// <summary>
        ///  Excel Requirement Can Delete Req Traces
        /// </summary>
        public const string EXSUPP_REQ_CANDELETEREQTRACES = "CanDeleteReqTraces";

        /// <summary>
        /// Excel Requirements Entering Module
        /// </summary>
        public const string EXSUPP_REQ_ENTERMODULE = "ReqEnterModule";

        /// <summary>
        /// Excel Requirements Exiting Module
        /// </summary>
        public const string EXSUPP_REQ_EXITMODULE = "ReqExitModule";

        /// <summary>
        /// Excel Component New
        /// </summary>
        public const string EXSUPP_COMPONENT_NEW = "ComponentNew";

        /// <summary>
        /// Excel Component Move To
        /// </summary>
        public const string EXSUPP_COMPONENT_MOVETO = "ComponentMoveTo";

        /// <summary>
        /// Excel Component Can Post
        /// </summary>
        public const string EXSUPP_COMPONENT_CANPOST = "ComponentCanPost";

        /// <summary>
        /// Excel Component After Post
        /// </summary>
        public const string EXSUPP_COMPONENT_AFTERPOST = "ComponentReqAfterPost";

        /// <summary>
        /// Excel Component Can Delete
        /// </summary>        
        public const string EXSUPP_COMPONENT_CANDELETE = "ComponentCanDelete";

        /// <summary>
        /// Excel Component Dialog Request
        /// </summary>
        public const string EXSUPP_COMPONENT_DIALOG = "ComponentDialog";

        /// <summary>
        /// Excel Component Entering Module
        /// </summary>
        public const string EXSUPP_COMPONENT_ENTERMODULE = "ComponentEnterModule";

        /// <summary>
        /// Excel Component Exiting Module
        /// </summary>
        public const string EXSUPP_COMPONENT_EXITMODULE = "ComponentExitModule";

        /// <summary>
        /// Excel Component Step New
        /// </summary>
        public const string EXSUPP_COMPONENT_StepNew = "ComponentStepNew";

        /// <summary>
        /// Excel Component Step Move To
        /// </summary>
        public const string EXSUPP_COMPONENT_StepMoveTo = "ComponentStepMoveTo";

        /// <summary>
        /// Excel Component Step Can Post
        /// </summary>
        public const string EXSUPP_COMPONENT_StepCanPost = "ComponentStepCanPost";

        /// <summary>
        /// Excel Component Step Can Delete
        /// </summary>
        public const string EXSUPP_COMPONENT_StepCanDelete = "ComponentStepCanDelete";

        /// <summary>
        /// Excel Component Step After Post
        /// </summary>
        public const string EXSUPP_COMPONENT_StepAfterPost = "ComponentStepAfterPost";

        /// <summary>
        /// Excel Component Param New
        /// </summary>
        public const string EXSUPP_COMPONENT_ParamNew = "ComponentParamNew";

        /// <summary>
        /// Excel Component Param Move To
        /// </summary>
        public const string EXSUPP_COMPONENT_ParamMoveTo = "ComponentParamMoveTo";

        /// <summary>
        /// Excel Component Param Can Post
        /// </summary>
        public const string EXSUPP_COMPONENT_ParamCanPost = "ComponentParamCanPost";

        /// <summary>
        /// Excel Component Param Can Delete
        /// </summary>
        public const string EXSUPP_COMPONENT_ParamCanDelete = "ComponentParamCanDelete";

        /// <summary>
        /// Excel Component Param After Post
        /// </summary>
        public const string EXSUPP_COMPONENT_ParamAfterPost = "ComponentParamAfterPost";

        /// <summary>
        /// Excel Component Folder New
        /// </summary>
        public const string EXSUPP_COMPONENT_FolderNew = "ComponentFolderNew";

        /// <summary>
        /// Excel ComponentFolder MoveTo
        /// </summary>
        public const string EXSUPP_COMPONENT_FolderMoveTo = "ComponentFolderMoveTo";

        /// <summary>
        /// Excel Component Folder Can Post
        /// </summary>
        public const string EXSUPP_COMPONENT_FolderCanPost = "ComponentFolderCanPost";

        /// <summary>
        /// Excel Component Folder Can Delete
        /// </summary>
        public const string EXSUPP_COMPONENT_FolderCanDelete = "ComponentFolderCanDelete";

        /// <summary>
        /// Excel Component Folder After Post
        /// </summary>
        public const string EXSUPP_COMPONENT_FolderAfterPost = "ComponentFolderAfterPost";

        /// <summary>
        /// Excel Resource New
        /// </summary>
        public const string EXSUPP_RESOURCE_NEW = "ResourceNew";

        /// <summary>
        /// Excel Resource Move To
        /// </summary>
        public const string EXSUPP_RESOURCE_MOVETO = "ResourceMoveTo";

        /// <summary>
        /// Excel Resource Can Post
        /// </summary>
        public const string EXSUPP_RESOURCE_CANPOST = "ResourceCanPost";

        /// <summary>
        /// Excel Resource After Post
        /// </summary>
        public const string EXSUPP_RESOURCE_AFTERPOST = "ResourceAfterPost";

        /// <summary>
        /// Excel Resource Can Delete
        /// </summary>        
        public const string EXSUPP_RESOURCE_CANDELETE = "ResourceCanDelete";

        /// <summary>
        /// Excel Resource Dialog Request
        /// </summary>
        public const string EXSUPP_RESOURCE_DIALOG = "ResourceDialog";

        /// <summary>
        /// Excel Resource Entering Module
        /// </summary>
        public const string EXSUPP_RESOURCE_ENTERMODULE = "ResourceEnterModule";

        /// <summary>
        /// Excel Resource Exiting Module
        /// </summary>
        public const string EXSUPP_RESOURCE_EXITMODULE = "ResourceExitModule";

        /// <summary>
        /// Excel Resource Folder New
        /// </summary>
        public const string EXSUPP_RESOURCE_FolderNew = "ResourceFolderNew";

        /// <summary>
        /// Excel ResourceFolder MoveTo
        /// </summary>
        public const string EXSUPP_RESOURCE_FolderMoveTo = "ResourceFolderMoveTo";

        /// <summary>
        /// Excel Resource Folder Can Post
        /// </summary>
        public const string EXSUPP_RESOURCE_FolderCanPost = "ResourceFolderCanPost";

        /// <summary>
        /// Excel Resource Folder After Post
        /// </summary>
        public const string EXSUPP_RESOURCE_FolderAfterPost = "ResourceFolderAfterPost";

        /// <summary>
        /// Excel Resource Folder Can Delete
        /// </summary>
        public const string EXSUPP_RESOURCE_FolderCanDelete = "ResourceFolderCanDelete";

        /// <summary>
        /// Excel Test New
        /// </summary>
        public const string EXSUPP_TEST_NEW = "TestNew";

        /// <summary>
        /// Excel Test Move To
        /// </summary>
        public const string EXSUPP_TEST_MOVETO = "TestMoveTo";

        /// <summary>
        /// Excel Test Can Post
        /// </summary>
        public const string EXSUPP_TEST_CANPOST = "TestCanPost";

        /// <summary>
        /// Excel Test After Post
        /// </summary>
        public const string EXSUPP_TEST_AFTERPOST = "TestAfterPost";

        /// <summary>
        /// Excel Test Can Delete
        /// </summary>        
        public const string EXSUPP_TEST_CANDELETE = "TestCanDelete";

        /// <summary>
        /// Excel Test Dialog Request
        /// </summary>
        public const string EXSUPP_TEST_DIALOG = "TestDialog";

        /// <summary>
        /// Excel Test Entering Module
        /// </summary>
        public const string EXSUPP_TEST_ENTERMODULE = "TestEnterModule";

        /// <summary>
        /// Excel Test Exiting Module
        /// </summary>
        public const string EXSUPP_TEST_EXITMODULE = "TestExitModule";

        /// <summary>
        /// Excel Test Adding Components
        /// </summary>
        public const string EXSUPP_TEST_CanAddComponentsToTest = "TestCanAddComponentsToTest";

        /// <summary>
        /// Excel Test Removing Components
        /// </summary>
        public const string EXSUPP_TEST_CanRemoveComponentsFromTest = "TestCanRemoveComponentsFromTest";

        /// <summary>
        /// Excel Test Adding Flow to Test
        /// </summary>
        public const string EXSUPP_TEST_CanAddFlowsToTest = "TestCanAddFlowsToTest";

        /// <summary>
        /// Excel Test Removing Flow to Test
        /// </summary>
        public const string EXSUPP_TEST_CanRemoveFlowsFromTest = "TestCanRemoveFlowsFromTest";

        /// <summary>
        /// Test Design Step New
        /// </summary>
        public const string EXSUPP_TEST_DesignStepNew = "DesignStepNew";

        /// <summary>
        /// Test Design Step Move To
        /// </summary>
        public const string EXSUPP_TEST_DesignStepMoveTo = "DesignStepMoveTo";

        /// <summary>
        /// Test Design Step Can Post
        /// </summary>
        public const string EXSUPP_TEST_DesignStepCanPost = "DesignStepCanPost";

        /// <summary>
        /// Test Design Step Can Delete
        /// </summary>
        public const string EXSUPP_TEST_DesignStepCanDelete = "DesignStepCanDelete";

        /// <summary>
        /// Test Design Step After Post
        /// </summary>
        public const string EXSUPP_TEST_DesignStepAfterPost = "DesignStepAfterPost";

        /// <summary>
        /// Test Config New
        /// </summary>
        public const string EXSUPP_TEST_TestConfigurationNew = "TestConfigurationNew";

        /// <summary>
        /// Test Config Move To
        /// </summary>
        public const string EXSUPP_TEST_TestConfigurationMoveTo = "TestConfigurationMoveTo";

        /// <summary>
        /// Test Config Can Post
        /// </summary>
        public const string EXSUPP_TEST_TestConfigurationCanPost = "TestConfigurationCanPost";

        /// <summary>
        /// Test Config Can Delete
        /// </summary>
        public const string EXSUPP_TEST_TestConfigurationCanDelete = "TestConfigurationCanDelete";

        /// <summary>
        /// Test Config After Post
        /// </summary>
        public const string EXSUPP_TEST_TestConfigurationAfterPost = "TestConfigurationAfterPost";

        /// <summary>
        /// Test Parameter New
        /// </summary>
        public const string EXSUPP_TEST_TestParamNew = "TestParamNew";

        /// <summary>
        /// Test Parameter Move To
        /// </summary>
        public const string EXSUPP_TEST_TestParamMoveTo = "TestParamMoveTo";

        /// <summary>
        /// Test Parameter Can Post
        /// </summary>
        public const string EXSUPP_TEST_TestParamCanPost = "TestParamCanPost";

        /// <summary>
        /// Test Parameter Can Delete
        /// </summary>
        public const string EXSUPP_TEST_TestParamCanDelete = "TestParamCanDelete";

        /// <summary>
        /// Test Parameter After Post
        /// </summary>
        public const string EXSUPP_TEST_TestParamAfterPost = "TestParamAfterPost";

        /// <summary>
        /// Test Folder New
        /// </summary>
        public const string EXSUPP_TEST_TestFolderNew = "TestFolderNew";

        /// <summary>
        /// Test Folder Move To
        /// </summary>
        public const string EXSUPP_TEST_TestFolderMoveTo = "TestFolderMoveTo";

        /// <summary>
        /// Test Folder Can Post
        /// </summary>
        public const string EXSUPP_TEST_TestFolderCanPost = "TestFolderCanPost";

        /// <summary>
        /// Test Folder Can Delete
        /// </summary>
        public const string EXSUPP_TEST_TestFolderCanDelete = "TestFolderCanDelete";

        /// <summary>
        /// Test Folder After Post
        /// </summary>
        public const string EXSUPP_TEST_TestFolderAfterPost = "TestFolderAfterPost";

        /// <summary>
        /// Excel Test Set New
        /// </summary>
        public const string EXSUPP_TESTSET_NEW = "TestSetNew";

        /// <summary>
        /// Excel Test Set Move To
        /// </summary>
        public const string EXSUPP_TESTSET_MOVETO = "TestSetMoveTo";

        /// <summary>
        /// Excel Test Set Can Delete
        /// </summary>
        public const string EXSUPP_TESTSET_CANDELETE = "TestSetCanDelete";

        /// <summary>
        /// Excel Test Set Can Post
        /// </summary>
        public const string EXSUPP_TESTSET_CANPOST = "TestSetCanPost";

        /// <summary>
        /// Excel Test Set After Post
        /// </summary>
        public const string EXSUPP_TESTSET_AFTERPOST = "TestSetAfterPost";

        /// <summary>
        /// Excel Test Set Dialog Request
        /// </summary>
        public const string EXSUPP_TESTSET_DIALOG = "TestSetDialog";

        /// <summary>
        /// Excel Test Set Entering Module
        /// </summary>
        public const string EXSUPP_TESTSET_ENTERMODULE = "TestSetEnterModule";

        /// <summary>
        /// Excel Test Set Exiting Module
        /// </summary>
        public const string EXSUPP_TESTSET_EXITMODULE = "TestSetExitModule";

        /// <summary>
        /// Excel Test Set Can Add
        /// </summary>
        public const string EXSUPP_TESTSET_CanAddTests = "TestSetCanAddTests";

        /// <summary>
        /// Excel Test Set Can Remove
        /// </summary>
        public const string EXSUPP_TESTSET_CanRemoveTests = "TestSetCanRemoveTests";

        /// <summary>
        /// Excel Test Set Test New
        /// </summary>
        public const string EXSUPP_TESTSET_TSTestNew = "TSTestNew";

        /// <summary>
        /// Excel Test Set Test Move To
        /// </summary>
        public const string EXSUPP_TESTSET_TSTestMoveTo = "TSTestMoveTo";

        /// <summary>
        /// Excel Test Set Test Can Delete
        /// </summary>
        public const string EXSUPP_TESTSET_TSTestCanDelete = "TSTestCanDelete";

        /// <summary>
        /// Excel Test Set Test Can Post
        /// </summary>
        public const string EXSUPP_TESTSET_TSTestCanPost = "TSTestCanPost";

        /// <summary>
        /// Excel Test Set Test After Post
        /// </summary>
        public const string EXSUPP_TESTSET_TSTestAfterPost = "TSTestAfterPost";

        /// <summary>
        /// Excel Test Set Folder New
        /// </summary>
        public const string EXSUPP_TESTSET_TestLabFolderNew = "TestLabFolderNew";

        /// <summary>
        /// Excel Test Set Folder Move To
        /// </summary>
        public const string EXSUPP_TESTSET_TestLabFolderMoveTo = "TestLabFolderMoveTo";

        /// <summary>
        /// Excel Test Set Folder Can Delete
        /// </summary>
        public const string EXSUPP_TESTSET_TestLabFolderCanDelete = "TestLabFolderCanDelete";

        /// <summary>
        /// Excel Test Set Folder Can Post
        /// </summary>
        public const string EXSUPP_TESTSET_TestLabFolderCanPost = "TestLabFolderCanPost";

        /// <summary>
        /// Excel Test Set Folder After Post
        /// </summary>
        public const string EXSUPP_TESTSET_TestLabFolderAfterPost = "TestLabFolderAfterPost";

        /// <summary>
        /// Excel Run New
        /// </summary>
        public const string EXSUPP_RUN_NEW = "RunNew";

        /// <summary>
        /// Excel Run Move To
        /// </summary>
        public const string EXSUPP_RUN_MOVETO = "RunMoveTo";

        /// <summary>
        /// Excel Run Can Delete
        /// </summary>        
        public const string EXSUPP_RUN_CANDELETE = "RunCanDelete";

        /// <summary>
        /// Excel Run Can Post
        /// </summary>
        public const string EXSUPP_RUN_CANPOST = "RunCanPost";

        /// <summary>
        /// Excel Run After Post
        /// </summary>
        public const string EXSUPP_RUN_AFTERPOST = "RunAfterPost";

        /// <summary>
        /// Excel Run Dialog Request
        /// </summary>
        public const string EXSUPP_RUN_DIALOG = "RunDialog";

        /// <summary>
        /// Excel Run Entering Module
        /// </summary>
        public const string EXSUPP_RUN_ENTERMODULE = "RunEnterModule";

        /// <summary>
        /// Excel Run Exiting Module
        /// </summary>
        public const string EXSUPP_RUN_EXITMODULE = "RunExitModule";

        /// <summary>
        /// Excel Run Step New
        /// </summary>
        public const string EXSUPP_RUN_StepNew = "StepNew";

        /// <summary>
        /// Excel Run StepMoveTo
        /// </summary>
        public const string EXSUPP_RUN_StepMoveTo = "StepMoveTo";

        /// <summary>
        /// Excel Run Step Can Delete
        /// </summary>
        public const string EXSUPP_RUN_StepCanDelete = "StepCanDelete";

        /// <summary>
        /// Excel Run Step Can Post 
        /// </summary>
        public const string EXSUPP_RUN_StepCanPost = "StepCanPost";

        /// <summary>
        /// Excel Run Step After Post
        /// </summary>
        public const string EXSUPP_RUN_StepAfterPost = "StepAfterPost";

        /// <summary>
        /// Excel Defect New
        /// </summary>
        public const string EXSUPP_DEFECT_NEW = "DefectNew";

        /// <summary>
        /// Excel Defect Move To
        /// </summary>
        public const string EXSUPP_DEFECT_MOVETO = "DefectMoveTo";

        /// <summary>
        /// Excel Defect Can Delete
        /// </summary>        
        public const string EXSUPP_DEFECT_CANDELETE = "DefectCanDelete";

        /// <summary>
        /// Excel Defect Can Post
        /// </summary>
        public const string EXSUPP_DEFECT_CANPOST = "DefectCanPost";

        /// <summary>
        /// Excel Defect After Post
        /// </summary>
        public const string EXSUPP_DEFECT_AFTERPOST = "DefectAfterPost";

        /// <summary>
        /// Excel Defect Dialog Request
        /// </summary>
        public const string EXSUPP_DEFECT_DIALOG = "DefectDialog";

        /// <summary>
        /// Excel Defect Entering Module
        /// </summary>
        public const string EXSUPP_DEFECT_ENTERMODULE = "DefectEnterModule";

        /// <summary>
        /// Excel Defect Exiting Module
        /// </summary>
        public const string EXSUPP_DEFECT_EXITMODULE = "DefectExitModule";
        #endregion
        #region Sig Verison Created Options
        /// <summary>
        /// Legacy
        /// </summary>
        public const string LEGACY_SIG_VER_CREATED = "LEGACY";

        /// <summary>
        /// From Test Lab
        /// </summary>
        public const string TESTING_SIG_VER_CREATED = "TESTING";
        #endregion
        #region Project Parameters
        /// <summary>
        /// Run Columns shown in Arguments
        /// </summary>
        public const string PROJPARAM_RUN_UI_COLUMNS = "RUN_UI_COLUMNS";

        /// <summary>
        /// Defect Colums shown in Arguments
        /// </summary>
        public const string PROJPARAM_DEFECT_UI_COLUMNS = "DEFECT_UI_COLUMNS";
        #endregion
        #region Task Info
        /// <summary>
        /// Alm Admin Modle Name
        /// </summary>
        public const string TASK_UIModule = "ALMAdminTaskItemModule";

        /// <summary>
        /// Alm Admin URL
        /// </summary>
        public const string TASK_UIModuleUrl = "alm.js";

        /// <summary>
        /// Purge Task - Domain
        /// </summary>
        public const string TASK_PARAM_TYPE_Domain = "Domain";

        /// <summary>
        /// Purge Task - Project
        /// </summary>
        public const string TASK_PARAM_TYPE_Project = "Project";

        /// <summary>
        /// Purge Task - Template
        /// </summary>
        public const string TASK_PARAM_TYPE_Template = "Template";

        /// <summary>
        /// Create Project Param SQL Server DB
        /// </summary>
        public const string TASK_PARAM_TYPE_SqlServerDB = "SqlServerDB";

        /// <summary>
        /// Create Project Param Oracle DB
        /// </summary>
        public const string TASK_PARAM_TYPE_OracleServerDB = "OracleServerDB";

        /// <summary>
        /// Create Project Param Oracle Tablespace
        /// </summary>
        public const string TASK_PARAM_TYPE_Tablespace = "Tablespace";

        /// <summary>
        /// Create Project Param TempTablespace
        /// </summary>
        public const string TASK_PARAM_TYPE_TempTablespace = "TempTablespace";

        /// <summary>
        /// Copy Project Param Fields Only
        /// </summary>
        public const string TASK_COPY_PROJ_OPTIONS_Fields = "Fields Only";

        /// <summary>
        /// Copy Project Param Everything
        /// </summary>
        public const string TASK_COPY_PROJ_OPTIONS_Everything = "Everything";

        #endregion
        /// <summary>
        /// Project Param Hide ALM Req Web View
        /// </summary>
        public const string PROJPARAM_HIDE_REQ_WEB = "REQ_HIDE_WEB_VIEW";

        /// <summary>
        /// Project Param Hide ALM Component Web View
        /// </summary>
        public const string PROJPARAM_HIDE_BUSCOMP_WEB = "BUSCOMP_HIDE_WEB_VIEW";

        /// <summary>
        /// Project Param Hide ALM Resource Web View
        /// </summary>
        public const string PROJPARAM_HIDE_RES_WEB = "RES_HIDE_WEB_VIEW";

        /// <summary>
        /// Project Param Hide ALM Test Web View
        /// </summary>
        public const string PROJPARAM_HIDE_TEST_WEB = "TEST_HIDE_WEB_VIEW";

        /// <summary>
        /// Project Param Hide ALM Test Set Web View
        /// </summary>
        public const string PROJPARAM_HIDE_TESTSET_WEB = "TESTSET_HIDE_WEB_VIEW";

        /// <summary>
        /// Project Param Hide ALM Run Web View
        /// </summary>
        public const string PROJPARAM_HIDE_RUN_WEB = "RUN_HIDE_WEB_VIEW";

        /// <summary>
        /// Project Param Hide ALM Defect Web View
        /// </summary>
        public const string PROJPARAM_HIDE_DEFECT_WEB = "DEFECT_HIDE_WEB_VIEW";

        /// <summary>
        /// Project Param Default Req Order
        /// </summary>
        public const string PROJPARAM_SORT_REQ = "REQ_SORTED_FIELDS";

        /// <summary>
        /// Project Param Default Component Order
        /// </summary>
        public const string PROJPARAM_SORT_COMP = "BUSCOMP_SORTED_FIELDS";

        /// <summary>
        /// Project Param Default Component Step Order
        /// </summary>
        public const string PROJPARAM_SORT_COMP_STEP = "BUSCOMP_STEP_SORTED_FIELDS";

        /// <summary>
        /// Project Param Default Component Param Order
        /// </summary>
        public const string PROJPARAM_SORT_COMP_PARAM = "BUSCOMP_PARAM_SORTED_FIELDS";

        /// <summary>
        /// Project Param Default Resource Order
        /// </summary>
        public const string PROJPARAM_SORT_RESOURCE = "RES_SORTED_FIELDS";

        /// <summary>
        /// Project Param Default Test Order
        /// </summary>
        public const string PROJPARAM_SORT_TEST = "TEST_SORTED_FIELDS";

        /// <summary>
        /// Project Param Default Test Step Order
        /// </summary>
        public const string PROJPARAM_SORT_TEST_STEP = "TEST_STEP_SORTED_FIELDS";

        /// <summary>
        /// Project Param Default Test Configuration Order
        /// </summary>
        public const string PROJPARAM_SORT_TEST_CONFIG = "TEST_CONFIG_SORTED_FIELDS";

        /// <summary>
        /// Project Param Default Test Param Order
        /// </summary>
        public const string PROJPARAM_SORT_TEST_PARAM = "TEST_PARAM_SORTED_FIELDS";

        /// <summary>
        /// Project Param Default TestSet Order
        /// </summary>
        public const string PROJPARAM_SORT_TESTSET = "TESTSET_SORTED_FIELDS";

        /// <summary>
        /// Project Param Default Test Set Test Order
        /// </summary>
        public const string PROJPARAM_SORT_TESTSET_TEST = "TESTSET_TEST_SORTED_FIELDS";
        
        /// <summary>
        /// Project Param Default Test Set Folder Order
        /// </summary>
        public const string PROJPARAM_SORT_TESTSET_FOLD = "TESTSET_FOLD_SORTED_FIELDS";

        /// <summary>
        /// Project Param Default Run Order
        /// </summary>
        public const string PROJPARAM_SORT_RUN = "RUN_SORTED_FIELDS";

        /// <summary>
        /// Project Param Default Run Step Order
        /// </summary>
        public const string PROJPARAM_SORT_RUN_STEP = "RUN_STEP_SORTED_FIELDS";

        /// <summary>
        /// Project Param Default Defect Order
        /// </summary>
        public const string PROJPARAM_SORT_DEFECT = "DEFECT_SORTED_FIELDS";


        /// <summary>
        /// Project Requrements Import Email
        /// </summary>
        public const string PROJPARAM_REQUIREMENT_IMPORT_USERS = "REQUIREMENT_IMPORT_USERS";

        /// <summary>
        /// Project Test Import Email
        /// </summary>
        public const string PROJPARAM_TEST_IMPORT_USERS = "TEST_IMPORT_USERS";

        #region User Preferences
        /// <summary>
        /// Requirements User Preferences
        /// </summary>
        public const string USERPREF_APPVIEW_REQ_FIELDS = "AV-REQ-FIELDS";

        /// <summary>
        /// Component User Preferences
        /// </summary>
        public const string USERPREF_APPVIEW_COMPONENT_FIELDS = "AV-COMPONENT-FIELDS";

        /// <summary>
        /// Resource User Preferences
        /// </summary>
        public const string USERPREF_APPVIEW_RESOURCE_FIELDS = "AV-RESOURCE-FIELDS";

        /// <summary>
        /// Test User Preferences
        /// </summary>
        public const string USERPREF_APPVIEW_TEST_FIELDS = "AV-TEST-FIELDS";

        /// <summary>
        /// TestSet User Preferences
        /// </summary>
        public const string USERPREF_APPVIEW_TESTSET_FIELDS = "AV-TESTSET-FIELDS";

        /// <summary>
        /// Run User Preferences
        /// </summary>
        public const string USERPREF_APPVIEW_RUN_FIELDS = "AV-RUN-FIELDS";

        /// <summary>
        /// Defect User Preferences
        /// </summary>
        public const string USERPREF_APPVIEW_DEFECT_FIELDS = "AV-DEFECT-FIELDS";
        #endregion
        #region Client Types
        /// <summary>
        /// The ALM Client Type for ALM Sessions Started via the ALM Server
        /// </summary>
        public const string ALMCLIENTTYPE_INTERNAL = "ALM Server Internal - Lab User Context";

        /// <summary>
        /// ALM Client Type for users started via the QC\ALM Client
        /// </summary>
        public const string ALMCLIENTTYPE_INTEGRATION = "Application Lifecycle Management Client UI";

        /// <summary>
        /// OTA client type
        /// </summary>
        public const string ALMCLIENTTYPE_OTA = "OTAClient";
        #endregion
    }
}
