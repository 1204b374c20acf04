/*
 * ALM session contract that merges three support interfaces. It adds initialization, logout, an
 * engine getter for each ALM module, and auditing of project parameters and run scripts passed as
 * string dictionaries.
 */
using System;
using System.Collections.Generic;
using Telsatra.AgiliProve.Core.API.Interfaces.System;

namespace Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service
{
    public interface IAlmContext : IALMSystemSupport, ISystemSupport, IALMAgiliProveSupport
    {
        /// <summary>
        /// Takes the connection as an untyped object, plus a workflow scripts version, a plug-in
        /// path and an isTool flag, and returns a bool result.
        /// </summary>
        bool Initialize(Object objTDConn,
            string workflowScriptsVersion,
            string plugInPath,
            Boolean isTool);

        void Logout();
        bool CanLogout();

        IEntReq GetReqEngine();
        IEntResource GetResourceEngine();
        IEntBusComp GetBusCompEngine();
        IEntTestPlan GetTestPlanEngine();
        IEntTestSet GetTestSetEngine();
        IEntRun GetRunEngine();
        IEntDefect GetDefectEngine();

        bool AuditProjectParams(Dictionary<string, string> projectParams);
        bool AuditRunScript(Dictionary<string, string> scriptInfo);

    }
}
