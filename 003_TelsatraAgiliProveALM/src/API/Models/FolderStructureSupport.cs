/*
 * Builds a tree of folders in the ALM project reached through the OTA TDConnection, copying the
 * shape of an IFolderStructure. CreateFolderStructure maps the entity type string to one of five
 * folder-adding methods and stores it in a delegate field. It then walks the tree depth first,
 * creating each child under the ALM id returned for its parent. Each adder casts the shared entity
 * support object to its own interface and creates and posts the new item. While it does so, it
 * points that support object at the new item, then points it back at the id it held before.
 */
using System;

using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Diagnostics;
using System.Windows.Forms;

using log4net;
using Telsatra.Analyzer.Log;

namespace Telsatra.AgiliProve.ALM.API.Models
{
    [AnalyzeLogging]
    public class FolderStructureSupport : Interfaces.IFolderStructureSupport 
    {
        /// <summary>
        /// Takes the folder to create and the ALM id of its parent; the returned id of the new
        /// folder becomes the parent id for that folder's own children.
        /// </summary>
        private delegate int AddEntityFolder(Telsatra.AgiliProve.ALM.API.Interfaces.IFolderItem folderInfo, int parentFolderId);

        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

        /// <summary>
        /// One object serves every entity type; each adder casts it to the matching interface, so a
        /// mismatched object makes the cast throw InvalidCastException.
        /// </summary>
        private Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset.IALMSystemEntitySupport almEntitySupport;
        private Mercury.TD.Client.Ota.QC9.TDConnection tdConn;

        /// <summary>
        /// Null until CreateFolderStructure sets it; the recursive walk calls whatever this holds,
        /// so it must be assigned before CreateFolderItemChildren runs.
        /// </summary>
        AddEntityFolder AddFolderDelegate;

        #region constructor requirements
        public FolderStructureSupport(Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset.IALMSystemEntitySupport almEntitySupport, Mercury.TD.Client.Ota.QC9.TDConnection tdConn)
        {
            _logger.Trace("<constructor>FolderStructureSupport::almEntitySupport(" + almEntitySupport.LogParam() + ")  tdConn(" + tdConn.LogParam() + ")");

            this.almEntitySupport = almEntitySupport;
            this.tdConn = tdConn;
        }
        #endregion

        /// <summary>
        /// The root ParentFolder itself is not created; only its descendants are, with the first
        /// level placed under parentAlmId.
        /// </summary>
        public void CreateFolderStructure(Telsatra.AgiliProve.ALM.API.Interfaces.IFolderStructure folderStructure, int parentAlmId, string entityType)
        {
            _logger.Trace("CreateFolderStructure::folderStructure(" + folderStructure.LogParam() + ")  parentAlmId(" + parentAlmId.LogParam() + ")  entityType(" + entityType.LogParam() + ")");

            // The match is exact and case sensitive: "TestFolder" selects AddTestFolder, but
            // "testfolder" falls to the default branch, which logs and throws ArgumentException
            // before anything is created.
            switch (entityType)
            {
                case "Req":
                    AddFolderDelegate = AddReqFolder;
                    break;
                case "ComponentFolder":
                    AddFolderDelegate = AddComponentFolder;
                    break;
                case "ResourceFolder":
                    AddFolderDelegate = AddResourceFolder;
                    break;
                case "TestFolder":
                    AddFolderDelegate = AddTestFolder;
                    break;
                case "TestLabFolder":
                    AddFolderDelegate = AddTestLabFolder;
                    break;
                default:
                    ArgumentException ex = new ArgumentException("Invalid entity type for CreateFolderStructure:" + entityType.ToString(), "entityType");
                    _logger.Error(ex.Message, ex);
                    throw ex;
            }

            // Starts the walk with the caller's ALM id as the parent of the root's direct
            // children.
            CreateFolderItemChildren(folderStructure.ParentFolder, parentAlmId);
        }

        /// <summary>
        /// Pre-order recursion: each folder is posted before its children, so its new id exists
        /// when they need it. For a root holding A (with child A1) and B, the order is A, then A1
        /// under A's new id, then B under parentAlmId. An empty Children list ends that branch.
        /// Folders already posted stay in place if a later call throws.
        /// </summary>
        private void CreateFolderItemChildren(Telsatra.AgiliProve.ALM.API.Interfaces.IFolderItem parentFolder, int parentAlmId)
        {
            _logger.Trace("CreateFolderItemChildren::parentFolder(" + parentFolder.LogParam() + ")  parentAlmId(" + parentAlmId.LogParam() + ")");

            List<Telsatra.AgiliProve.ALM.API.Interfaces.IFolderItem> children = parentFolder.Children;
            foreach (Telsatra.AgiliProve.ALM.API.Interfaces.IFolderItem child in children)
            {
                int childAlmId = AddFolderDelegate(child, parentAlmId);
                CreateFolderItemChildren(child, childAlmId);
            }
        }

        /// <summary>
        /// Unlike the other four adders, this one adds through the project-wide ReqFactory and
        /// links the parent by setting ParentId, rather than opening the parent folder's own child
        /// factory.
        /// </summary>
        private int AddReqFolder(Telsatra.AgiliProve.ALM.API.Interfaces.IFolderItem folderInfo, int parentFolderId)
        {
            _logger.Trace("AddReqFolder::folderInfo(" + folderInfo.LogParam() + ")  parentFolderId(" + parentFolderId.LogParam() + ")");

            Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset.IRequirementSystemEntitySupport reqEntSupport =
                    (Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset.IRequirementSystemEntitySupport)almEntitySupport;

            //Quality Center Requirement setup
            Mercury.TD.Client.Ota.QC9.ReqFactory reqFact = tdConn.ReqFactory;
            // Remembers the item the entity support was bound to, so it can be rebound at the end.
            string m_reqID = reqEntSupport.Id;
            // AddItem with DBNull.Value creates an unposted item whose ID is already read on the
            // next line.
            Mercury.TD.Client.Ota.QC9.Req qcReq = reqFact.AddItem(DBNull.Value);
            // Binds the entity support to the new requirement before its fields are set and it is
            // posted.
            reqEntSupport.AlmOtaSetup(qcReq.ID.ToString());
            qcReq.ParentId = parentFolderId;
            qcReq.TypeId = "Folder";
            qcReq.Name = folderInfo.Name;
            qcReq.Comment = folderInfo.Description;

            // Called before Post; this is the only adder that passes null instead of an entity
            // type name.
            reqEntSupport.New(null);
            // Post saves the item, and Refresh reloads its values from the server before its ID is
            // read again below.
            qcReq.Post();
            qcReq.Refresh();

            // Queues one message per created folder, carrying the folder name and its new ALM id.
            reqEntSupport.RulesetContext.AddPostProcessingMessage(
                                                            new Telsatra.AgiliProve.Core.API.Models.PostProcessMessage(
                                                                string.Format("Added New Folder {0} : {1}", folderInfo.Name, qcReq.ID.ToString())
                                                                , "", "Folders Added"));

            //46 CFR 11 All fields used by AgiliProve are now set, next validate the current values of the fields by retrieving
            // and saving the QC values to a internal AgiliProve environment object (cache), this prevents changes from an external source
            reqEntSupport.AlmOtaSetup(m_reqID);

            // This id is passed back to CreateFolderItemChildren as the parent for the folder's
            // children.
            return qcReq.ID;
        }

        private int AddComponentFolder(Telsatra.AgiliProve.ALM.API.Interfaces.IFolderItem folderInfo, int parentFolderId)
        {
            _logger.Trace("AddComponentFolder::folderInfo(" + folderInfo.LogParam() + ")  parentFolderId(" + parentFolderId.LogParam() + ")");

            Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset.IComponentSystemEntitySupport cmtEntSupport =
                (Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset.IComponentSystemEntitySupport)almEntitySupport;

            //Quality Center Component setup
            Mercury.TD.Client.Ota.QC9.ComponentFolderFactory cmtFact = tdConn.ComponentFolderFactory;
            // Reads the FC_ID field of the currently bound entity so the binding can be restored
            // after the new folder is posted.
            string m_cmtID = cmtEntSupport.GetFieldValue("FC_ID");
            // Indexes the parent folder by id, then switches to that folder's own factory so the
            // new folder is nested under it.
            Mercury.TD.Client.Ota.QC9.ComponentFolder topFolder = cmtFact[parentFolderId];
            cmtFact = topFolder.ComponentFolderFactory;
            // Here the name goes straight to AddItem; the other factory-based adders pass
            // DBNull.Value and set the name as a field.
            Mercury.TD.Client.Ota.QC9.ComponentFolder qcCmtFolder = cmtFact.AddItem(folderInfo.Name);
            cmtEntSupport.AlmOtaComponentFolderSetup(qcCmtFolder.ID.ToString());
            // Only the description is set as a field; the name was already given at creation.
            qcCmtFolder["FC_DESC"] = folderInfo.Description;

            // Passes "ComponentFolder", the same string that selected this adder in
            // CreateFolderStructure.
            cmtEntSupport.New("ComponentFolder");
            qcCmtFolder.Post();
            qcCmtFolder.Refresh();

            cmtEntSupport.RulesetContext.AddPostProcessingMessage(
                                                            new Telsatra.AgiliProve.Core.API.Models.PostProcessMessage(
                                                                string.Format("Added New Folder {0} : {1}", folderInfo.Name, qcCmtFolder.ID.ToString())
                                                                , "", "Folders Added"));

            //46 CFR 11 All fields used by AgiliProve are now set, next validate the current values of the fields by retrieving
            // and saving the QC values to a internal AgiliProve environment object (cache), this prevents changes from an external source
            cmtEntSupport.AlmOtaComponentFolderSetup(m_cmtID);

            return qcCmtFolder.ID;
        }

        private int AddResourceFolder(Telsatra.AgiliProve.ALM.API.Interfaces.IFolderItem folderInfo, int parentFolderId)
        {
            _logger.Trace("AddResourceFolder::folderInfo(" + folderInfo.LogParam() + ")  parentFolderId(" + parentFolderId.LogParam() + ")");

            Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset.IResourceSystemEntitySupport rscEntSupport =
                    (Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset.IResourceSystemEntitySupport)almEntitySupport;

            //Quality Center Resource setup
            Mercury.TD.Client.Ota.QC9.QCResourceFolderFactory rscFact = tdConn.QCResourceFolderFactory;
            // Saves the bound entity's RFO_ID value so the binding can be restored afterwards.
            string m_rscID = rscEntSupport.GetFieldValue("RFO_ID");
            // Looks up the parent resource folder by id and uses its child factory, so the new
            // folder is created beneath it.
            Mercury.TD.Client.Ota.QC9.QCResourceFolder topFolder = rscFact[parentFolderId];
            rscFact = topFolder.QCResourceFolderFactory;
            Mercury.TD.Client.Ota.QC9.QCResourceFolder qcRscFolder = rscFact.AddItem(DBNull.Value);
            rscEntSupport.AlmOtaResourceFolderSetup(qcRscFolder.ID.ToString());
            // Name and description are written as RFO_NAME and RFO_DESCRIPTION fields after
            // creation and before Post.
            qcRscFolder["RFO_NAME"] = folderInfo.Name;
            qcRscFolder["RFO_DESCRIPTION"] = folderInfo.Description;

            // Called after the fields are set and before Post, with the same type string used in
            // CreateFolderStructure.
            rscEntSupport.New("ResourceFolder");
            qcRscFolder.Post();
            qcRscFolder.Refresh();

            rscEntSupport.RulesetContext.AddPostProcessingMessage(
                                                            new Telsatra.AgiliProve.Core.API.Models.PostProcessMessage(
                                                                string.Format("Added New Folder {0} : {1}", folderInfo.Name, qcRscFolder.ID.ToString())
                                                                , "", "Folders Added"));
            //46 CFR 11 All fields used by AgiliProve are now set, next validate the current values of the fields by retrieving
            // and saving the QC values to a internal AgiliProve environment object (cache), this prevents changes from an external source
            rscEntSupport.AlmOtaResourceFolderSetup(m_rscID);

            // Becomes the parent id for this folder's children in the recursive walk.
            return qcRscFolder.ID;
        }

        private int AddTestFolder(Telsatra.AgiliProve.ALM.API.Interfaces.IFolderItem folderInfo, int parentFolderId)
        {
            _logger.Trace("AddTestFolder::folderInfo(" + folderInfo.LogParam() + ")  parentFolderId(" + parentFolderId.LogParam() + ")");

            Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset.ITestSystemEntitySupport tstEntSupport =
                    (Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset.ITestSystemEntitySupport)almEntitySupport;

            //Quality Center Test setup
            Mercury.TD.Client.Ota.QC9.TestFolderFactory tstFact = tdConn.TestFolderFactory;
            // Saves the bound entity's AL_ITEM_ID value so the binding can be restored afterwards.
            string m_tstID = tstEntSupport.GetFieldValue("AL_ITEM_ID");
            // Looks up the parent test folder by id and uses its child factory, so the new folder
            // is created beneath it.
            Mercury.TD.Client.Ota.QC9.TestFolder topFolder = tstFact[parentFolderId];
            tstFact = topFolder.TestFolderFactory;
            Mercury.TD.Client.Ota.QC9.TestFolder qcTstFolder = tstFact.AddItem(DBNull.Value);
            tstEntSupport.AlmOtaTestFolderSetup(qcTstFolder.ID.ToString());
            // The folder name is written to the AL_DESCRIPTION field and the description to
            // AL_MEMO.
            qcTstFolder["AL_DESCRIPTION"] = folderInfo.Name;
            qcTstFolder["AL_MEMO"] = folderInfo.Description;

            // Called after the fields are set and before Post, with the same type string used in
            // CreateFolderStructure.
            tstEntSupport.New("TestFolder");
            qcTstFolder.Post();
            qcTstFolder.Refresh();

            tstEntSupport.RulesetContext.AddPostProcessingMessage(
                                                            new Telsatra.AgiliProve.Core.API.Models.PostProcessMessage(
                                                                string.Format("Added New Folder {0} : {1}", folderInfo.Name, qcTstFolder.ID.ToString())
                                                                , "", "Folders Added"));

            //46 CFR 11 All fields used by AgiliProve are now set, next validate the current values of the fields by retrieving
            // and saving the QC values to a internal AgiliProve environment object (cache), this prevents changes from an external source
            tstEntSupport.AlmOtaTestFolderSetup(m_tstID);

            // Becomes the parent id for this folder's children in the recursive walk.
            return qcTstFolder.ID;
        }

        private int AddTestLabFolder(Telsatra.AgiliProve.ALM.API.Interfaces.IFolderItem folderInfo, int parentFolderId)
        {
            _logger.Trace("AddTestLabFolder::folderInfo(" + folderInfo.LogParam() + ")  parentFolderId(" + parentFolderId.LogParam() + ")");

            Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset.ITestSetSystemEntitySupport tstsEntSupport =
                    (Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset.ITestSetSystemEntitySupport)almEntitySupport;

            //Quality Center Test Set setup
            Mercury.TD.Client.Ota.QC9.TestLabFolderFactory tstsFact = tdConn.TestLabFolderFactory;
            // Saves the bound entity's CF_ITEM_ID value so the binding can be restored afterwards.
            string m_tstsID = tstsEntSupport.GetFieldValue("CF_ITEM_ID");
            // Looks up the parent test lab folder by id and uses its child factory, so the new
            // folder is created beneath it.
            Mercury.TD.Client.Ota.QC9.TestLabFolder topFolder = tstsFact[parentFolderId];
            tstsFact = topFolder.TestLabFolderFactory;
            Mercury.TD.Client.Ota.QC9.TestLabFolder qcTstsFolder = tstsFact.AddItem(DBNull.Value);
            tstsEntSupport.AlmOtaTestLabFolderSetup(qcTstsFolder.ID.ToString());
            // Name and description are written as CF_ITEM_NAME and CF_DESCR fields after creation
            // and before Post.
            qcTstsFolder["CF_ITEM_NAME"] = folderInfo.Name;
            qcTstsFolder["CF_DESCR"] = folderInfo.Description;

            // Called after the fields are set and before Post, with the same type string used in
            // CreateFolderStructure.
            tstsEntSupport.New("TestLabFolder");
            qcTstsFolder.Post();
            qcTstsFolder.Refresh();

            tstsEntSupport.RulesetContext.AddPostProcessingMessage(
                                                            new Telsatra.AgiliProve.Core.API.Models.PostProcessMessage(
                                                                string.Format("Added New Folder {0} : {1}", folderInfo.Name, qcTstsFolder.ID.ToString())
                                                                , "", "Folders Added"));

            //46 CFR 11 All fields used by AgiliProve are now set, next validate the current values of the fields by retrieving
            // and saving the QC values to a internal AgiliProve environment object (cache), this prevents changes from an external source
            tstsEntSupport.AlmOtaTestLabFolderSetup(m_tstsID);

            // Becomes the parent id for this folder's children in the recursive walk.
            return qcTstsFolder.ID;
        }
    }
}
