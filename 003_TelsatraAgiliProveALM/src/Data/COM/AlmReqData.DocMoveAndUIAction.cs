/*
 * Checks whether a requirement may be moved under a target node, checks whether a new type may sit
 * under its parent document, and runs named ruleset UI actions for it. Both checks deserialize the
 * document configuration passed in on each call. They then query the requirement factory of the
 * current connection, filtering this requirement's children by field values, and report problems
 * through an out message. DoUIAction locks the requirement when the action is exclusive and
 * executes it. It turns the outcome or any exception into a response, merges transaction variables
 * from RulesetContext into it, and then unlocks the requirement.
 */
using System;
using System.Collections.Generic;
using Mercury.TD.Client.Ota.QC9;
using Telsatra.AgiliProve.ALM.API;
using Newtonsoft.Json;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Models;
using Telsatra.AgiliProve.Core.API.Exceptions;
using System.Web;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using System.Text;
using System.Linq;
using Telsatra.AgiliProve.ALM.API.Helper;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Models.Ruleset;
using log4net;
using Telsatra.Analyzer.Log;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmReqData : IAlmReqData, ISystemEntitySupportLockable
    {
        /// <summary>
        /// docIdField and docTypeField are field names read both from the target and from this
        /// requirement. Some conditions return false at once with a single message. Child problems
        /// are instead gathered one per line while checking goes on, and any of them makes the
        /// result false.
        /// </summary>
        public bool DocumentCanMove(string documentConfig, string docIdField, string docTypeField, string targetId, out string errMsg)
        {
            _logger.Trace("DocumentCanMove::documentConfig(" + _logger.LogParam(documentConfig) + ")  docIdField(" + _logger.LogParam(docIdField) + ")  docTypeField(" + _logger.LogParam(docTypeField) + ")  targetId(" + _logger.LogParam(targetId) + ")");

            ReqFactory _factory = (ReqFactory)_almHelper.otaTDConn.ReqFactory;
            StringBuilder sbErrMsg = new StringBuilder();
            bool bStatus = true;

            ReqDocumentConfig docconfig = DocumentConfigHelper.DeserializeDocumentConfig(documentConfig);

            if (IsVersionControl())
            {
                // A checked-out requirement stops the check at once. Checked-out children returned
                // by the filter only add a line each and clear bStatus, so later checks still run.
                if (GetFieldValue("RQ_VC_STATUS").Equals("Checked_Out"))
                {
                    errMsg = "You can't move a requirement that is checked out";
                    return false;
                }

                TDFilter checkedOutFilter = (TDFilter)_factory.Filter;
                checkedOutFilter["RQ_VC_STATUS"] = "Checked_Out";
                List checkedOutList = _factory.GetFilteredChildrenList(int.Parse(Id), checkedOutFilter);
                if (checkedOutList.Count > 0)
                {
                    // The loop runs from 1 through Count, matching the 1-based indexing of the OTA
                    // List collection; the same pattern is used by every loop below.
                    for (int x = 1; x <= checkedOutList.Count; x++)
                    {
                        Req child = (Req)checkedOutList[x];
                        sbErrMsg.AppendLine(string.Format("Child {0} is Checked out", child.ID.ToString()));
                        bStatus = false;
                    }
                }

            }

            string targetType = "";
            // IsParentReqType fills targetType through its out parameter, and that value is the
            // key used to fetch the target requirement from the factory.
            if (IsParentReqType("Document", targetId, out targetType))
            {
                Req target = (Req)_factory[targetType];

                // Can't put root reqs into any document
                if (GetFieldValue("RQ_TYPE_ID").Equals("Document"))
                {
                    errMsg = "You can't put a document into a document";
                    return false;
                }

                // Same Document, allow it
                string docIdString = _almHelper.GetFieldStringRepresentation(target[docIdField]);
                // The same docIdField is read from this requirement so the two document ids can be
                // compared as strings.
                string docId = GetFieldValue(docIdField);
                // When the target's document id matches this requirement's, the move stays within
                // one document and returns at once. Messages collected above are kept
                // here.
                if (docIdString.Equals(docId))
                {
                    errMsg = sbErrMsg.ToString();
                    return bStatus;
                }

                // Can't nest docs
                TDFilter nestedFilter = (TDFilter)_factory.Filter;
                nestedFilter["RQ_TYPE_ID"] = "Document";
                List nestedList = _factory.GetFilteredChildrenList(int.Parse(Id), nestedFilter);
                if (nestedList.Count > 0)
                {
                    for (int x = 1; x <= nestedList.Count; x++)
                    {
                        Req req = (Req)nestedList[x];
                        sbErrMsg.AppendLine(string.Format("Child {0} is of type Document", req.ID.ToString()));
                        bStatus = false;
                    }
                }

                string docType = _almHelper.GetFieldStringRepresentation(target[docTypeField]);
                // The target's document type is matched by exact string equality against the
                // configured DocTypeName values. When no type matches, the type rules are skipped
                // and the messages gathered so far are returned.
                ReqDocumentType reqDocType = docconfig.DocTypes.Where(o => o.DocTypeName.Equals(docType)).FirstOrDefault();
                if (reqDocType != null)
                {

                    // Check current req type
                    string currentType = GetFieldValue("RQ_TYPE_ID");
                    // This requirement's own type must be one of the child types listed for the
                    // document type; otherwise the method returns false at once with a message
                    // naming Id.
                    if (reqDocType.ChildTypes.Where(o => o.Name.Equals(currentType)).Count() <= 0)
                    {
                        errMsg = Id + " is an invalid type";
                        return false;
                    }

                    // Check whether children types are valid for the document type
                    TDFilter childFilter = _factory.Filter;
                    string childTypeFilter = "";
                    foreach (ReqDocumentChildType child in reqDocType.ChildTypes)
                    {
                        // The filter is built as negated names joined by and. For example, child
                        // types Heading and Text give "not 'Heading' and not 'Text'", which
                        // selects children of any other type.
                        childTypeFilter += (childTypeFilter.Length > 0 ? " and " : "") + "not '" + child.Name + "'";
                    }
                    childFilter["RQ_TYPE_ID"] = childTypeFilter;
                    List invalidList = _factory.GetFilteredChildrenList(int.Parse(Id), childFilter);
                    if (invalidList.Count > 0)
                    {
                        for (int x = 1; x <= invalidList.Count; x++)
                        {
                            Req req = (Req)invalidList[x];
                            sbErrMsg.AppendLine(string.Format("Child {0} is an invalid type", req.ID.ToString()));
                            bStatus = false;
                        }
                    }

                }
            }
            else
            {
                if (GetFieldValue("RQ_TYPE_ID").Equals("Document"))
                {
                    errMsg = "You can't put a document into a document";
                    return true;
                }

                // A "*" entry in TopLevelReqTypes turns off the top-level type checks entirely.
                if (!docconfig.TopLevelReqTypes.Contains("*"))
                {
                    string currentType = GetFieldValue("RQ_TYPE_ID");
                    if (!docconfig.TopLevelReqTypes.Contains(currentType))
                    {
                        errMsg = Id + " is an invalid type";
                        return false;
                    }

                    TDFilter childFilter = _factory.Filter;
                    string childTypeFilter = "";
                    foreach (string type in docconfig.TopLevelReqTypes)
                    {
                        // Same negated filter as above, built from the top-level types, so any
                        // child whose type is not listed is reported.
                        childTypeFilter += (childTypeFilter.Length > 0 ? " and " : "") + "not '" + type + "'";
                    }
                    childFilter["RQ_TYPE_ID"] = childTypeFilter;
                    List invalidList = _factory.GetFilteredChildrenList(int.Parse(Id), childFilter);
                    if (invalidList.Count > 0)
                    {
                        for (int x = 1; x <= invalidList.Count; x++)
                        {
                            Req req = (Req)invalidList[x];
                            sbErrMsg.AppendLine(string.Format("Child {0} is an invalid type", req.ID.ToString()));
                            bStatus = false;
                        }
                    }
                }

            }


            // Reached when no early return happened; the message is empty when nothing was
            // collected, and then bStatus is still true.
            errMsg = sbErrMsg.ToString();
            return bStatus;
        }


        /// <summary>
        /// Returns true with an empty message only when IsParentReqType finds a parent Document,
        /// that parent's docTypeField names a configured document type, and that type lists newType
        /// as a child. Every other case returns false with its own message.
        /// </summary>
        public bool DocumentValidChildType(string documentConfig, string docTypeField, string newType, out string errMsg)
        {
            _logger.Trace("DocumentValidChildType::documentConfig(" + _logger.LogParam(documentConfig) + ")  docTypeField(" + _logger.LogParam(docTypeField) + ")  newType(" + _logger.LogParam(newType) + ")");

            ReqFactory _factory = (ReqFactory)_almHelper.otaTDConn.ReqFactory;

            ReqDocumentConfig docconfig = DocumentConfigHelper.DeserializeDocumentConfig(documentConfig);

            string parentId = "";
            if (IsParentReqType("Document", Id, out parentId))
            {
                Req parent = (Req)_factory[parentId];
                string parentDocType = _almHelper.GetFieldStringRepresentation(parent[docTypeField]);
                ReqDocumentType reqDocType = docconfig.DocTypes.Where(o => o.DocTypeName.Equals(parentDocType)).FirstOrDefault();
                if (reqDocType != null)
                {
                    ReqDocumentChildType reqDocChildType = reqDocType.ChildTypes.Where(o => o.Name.Equals(newType)).FirstOrDefault();
                    if (reqDocChildType != null)
                    {
                        errMsg = "";
                        return true;
                    }
                    else
                    {
                        errMsg = "Invalid child type";
                        return false;
                    }
                }
                else
                {
                    errMsg = "Invalid parent document type";
                    return false;
                }
            }
            else
            {
                errMsg = "No parent document type";
                return false;
            }

        }



        /// <summary>
        /// Always returns a response whose CalledByAction is the requested action name, whether the
        /// action succeeds, fails or throws.
        /// </summary>
        public IUIActionResponse DoUIAction(string UIActionName)
        {
            _logger.Trace("DoUIAction::UIActionName(" + _logger.LogParam(UIActionName) + ")");
            IUIActionResponse response = new UIActionResponse();
            response.CalledByAction = UIActionName;
            
            try
            {
                // The requirement is locked only when the named action is marked EntityExclusive.
                if (reqRulesetEntity.GetActionByName(UIActionName).EntityExclusive)otaReq.LockObject();
                bool result = reqRulesetEntity.ExecuteAction(UIActionName);

                if (result)
                {
                    // Post-processing messages left in RulesetContext are serialized with
                    // JsonConvert into AddlInfo, and the status tells the caller that more
                    // processing follows.
                    if (RulesetContext.GetPostProcessingMessageCount() > 0)
                    {
                        response.Status = UIActionResponseType.CompletePostProcessing;
                        response.AddlInfo = JsonConvert.SerializeObject(RulesetContext.GetPostProcessingMessages());
                    }
                    else
                    {
                        response.Status = UIActionResponseType.Complete;
                    }
                    response.Name = UIActionName;
                }
                else
                {
                    // A false result without an exception becomes FailedSilent with a fixed
                    // message.
                    response.Status = UIActionResponseType.FailedSilent;
                    response.Name = UIActionName;
                    response.Message = "ExecuteAgiliProveAction failed without proper exception";
                }
            }
            catch (UIActionResponseException ex)
            {
                // The response carried by the exception replaces the one built here, so
                // CalledByAction is set again on it.
                response = ex.UIActionResponse;
                response.CalledByAction = UIActionName;
            }
            catch (Exception ex)
            {
                // Any other exception becomes a UnhandledException response that holds the exception
                // type, message and full text, so the caller always gets a response.
                response.Status = UIActionResponseType.UnhandledException;
                response.Name = UIActionName;
                response.ErrorMessage = "Problem running action <" + UIActionName + ">";
                response.ErrorDetails = ex.GetType().Name + " :: " + ex.Message;
                response.AddlInfo = ex.ToString();
            }

            // Grab any transaction variables created by the action or its 
            // subactions, and add them to the response object
            try
            {
                // Entries already in Parameters take precedence; a transaction variable is added
                // only when its key is missing. For example, Parameters {A:1} and variables {A:2,
                // B:3} give {A:1, B:3}.
                if (response.Parameters != null)
                {
                        Dictionary<string, string> tVars = RulesetContext.PullTransactionVariables(null);
                        foreach (var tVar in tVars)
                        {
                            
                                if (!response.Parameters.ContainsKey(tVar.Key))
                                {
                                    response.Parameters.Add(tVar.Key, tVar.Value);
                                }
                            
                        }
                    
                }
                else
                {
                    // When the action left no parameters, the pulled dictionary itself becomes
                    // Parameters.
                    response.Parameters = RulesetContext.PullTransactionVariables(null);
                }
            }
            catch
            {
            }

            // UnLockObject runs after both try blocks on every path that reaches here, whatever
            // the action's outcome, since any failure while merging variables is swallowed above.
            otaReq.UnLockObject();

            return response;


        }

       


    }

}
