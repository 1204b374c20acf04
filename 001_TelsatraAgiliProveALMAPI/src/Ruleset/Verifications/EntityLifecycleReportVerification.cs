/*
 * Builds a combined, time-ordered lifecycle history for the current entity and asks the host to
 * show it in a custom report UI. Verification runs once while the global LifecycleAlreadyShown
 * flag is set. It merges signature items from the system support with approval and rejection items
 * from the entity support, then sorts them. The sorted list is published as JSON, together with
 * the entity type, name and id, in global variables for the report to read. The method then throws
 * a CustomUI response instead of returning, which hands control to the report; the UI type string
 * depends on the client type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using log4net;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Const;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Utilities.Attributes;
using Telsatra.AgiliProve.ALM.Data.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Interfaces.Models;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.Listeners;
using Telsatra.AgiliProve.Core.Ruleset.Verifications;
using Newtonsoft.Json;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications
{
    /// <summary>
    /// Entity Lifecycle Report Verification class.
    /// Implements the <see cref="AbstractVerification" />
    /// </summary>
    /// <seealso cref="AbstractVerification" />
    public class EntityLifecycleReportVerification : AbstractVerification
    {
        public const string SHORT_DESC = "Entity Lifecycle Report";
        public const string LONG_DESC = "Show the AgiliProve About Box";

        public const string PARAM_ApprovalStatusField = "approvalStatusField";
        public const string PARAM_RejReasonField = "rejReasonField";

        /// <summary>
        /// Returns true only on ALM for Req, Component, Resource, Test, TestSet, Run or Defect. The
        /// negated AND chain means "matches any of the first six", and Defect is then ORed in;
        /// every other entity type returns false.
        /// </summary>
        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            if (system.Equals(ALMSystemType.ALM.ToString()))
            {
                if(!(!rulesetEntityType.Equals(RulesetEntityType.Req) &&
                   !rulesetEntityType.Equals(RulesetEntityType.Component) &&
                   !rulesetEntityType.Equals(RulesetEntityType.Resource) &&
                   !rulesetEntityType.Equals(RulesetEntityType.Test) &&
                   !rulesetEntityType.Equals(RulesetEntityType.TestSet) &&
                   !rulesetEntityType.Equals(RulesetEntityType.Run)) ||
                    rulesetEntityType.Equals(RulesetEntityType.Defect))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// default constructor, registers inputs
        /// </summary>
        public EntityLifecycleReportVerification() : base()
        {
            // Both parameters are field-list pickers. Their stored names are resolved with
            // GetFieldName before being passed to GetAlmLifecycleItems.
            base.RegisterParam(PARAM_ApprovalStatusField, "", "Approval Status Field", Core.API.Enums.ParamEditorType.FIELDLIST, Core.API.Enums.ParamBlankAction.WarnOnBlank);
            base.RegisterParam(PARAM_RejReasonField, "", "Rejction Reason Field", Core.API.Enums.ParamEditorType.FIELDLIST, Core.API.Enums.ParamBlankAction.WarnOnBlank);
        }
        public override string ToString()
        {
            return SHORT_DESC;
        }

        /// <summary>
        /// If criteria not met, throws verification exception.
        /// </summary>
        public override void Verification()
        {
            // The flag name is fixed, so every instance of this verification shares it within the
            // same global context, and later calls return without rebuilding the report.
            if (RulesetEntity.RulesetContext.GetVariable("LifecycleAlreadyShown", Core.API.Enums.RulesetVarType.Global).Equals("True"))
                return;

            RulesetEntity.RulesetContext.SetVariable("LifecycleAlreadyShown", "True", Core.API.Enums.RulesetVarType.Global);

            string entityType = RulesetEntity.RulesetEntityType;
            IALMSystemEntitySupport entitySupport = (IALMSystemEntitySupport)RulesetEntity.SystemEntitySupport;
            string id = RulesetEntity.SystemEntitySupport.Id;

            List<IEntityLifecycleItem> entityLifecycleItems = entitySupport.GetAlmLifecycleItems(
                entityType,
                id,
                RulesetEntity.GetFieldName(GetParamValue(PARAM_ApprovalStatusField)),
                RulesetEntity.GetFieldName(GetParamValue(PARAM_RejReasonField)));
            List<IEntityLifecycleItem> signatureLifecycleItems = ((IALMSystemSupport)RulesetEntity.RulesetContext.SystemSupport).GetSignatureLifecycleItems(entityType, id);

            List<IEntityLifecycleItem> allEntityLifecycleItems = new List<IEntityLifecycleItem>();
            // Signature items are added first. Because OrderBy is stable, they stay ahead of
            // entity items that produce an identical sort key.
            allEntityLifecycleItems.AddRange(signatureLifecycleItems);
            allEntityLifecycleItems.AddRange(entityLifecycleItems);

            // The sort key is a string: the local date and time formatted as text, with the item
            // Type appended. Ordering is therefore lexical on that text, and items with the same
            // timestamp are ordered by Type.
            allEntityLifecycleItems = allEntityLifecycleItems.OrderBy(m => m.Date.ToLocalTime().ToString("yyyyMMdd:HHmmss.FFFFFFF") + m.Type).ToList();

            // The report reads the list from this global variable as a JSON string, not as
            // objects.
            RulesetEntity.RulesetContext.SetVariable("EntityLifecycleItems", JsonConvert.SerializeObject(allEntityLifecycleItems), Core.API.Enums.RulesetVarType.Global );
            RulesetEntity.RulesetContext.SetVariable("EntityType", entityType, Core.API.Enums.RulesetVarType.Global );
            RulesetEntity.RulesetContext.SetVariable("Name", entitySupport.Name, Core.API.Enums.RulesetVarType.Global);
            RulesetEntity.RulesetContext.SetVariable("Id", entitySupport.Id, Core.API.Enums.RulesetVarType.Global);

            // The item dump is built only when debug logging is on, which avoids the string work
            // otherwise.
            if (_logger.IsDebugEnabled)
            {
                StringBuilder builder = new StringBuilder();

                foreach (IEntityLifecycleItem item in allEntityLifecycleItems)
                {
                    builder.AppendLine(item.ToString());
                }

                _logger.Debug(builder.ToString());
            }

            // Stays empty for any client type other than the two handled below; the CustomUI
            // exception is still thrown with that empty type.
            string customUIType = "";
            switch (((IALMSystemSupport)RulesetEntity.RulesetContext.SystemSupport).ClientType)
            {
                case ALMClientType.HPINTEGRATION:
                    {
                        // The desktop client gets the dialog's assembly-qualified type name, while
                        // the AGILIPROVE client gets a plain key string.
                        customUIType = typeof(CustomUI.DlgLifecycleReport).AssemblyQualifiedName;
                        break;
                    }
                case ALMClientType.AGILIPROVE:
                    {
                        customUIType = "entity_lifecycle_report";
                        break;
                    }
            }
            throw UIActionResponseException.CreateCustomUI(customUIType);
        }

        
        /// <summary>
        /// Logger named after this class's full type name.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);
    }
}
