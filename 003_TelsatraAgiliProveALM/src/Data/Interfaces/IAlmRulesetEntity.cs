/*
 * Extends a ruleset entity with persistence, diff and documentation contracts, and adds
 * approver-view lookups plus a call that runs a named action for an entity type, returning a bool.
 */
using System.Collections.Generic;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;

namespace Telsatra.AgiliProve.ALM.Data.Interfaces
{
   public interface IAlmRulesetEntity : IRulesetEntity, IPersist, IDiff, ISimpleDocumentation
   {
      List<(string, string)> GetApproverViewNames();
      IApproverView GetApproverView(string approvalSelection);
      bool ExecuteALMAction(string entityType, string qcActionName);
   }
}
