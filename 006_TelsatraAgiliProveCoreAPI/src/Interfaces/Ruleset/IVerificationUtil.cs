/*
 * Registry of verification types drawn from assemblies and plug-ins. registerAssembly adds one
 * assembly, and ResetLists rebuilds from extra assemblies and a plug-in manager. Lookups return
 * CShortDescLongDescObject entries filtered by system and entity type or by plug-in, and LoadList
 * fills a verification list from an XElement for an entity.
 */
using Telsatra.AgiliProve.Core.API.Models.Ruleset;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Linq;

namespace Telsatra.AgiliProve.Core.API.Interfaces.Ruleset
{
    public interface IVerificationUtil
    {
        void LoadList(List<IVerification> verifications, XElement xmlElement, IRulesetEntity rulesetEntity);

        bool registerAssembly(Assembly assembly, bool makeAvailable);

        List<CShortDescLongDescObject> GetListOfVerifications(string systemName, string entityType);

        List<CShortDescLongDescObject> GetListOfVerifications(IPlugIn plugIn);

        List<CShortDescLongDescObject> AllVerifications();

        bool IsValidForEntityType(string systemName, string entityType, object o);


        global::System.Type GetVerificationType(CShortDescLongDescObject obj);

        string GetVerificationDescription(string verificationTypeString);

        IVerification GetVerificationByName(CShortDescLongDescObject o);

        IVerification GetVerificationByName(string verificationName);

        void ResetLists(List<Assembly> addlAssemblies, IPlugInManager plugInManager);


        /// <summary>
        /// Count and availability are tracked per file name; MakeAvailable and RemoveAvailable
        /// switch the availability.
        /// </summary>
        int GetCount(string fileName);

        bool IsAvailable(string fileName);

        void RemoveAvailable(string fileName);
        void MakeAvailable(string fileName);
    }

}
