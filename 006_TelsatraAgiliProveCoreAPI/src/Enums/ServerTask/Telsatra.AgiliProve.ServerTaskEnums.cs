/*
 * Enums for server tasks: the status a task entity carries and the three outcomes a verification
 * can report.
 */
using System.Web;
using Telsatra.AgiliProve.Core.API.Interfaces.ServerTask;

namespace Telsatra.AgiliProve.Core.API.Enums.ServerTask
{
    #region Task Status
    public enum TaskEntityStatus { Define, Error, ExternalExecute, ReadyForExecution, Executing, Complete}
    #endregion

    #region Verify Returns
    public enum TaskVerifyReturn {Continue, Error, Wait}
    #endregion
}
