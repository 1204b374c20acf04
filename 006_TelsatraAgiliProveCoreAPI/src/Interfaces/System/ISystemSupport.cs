/*
 * Host services a ruleset context calls into: session and user identity, formatted date-time, user
 * groups, signatures, user locking and the admin check, and authentication. It also gives entity
 * support by type, system setup from transaction parameters, plug-in file streams, script runs and
 * procedure execution.
 */
using System.Collections.Generic;
using System.IO;

using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.Models;

using Microsoft.CodeAnalysis.Scripting;
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;

namespace Telsatra.AgiliProve.Core.API.Interfaces.System
{
    public interface ISystemSupport
    {
        string SessionKey { get; }
        string UserId { get; }
        string UserFullName { get; }

        string GetDTTM(string dttmFormat);

        List<string> GetUserGroups(string userId);
        List<ISignatureSimple> DoSignature(IDoSignatureData doSignatureData);

        void LockUser(string userId);
        void UnlockUser(string userId);
        bool IsUserLocked(string userId);

        bool IsUserAgiliProveAdmin(string userId);

        void DisconnectUser();

        bool VerifyAuthentication(string username, string password);


        ISystemEntitySupport GetSystemEntitySupport(string rulesetEntityType);


        void SetupSystem(Dictionary<string, string> transactionParameters);

        Stream GetPlugInContentStream(string fileName);

        /// <summary>
        /// Takes a Microsoft.CodeAnalysis.Scripting Script and a variable name, and returns a
        /// string.
        /// </summary>
        string RunScript(Script script, string varName);

        bool RunAPProc(IProcExecution procExecution);
    }
}
