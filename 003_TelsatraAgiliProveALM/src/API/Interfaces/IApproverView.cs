using System.Collections.Generic;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
namespace Telsatra.AgiliProve.ALM.API.Interfaces
{
    /// <summary>
    /// Interface for ApproverView.
    /// </summary>
    public interface IApproverView : ISearchable, IPersist, IDiff
    {
        /// <summary>
        /// Settable like the other configuration properties, so the view can be bound to its
        /// ruleset entity after construction.
        /// </summary>
        IRulesetEntity RulesetEntity { get; set; }

        /// <summary>
        /// Selected option.
        /// </summary>
        string ApprovalSelection { get; set; }

        /// <summary>
        /// Parallel approval users.
        /// </summary>
        string ParallelGroups { get; set; }

        /// <summary>
        /// State machine to transition with.
        /// </summary>
        string StateMachine { get; set; }

        /// <summary>
        /// Action name to transition with
        /// </summary>
        string ActionName { get; set; }

        /// <summary>
        /// Display of field to override and its value
        /// </summary>
        string OverrideDisplay { get; set; }

        /// <summary>
        /// Current status of entity.
        /// </summary>
        string CurrentStatus { get; set; }

        /// <summary>
        /// Current pending approval status.
        /// </summary>
        string CurrentPending { get; set; }

        /// <summary>
        /// Additional field filter in format Field=Value;Field=Value.
        /// </summary>
        string AddlFieldFilter { get; set; }

        /// <summary>
        /// Comments to be added to hiding/viewable comments
        /// </summary>
        string Comments { get; set; }

        /// <summary>
        /// Support for when it can be visible.
        /// </summary>
        Core.API.Interfaces.Ruleset.IExecutableSupport VisibleSupport { get; set; }

        /// <summary>
        /// Set the Approver View visibility.
        /// </summary>
        /// <returns></returns>
        bool IsVisible();

        /// <summary>
        /// List of all approver view items.
        /// </summary>
        /// <returns></returns>
        List<(string,string)> ApproverViewSelections();

        /// <summary>
        /// Return true if approver view selection to be used.
        /// </summary>
        /// <returns></returns>
        bool IsApproverViewSelect(string selText);

        /// <summary>
        /// Returns one page of entities. To size a pager, call GetApproverViewEntityCount with the
        /// same approvalType and filter. For example, 45 matches at perPage 20 give 3 pages.
        /// </summary>
        List<IApproverViewEntityItem> GetApproverViewEntityList(string approvalType, List<string> fields, System.Collections.Generic.Dictionary<string, string> filter, int perPage, int pageNo);

        /// <summary>
        /// The filter must match the one passed to the list call, otherwise the count and the pages
        /// disagree.
        /// </summary>
        int GetApproverViewEntityCount(string approvalType, System.Collections.Generic.Dictionary<string, string> filter);

    }
}
