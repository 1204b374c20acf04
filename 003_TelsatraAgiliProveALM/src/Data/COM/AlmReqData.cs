/*
 * Wraps one requirement from the OTA COM API: AlmSetup loads it by id through the connection's
 * ReqFactory, or AlmOtaSetup takes an already fetched Req, and most other methods then act on that
 * stored Req. Because of this, a requirement has to be selected first. Clone copies the selection
 * through the factory's clipboard support, pastes it under the same parent, then finds the copy by
 * name and parent with a filter and returns its id. Setting RulesetContext also caches that
 * context's "Req" ruleset entity.
 */
using Telsatra.Analyzer.Log;
using log4net;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.AgiliProve.Core.API.Factories;
using Telsatra.AgiliProve.Core.API.Interfaces.Factories;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Mercury.TD.Client.Ota.QC9;
using System;
using System.Runtime.InteropServices;
namespace Telsatra.AgiliProve.ALM.Data.COM
{
    [AnalyzeLogging]
    public partial class AlmReqData : IAlmReqData, ISystemEntitySupportLockable
    {
        AlmHelperCOM _almHelper;
        private IRulesetContext _rulesetContext;
        /// <summary>
        /// Refreshed from the ruleset context on every RulesetContext assignment and null until the
        /// first one.
        /// </summary>
        private IRulesetEntity reqRulesetEntity = null;
        /// <summary>
        /// The selected requirement; null means nothing is selected, which AlmSetup produces for an
        /// empty or null id.
        /// </summary>
        private Req otaReq = null;
        /// <summary>
        /// Set to false whenever an existing requirement is loaded, and back to true when AlmSetup
        /// gets an empty id.
        /// </summary>
        private bool isNewReq = true;
        private bool Stash_isNewReq;
        private Req Stash_otaReq;
        private IModelFactory<IReqTreeItem> reqTreeItemFactory = null;
        private IModelFactory<IALMSchemaField> schemaFieldFactory = null;
        private IModelFactory<IReqEntity> reqEntityFactory = null;
        private IModelFactory<IEntityField> entityFieldFactory = null;
        public IRulesetContext RulesetContext
        {
            get
            {
                return _rulesetContext;
            }
            set
            {
                _rulesetContext = value;
                // Looking the entity up on each assignment keeps reqRulesetEntity matched to the
                // current context.
                reqRulesetEntity = value.GetRulesetEntity("Req");
            }
        }

        public AlmReqData(AlmHelperCOM almHelper)
        {
            _logger.Trace($"<constructor>AlmReqData::almHelper({almHelper.LogParam()})");
            _almHelper = almHelper;
            reqTreeItemFactory = new ModelFactory<ReqTreeItem>();
            schemaFieldFactory = new ModelFactory<ALMSchemaField>();
            reqEntityFactory = new ModelFactory<ReqEntity>();
            entityFieldFactory = new ModelFactory<EntityField>();
        }

        public Req GetOtaReq()
        {
            _logger.Trace("GetOtaReq::");
            return otaReq;
        }

        public bool IsReqSelected()
        {
            _logger.Trace("IsReqSelected::");
            return !(otaReq==null);
        }



        public IVirtualFieldSupport VirtualFieldSupport { get ; set ; }

        public string EntityType => "Req";

        public void AddReqTraceFrom(string targetReqId)
        {
            _logger.Trace($"AddReqTraceFrom::targetReqId({targetReqId.LogParam()})");
            // Index 0 of the trace factory is used for "from" traces and index 1 for "to" traces;
            // targetReqId must parse as an integer or Int32.Parse throws.
            ReqTraceFactory reqTraceFacFrom = otaReq.ReqTraceFactory[0];
            reqTraceFacFrom.AddItem(Int32.Parse(targetReqId));
        }

        public void AddReqTraceTo(string targetReqId)
        {
            _logger.Trace($"AddReqTraceTo::targetReqId({targetReqId.LogParam()})");
            ReqTraceFactory reqTraceFacTo = otaReq.ReqTraceFactory[1];
            reqTraceFacTo.AddItem(Int32.Parse(targetReqId));
        }

        public void AlmOtaSetup(Req otaReq)
        {
            _logger.Trace($"AlmOtaSetup::otaReq({otaReq.LogParam()})");
            isNewReq = false;
            this.otaReq = otaReq;
        }

        public void AlmSetup(string reqId, bool doRefresh = false)
        {
            _logger.Trace($"AlmSetup::reqId({reqId.LogParam()})  doRefresh({doRefresh.LogParam()})");
            if (string.IsNullOrEmpty(reqId))
            {
                isNewReq = true;
                otaReq = null;
            }
            else
            {
                isNewReq = false;
                // Fetches only when nothing is loaded or the loaded ID differs, so with ID 42
                // loaded, AlmSetup("42") keeps the same object; doRefresh then rereads it from the
                // server.
                if (otaReq == null || (otaReq.ID.ToString() != reqId))
                {
                    var otaReqFactory = (ReqFactory)_almHelper.otaTDConn.ReqFactory;
                    otaReq = otaReqFactory[reqId];
                }


                if (doRefresh)
                    otaReq.Refresh();
            }

        }

        public int ChildCount()
        {
            _logger.Trace("ChildCount::");
            return otaReq.Count;
        }

        /// <summary>
        /// Returns the ID of the new copy as a string; entType is only logged.
        /// </summary>
        public string Clone(string entType)
        {
            _logger.Trace($"Clone::entType({entType.LogParam()})");
            string clonedReqName = "";
            string origReqName = otaReq?.Name;
            if (otaReq == null)
            {
                InvalidOperationException ex = new InvalidOperationException("No requirement selected for clone.");
                _logger.Warn(ex.Message, ex);
                throw ex;
            }

            var otaReqFactory = (ReqFactory)_almHelper.otaTDConn.ReqFactory;
            ISupportCopyPaste cbSupport = (ISupportCopyPaste)otaReqFactory;
            // The clipboard string produced here is the input the paste below consumes.
            string cBrdStr = cbSupport.CopyToClipBoard(otaReq.ID.ToString(), 0, "");
            
            // form the paste object
            try
            {
                // Pasting under the source's parent makes the copy a sibling of the source.
                cbSupport.PasteFromClipBoard(cBrdStr, otaReq.ParentId.ToString(), 0, -1);
            }
            catch (COMException cEx)
            {
                // For this one error code, the copy's name is taken as the message text after its
                // first line break; any other COM error is wrapped and rethrown.
                if (cEx.ErrorCode == -2147219449)
                {
                    int sepIndex = cEx.Message.IndexOf('\n');
                    clonedReqName = cEx.Message.Substring(sepIndex + 1);
                }
                else
                {
                    InvalidOperationException ex = new InvalidOperationException("Error creating requirement clone.", cEx);
                    _logger.Error(ex.Message, ex);
                    throw ex;
                }
            }

            // The name from the error message may not begin with the source name, so it is rebuilt
            // as the source name plus the text from the last "_Copy" onward. If "_Copy" is absent,
            // the copy is reported as not found.
            if (!clonedReqName.StartsWith(origReqName))
            {
                int copyNameInd = clonedReqName.LastIndexOf("_Copy");
                if (copyNameInd < 0)
                {
                    InvalidOperationException ex = new InvalidOperationException("Could not find cloned requirement.");
                    _logger.Error(ex.Message, ex);
                    throw ex;
                }
                // For example, source "Login" and parsed name "X_Copy_2" give "Login_Copy_2".
                clonedReqName = origReqName + clonedReqName.Substring(copyNameInd);
            }
            
            Req newClonedReq = null;
            var tdFilter = (TDFilter)otaReqFactory.Filter;
            // The quoted name and the matching parent id together narrow the list to copies under
            // the same parent.
            tdFilter["RQ_REQ_NAME"] = "\"" + clonedReqName + "\"";
            tdFilter["RQ_FATHER_ID"] = otaReq.ParentId.ToString();
            var reqList = tdFilter.NewList();
            try
            {
                // The list is indexed from 1 here, so this takes the first match; an empty list
                // makes the index throw, which surfaces as "Could not find cloned requirement."
                newClonedReq = reqList[1];
                return newClonedReq.ID.ToString();
            }
            catch (Exception ex)
            {
                InvalidOperationException ex1 = new InvalidOperationException("Could not find cloned requirement.", ex);
                _logger.Error(ex1.Message, ex1);
                throw ex1;
            }

        }

        public void DeleteCurrentEntity(string subEntityType = null)
        {
            _logger.Trace($"DeleteCurrentEntity::subEntityType({subEntityType.LogParam()})");
            try
            {
                var otaReqF = (ReqFactory)_almHelper.otaTDConn.ReqFactory;
                // Deletes through the connection's ReqFactory using this entity's Id, not the
                // otaReq field; subEntityType is only logged.
                otaReqF.RemoveItem(this.Id);
            }
            catch
            {
                throw;
            }
        }

    }
}
