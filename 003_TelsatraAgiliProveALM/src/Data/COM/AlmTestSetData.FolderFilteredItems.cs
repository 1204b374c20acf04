/*
 * Builds one level of a Test Lab tree under a given folder, filtered by caller-supplied test set
 * field filters. The filter entries are set on the test set factory's filter, and its text is
 * saved before the folder loop changes CY_FOLDER_ID. A child folder is kept only if the filter,
 * narrowed to that child's path, returns at least one test set. The parent's own test sets are
 * then listed with the saved text. A separate helper throws when no entity of a given type is
 * selected.
 */
using System;
using Telsatra.AgiliProve.ALM.API.Exceptions;
using Mercury.TD.Client.Ota.QC9;
using Telsatra.Analyzer.Log;
using log4net;
using System.Reflection;
namespace Telsatra.AgiliProve.ALM.Data.COM
{
    using System.Collections.Generic;
    using System.Linq;
    using Telsatra.AgiliProve.ALM.API.Interfaces;
    using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
    using Telsatra.AgiliProve.ALM.API.Models;

    public partial class AlmTestSetData : IAlmTestSetData, ISystemEntitySupportLockable
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);

        private ITestSetTreeItems TestSetFolderFilteredItems(Dictionary<string, string> filterDefinitions, int parentTestLabFolderId)
        {
            _logger.Trace("TestSetFolderFilteredItems::filterDefinitions(" + filterDefinitions.LogParam() + ")  parentTestLabFolderId(" + parentTestLabFolderId.LogParam() + ")");
            ITestSetTreeItems result = new TestSetTreeItems();
            TestLabFolderFactory tlFactory = (TestLabFolderFactory)_almHelper.otaTDConn.TestLabFolderFactory;
            TestSetFactory tslFactory = (TestSetFactory)_almHelper.otaTDConn.TestSetFactory;
            TDFilter tsFilter = tslFactory.Filter;
            string tsFilterText;
            // Remembered so that a caller's folder condition is combined with each child path
            // instead of being replaced by it.
            bool tsfSetFolderId = filterDefinitions.ContainsKey("CY_FOLDER_ID");
            foreach (var item in filterDefinitions)
            {
                // Keys containing "->" are not set on this filter, so they affect neither listing.
                if (!item.Key.Contains("->"))
                {
                    try
                    {
                        tsFilter[item.Key] = item.Value;
                    }
                    catch (Exception ex)
                    {
                        // Any failure while setting a field is rethrown as AlmFilterException,
                        // carrying only the original message.
                        AlmFilterException afex = new AlmFilterException(ex.Message);
                        throw afex;
                    }
                }
            }

            // Saved here because the loop below overwrites CY_FOLDER_ID on the same filter object.
            // The parent listing therefore sees only the caller's filters.
            tsFilterText = tsFilter.Text; 

            // get the test folder at parentTestLabFolderId
            TestLabFolder tlfParent = (TestLabFolder)tlFactory[parentTestLabFolderId];

            List tlfList = ((TestLabFolderFactory)tlfParent.TestLabFolderFactory).NewList("");
            // OTA lists are 1-based, so the index runs from 1 to Count inclusive.
            for (int indexFolder = 1; indexFolder <= tlfList.Count; indexFolder++)
            {
                ISysTreeNode2 qcteChild = (ISysTreeNode2)tlfList[indexFolder];
                // Apply result on Test Set Filter
                if (tsfSetFolderId)
                    tsFilter["CY_FOLDER_ID"] = "(" + filterDefinitions["CY_FOLDER_ID"] + ") AND ^" + qcteChild.Path + "^";
                else
                    tsFilter["CY_FOLDER_ID"] = "^" + qcteChild.Path + "^";

                // If children has test set content, add to TestFolders
                List slList = tsFilter.NewList();
                // Children whose narrowed filter returns no test sets are left out of the result.
                if (slList.Count > 0)
                {
                    ITestLabFolderItem tlfNew = new TestLabFolderItem();
                    tlfNew.Name = qcteChild.Name;
                    tlfNew.Id = qcteChild.NodeID;
                    tlfNew.ParentId = parentTestLabFolderId;

                    result.TestLabFolderItems.Add(tlfNew);
                }

            };

            /* Get the test sets of the parent folder */
            TestSetFactory tslFactoryParent = (TestSetFactory)tlfParent.TestSetFactory;
            List tslParentList = tslFactoryParent.NewList(tsFilterText);

            for (int indexTestSets = 1; indexTestSets <= tslParentList.Count; indexTestSets++)
            {
                TestSet testSet = (TestSet)tslParentList[indexTestSets];
                ITestSetItem tsNew = new TestSetItem();
                tsNew.Id = testSet.ID;
                tsNew.Name = testSet.Name;
                // Each item gets the parent folder's path, not a path built from the test set
                // itself.
                tsNew.Path = tlfParent.Path;
                tsNew.ParentId = testSet.FolderId;

                result.TestSetItems.Add(tsNew);
            }

            return result;
        }

        private void verifyEntitySelected(string entType)
        {
            _logger.Trace("verifyEntitySelected::entType(" + entType.LogParam() + ")");
            // Throws ArgumentException naming entType when nothing of that type is selected.
            if (IsEntitySelected(entType) == false)
            {
                throw new ArgumentException("No " + entType.ToString() + " Selected", nameof(entType));
            }
        }
    }
}
