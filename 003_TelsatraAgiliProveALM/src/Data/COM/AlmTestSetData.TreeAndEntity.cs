/*
 * Reads the ALM test lab through the OTA COM connection held by _almHelper and maps it into the
 * program's tree and entity models. GetTestLabChildren returns either the root folder alone or the
 * direct child folders and test sets of one folder, and GetTestLabChildrenFilter passes the same
 * parent choice to TestSetFolderFilteredItems. GetTestSetEntity calls AlmSetup to load otaTestSet,
 * refreshes it, then copies its schema fields, attachments, tests and defect links into a new
 * entity. Every method needs a non-null, connected TDConnection and throws
 * InvalidOperationException before any ALM access otherwise.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Telsatra.AgiliProve.ALM.API;
using Telsatra.AgiliProve.ALM.API.Exceptions;
using Telsatra.AgiliProve.ALM.API.Helper;
using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.AgiliProve.ALM.Data.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.Analyzer.Log;
using log4net;
using Telsatra.AgiliProve.Core.API.Interfaces.Factories;


using Mercury.TD.Client.Ota.QC9;
using global::System.Runtime.InteropServices;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.Data.COM;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmTestSetData : Telsatra.AgiliProve.ALM.Data.IAlmTestSetData, ISystemEntitySupportLockable
    {
        #region [ Methods ]

        public ITestSetTreeItems GetTestLabChildren(long? parentAlmId)
        {
            _logger.Trace("GetTestLabChildren::parentAlmId(" + parentAlmId.LogParam() + ")");

            if (_almHelper.otaTDConn == null) throw new InvalidOperationException("No TDConnection for Service");
            if (_almHelper.otaTDConn.Connected == false) throw new InvalidOperationException("Not connected to a project");

            // A parent id of -1 asks for the root folder only; any other value, null included,
            // takes the else branch and is used as an index into the folder factory.
            if (parentAlmId == -1)
            {
                var result = new TestSetTreeItems();
                var tReqFactory = (TestLabFolderFactory)_almHelper.otaTDConn.TestLabFolderFactory;
                TestLabFolder root = tReqFactory.Root;
                var treState = (ISysTreeNode2)root;
                var tli = testLabFolderItemFactory.GetNew();
                tli.Name = treState.Name;
                tli.Id = treState.NodeID;
                // The root has no parent, so it gets -1, the same value a caller passes back to
                // request the root again.
                tli.ParentId = -1 ;
                tli.Path = treState.Path;
                result.TestLabFolderItems.Add(tli);
                return result;
            } else
            {
                var result = new TestSetTreeItems();
                var tReqFactory = (TestLabFolderFactory)_almHelper.otaTDConn.TestLabFolderFactory;
                TestLabFolder parentFolder = tReqFactory[parentAlmId];
                // The parent folder's id is cast to int and stored on the result, so the caller
                // can tell which folder the children belong to.
                result.Id = (int)parentFolder.ID;

                // The list comes from the parent folder's own factory, so only its direct children
                // are returned, not the whole subtree.
                var folders = ((TestLabFolderFactory)parentFolder.TestLabFolderFactory).NewList("[force_refresh]");
                var nChildren = folders.Count;
                // OTA lists are 1-based, so the index runs from 1 to Count inclusive; a Count of 0
                // skips the loop.
                for (int i = 1; i <= nChildren; i++)
                {
                    var t = (ISysTreeNode2)folders[i];
                    var tli = testLabFolderItemFactory.GetNew();
                    tli.Name = t.Name;
                    tli.Id = t.NodeID;
                    tli.ParentId = t.Father.NodeID;
                    tli.Path = t.Path;
                    result.TestLabFolderItems.Add(tli);
                }

                var tsFactory = (TestSetFactory)parentFolder.TestSetFactory;
                var testSets = tsFactory.NewList("[force_refresh]");

                var dynNtestSet = testSets.Count;
                for (int i = 1; i <= dynNtestSet; i++)
                {
                    var testSet = (TestSet)testSets[i];
                    var t = new TestSetItem();
                    t.Id = (int)testSet.ID;
                    t.Name = (string)testSet.Name;
                    // A test set takes its folder's path, and its ParentId comes from its own
                    // FolderId rather than from the tree node.
                    t.Path = ((ISysTreeNode)parentFolder).Path;
                    t.ParentId = (int)testSet.FolderId;
                    result.TestSetItems.Add(t);

                }

                return result;
            }
        }

        public ITestSetTreeItems GetTestLabChildrenFilter(long? parentAlmId, Dictionary<string, string> filter)
        {
            _logger.Trace("GetTestLabChildrenFilter::parentAlmId(" + parentAlmId.LogParam() + ")  filter(" + filter.LogParam() + ")");

            if (_almHelper.otaTDConn == null) throw new InvalidOperationException("No TDConnection for Service");
            if (_almHelper.otaTDConn.Connected == false) throw new InvalidOperationException("Not connected to a project");

            if (parentAlmId == -1)
            {
                var tReqFactory = (TestLabFolderFactory)_almHelper.otaTDConn.TestLabFolderFactory;
                TestLabFolder root = tReqFactory.Root;

                ITestSetTreeItems result = TestSetFolderFilteredItems(filter, root.ID);
                return result;
            } else
            {
                // Casting a null parentAlmId to int throws InvalidOperationException here, before
                // any filtering runs.
                var result = TestSetFolderFilteredItems(filter, (int)parentAlmId);
                return result;
            }


        }

        public ITestSetEntity GetTestSetEntity(string almId)
        {
            _logger.Trace("GetTestSetEntity::almId(" + almId.LogParam() + ")");

            if (_almHelper.otaTDConn == null) throw new InvalidOperationException("No TDConnection for Service");
            if (_almHelper.otaTDConn.Connected == false) throw new InvalidOperationException("Not connected to a project");

            // AlmSetup has to run first, because the code below reads otaTestSet without loading
            // it itself.
            AlmSetup(almId, false);

            //Get all ALM Schema so I can cycle it in order not to loose any field that I don't know.
            var schema = GetSchema("TestSet");

            ITestSetEntity item;

            try
            {
                otaTestSet.Refresh();
            } catch (Exception e)
            {
                // A failed refresh is rethrown as AlmEntityNotAvailableException with the original
                // exception inside; a null almId is reported as an empty id.
                throw new AlmEntityNotAvailableException("Req", almId == null ? "" : almId.ToString(), e);
            }
            item = testSetEntityFactory.GetNew();

            item.Name = otaTestSet.Name;
            // Int32.Parse throws on a non-numeric almId, but only after the refresh has already
            // succeeded.
            item.AlmId = Int32.Parse(almId);
            item.FolderAlmId = otaTestSet.FolderId;

            item.Fields = new List<IEntityField>();

            // Any exception while reading or converting a field skips that field without logging,
            // and fields whose string form is empty are left out. Only a failure in
            // GetNewEntityField is logged as a warning.
            foreach (IALMSchemaField sf in schema)
            {
                try
                {
                    var almFieldValue = otaTestSet[sf.ALMFldName];
                    string value = _almHelper.GetFieldStringRepresentation(almFieldValue, sf.ALMType);

                    if (value.Length > 0)
                    {
                        try
                        {
                            item.Fields.Add(GetNewEntityField(sf.ALMFldName, value));
                        }
                        catch (Exception exc)
                        {
                            _logger.WarnFormat("Problem adding field to TestSetEntity: FieldName({0}) Value ({1})", sf.ALMFldName, value);
                            _logger.Warn("Exception", exc);
                        }
                    }
                }
                catch { }
            }

            dynamic dynAttachments = otaTestSet.Attachments;
            dynamic dynAttachList = dynAttachments.NewList("[force_refresh]");
            dynamic dynNAttach = dynAttachList.Count;
            // The attachment list is also 1-based. Concatenating with "" turns FileSizeEx and
            // LastModified into strings, and a null value becomes an empty string.
            for (int i = 1; i <= dynNAttach; i++)
            {
                dynamic dynAll = dynAttachList[i];
                IALMAttachment alma = new ALMAttachment();
                alma.Name = dynAll[0];
                alma.Size = dynAll.FileSizeEx + "";
                alma.Modified = dynAll.LastModified + "";
                // IsImage is decided from the attachment name alone.
                alma.IsImage = ImageHelper.IsImage(alma.Name);


                item.Attachments.Add(alma);
            }

            // GetTSTests adds the test set's tests to the entity from the same refreshed
            // otaTestSet.
            GetTSTests(item, otaTestSet);

            dynamic dynObj = otaTestSet;
            dynamic dynDefectsFactory = dynObj.BugLinkFactory;

            // The defect link factory is reached through dynamic, and AddDefectLinks fills
            // item.LinkedDefects in place.
            _almHelper.AddDefectLinks(dynDefectsFactory, item.LinkedDefects);




            // The entity is serialized to JSON only when debug logging is on, so the serialization
            // cost is not paid otherwise.
            if (_logger.IsDebugEnabled)
            {
                _logger.DebugFormat("Success :: Return\n{0}", Newtonsoft.Json.JsonConvert.SerializeObject(item));
            }
            return item;
        }

        #endregion [ Methods ]



       
    }


 
}
