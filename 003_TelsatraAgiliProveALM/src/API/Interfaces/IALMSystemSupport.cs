using System.Collections.Generic;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;

namespace Telsatra.AgiliProve.ALM.API.Interfaces
{
    /// <summary>
    /// One object serves every ALM entity kind: requirements, resources, components, tests, test
    /// sets, runs, defects and releases. It adds project users, groups, lists, preferences, audit
    /// and e-mail to the core system support and the AgiliProve signature contract. Project-scoped
    /// members apply to the currently connected project.
    /// </summary>
    public interface IALMSystemSupport : Core.API.Interfaces.System.ISystemSupport, IALMAgiliProveSupport
    {
        /// <summary>
        /// This property is settable, so the helper can be replaced after construction. Code that
        /// kept the earlier instance still uses the old helper.
        /// </summary>
        Telsatra.AgiliProve.ALM.Data.IAlmHelper AlmHelper { get; set; }

        /// <summary>
        /// Returns a list of users associated with the specified project
        /// </summary>
        /// <returns></returns>
        List<ALM.Data.Model.AlmUserInfo> GetProjectUsers();

        /// <summary>
        /// Return a list of all the groups for the currently connected project.
        /// </summary>
        /// <returns></returns>
        List<string> GetProjectGroups();

        /// <summary>
        /// Returns whether the ALM connection is connected or not.
        /// </summary>
        bool Connected { get; }

        /// <summary>
        /// Returns the URL for the current ALM connection.
        /// </summary>
        string ALM_URL { get; }

        /// <summary>
        /// Return the ruleset context that was current when the support was created
        /// </summary>
        Core.API.Interfaces.Ruleset.IRulesetContext RulesetContext { get; }

        /// <summary>
        /// Return the current project "PUID"
        /// </summary>
        string CurrentProjectPUID { get; }

        /// <summary>
        /// Interface for any consequences anywhere to get a hold of the requirement system entity support
        /// </summary>
        IRequirementSystemEntitySupport RequirementSystemEntitySupport { get; }

        /// <summary>
        /// Interface for any consequences anywhere to get a hold of the resource system entity support
        /// </summary>
        IResourceSystemEntitySupport ResourceSystemEntitySupport { get; }

        /// <summary>
        /// Interface for any consequences anywhere to get a hold of the component system entity support
        /// </summary>
        IComponentSystemEntitySupport ComponentSystemEntitySupport { get; }

        /// <summary>
        /// Interface for any consequences anywhere to get a hold of the ALM Test system entity support
        /// </summary>
        ITestSystemEntitySupport TestSystemEntitySupport { get; }

        /// <summary>
        /// Interface for any consequences anywhere to get a hold of the ALM Test Set system entity support
        /// </summary>
        ITestSetSystemEntitySupport TestSetSystemEntitySupport { get; }

        /// <summary>
        /// Interface for any consequences anywhere to get a hold of the ALM Run system entity support
        /// </summary>
        IRunSystemEntitySupport RunSystemEntitySupport { get; }

        /// <summary>
        /// Interface for any consequences anywhere to get a hold of the ALM Defect system entity support
        /// </summary>
        IDefectSystemEntitySupport DefectSystemEntitySupport { get; }

        /// <summary>
        /// Needed for setting release and applying to release cycle
        /// </summary>
        IReleaseSystemEntitySupport ReleaseSystemEntitySupport { get; }

        /// <summary>
        /// Only the property is read-only. The dictionary it returns can still be changed by any
        /// caller that holds it.
        /// </summary>
        Dictionary<string, string> GlobalVariables { get; }

        /// <summary>
        /// Takes an exception and determines a message and type of response to take
        /// </summary>
        /// <param name="uiActionResponseException"></param>
        /// <param name="almModule"></param>
        Core.API.Enums.HandleUIActionResult HandleUIActionResponse(Core.API.Exceptions.UIActionResponseException uiActionResponseException, string almModule);

        /// <summary>
        /// Return the lifecycle items for the passed in entity:  type and id
        /// </summary>
        /// <param name="almEntityType"></param>
        /// <param name="entityId"></param>
        /// <returns></returns>
        List<Core.API.Interfaces.Models.IEntityLifecycleItem> GetSignatureLifecycleItems(string almEntityType, string entityId);

        /// <summary>
        /// Tells us if anything is configured in the field history config that is not supported by our current installation
        /// </summary>
        /// <param name="tableNames"></param>
        /// <returns></returns>
        bool CheckFieldHistoryFlags(List<string> tableNames);

        /// <summary>
        /// Insert an entry into the ALM audit log
        /// </summary>
        /// <param name="action"></param>
        /// <param name="entityId"></param>
        /// <param name="entityType"></param>
        /// <param name="description"></param>
        void AddAlmAudit(string action, string entityId, string entityType, string description);

        /// <summary>
        /// Sends an email (via queue)...requires specifying the to users, cc users and the message subject and body
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="comment"></param>
        /// <param name="users"></param>
        /// <param name="ccUsers"></param>
        /// <param name="groups"></param>
        /// <param name="queue"></param>
        /// <param name="maxCount"></param>
        void SendSimpleEmail(string subject, string comment, string users, string ccUsers, string groups, bool queue, int maxCount);

        /// <summary>
        /// Queues an email about the specified entity.
        /// </summary>
        /// <param name="toUsers"></param>
        /// <param name="ccUsers"></param>
        /// <param name="subject"></param>
        /// <param name="comment"></param>
        /// <param name="entityType"></param>
        /// <param name="entityId"></param>
        /// <param name="entityName"></param>
        void QueueEmail(string toUsers, string ccUsers, string subject, string comment, string entityType, string entityId, string entityName);

        /// <summary>
        /// Only reads site parameters. The per-user project preferences below are a separate store
        /// with both get and set.
        /// </summary>
        string GetSiteParamValue(string paramName);
        /// <summary>
        /// Get a user preference from ALM (generally we'd use this for getting things out of Alm Setup like indicator strings)
        /// </summary>
        /// <param name="paramName"></param>
        /// <returns></returns>
        string GetUserProjectPreference(string paramName);

        /// <summary>
        /// Set a user preference in ALM...there are certain setup items where this is used....example verify definitions and requirement importer config
        /// </summary>
        /// <param name="paramName"></param>
        /// <param name="paramValue"></param>
        void SetUserProjectPreference(string paramName, string paramValue);

        /// <summary>
        /// The current set of transaction locks.
        /// </summary>
        ALM.API.Models.TransactionLocks TransactionLocks { get; }

        /// <summary>
        /// The names returned here are the keys GetListValues expects.
        /// </summary>
        List<string> GetListNames();
        /// <summary>
        /// Pass a list name exactly as GetListNames returns it.
        /// </summary>
        List<string> GetListValues(string listName);
    }
}
