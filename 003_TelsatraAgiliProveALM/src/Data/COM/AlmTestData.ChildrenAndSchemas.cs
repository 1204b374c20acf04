/*
 * Builds views of the ALM test plan over an open OTA connection. It lists a folder's child folders
 * and tests, gathers the field schemas of four test-related entities, and filters ruleset actions
 * for a test or test folder. It also collects the ids of the tests that the current test uses.
 * Folder and test reads check the connection first, while GetUsingTests relies on otaTest having
 * been loaded beforehand.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Telsatra.AgiliProve.ALM.API;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces.Factories;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Models;
using Telsatra.AgiliProve.Core.API.Models.Ruleset;
using Telsatra.Analyzer.Log;
using Mercury.TD.Client.Ota.QC9;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
	public partial class AlmTestData : IAlmTestData, ISystemEntitySupportLockable
	{
		public ITestTreeItems GetTestPlanChildren(long? parentAlmId)
		{
			_logger.Trace("GetTestPlanChildren::parentAlmId(" + parentAlmId.LogParam() + ")");
			if (_almHelper.otaTDConn == null)
				throw new InvalidOperationException("No TDConnection for Service");

			if (!_almHelper.otaTDConn.Connected)
				throw new InvalidOperationException("Not connected to a project");

			// A parent id of -1 asks for the tree root, so only the root folder is returned, with
			// ParentId -1 and no tests.
			if (parentAlmId == -1)
			{
				ITestTreeItems list1 = new TestTreeItems();

				// get Test folder root node
				TestFolderFactory objFactory = (TestFolderFactory)_almHelper.otaTDConn.TestFolderFactory;
				TestFolder objFolder = objFactory.Root;
				ISysTreeNode2 node = (ISysTreeNode2)objFolder;
				ITestFolderItem choice = testPlanFolderItemFactory.GetNew();
				choice.Name = node.Name;
				choice.Id = node.NodeID;
				choice.ParentId = -1;
				choice.Path = node.Path;
				list1.TestFolderItems.Add(choice);

				return list1;
			}
			else
			{
				TestTreeItems list = new TestTreeItems();

				// get the individual test & folders recordsets for the supplied folder
				TestFolderFactory objFactory = (TestFolderFactory)_almHelper.otaTDConn.TestFolderFactory;
				// Any other id is looked up directly as a test folder node.
				TestFolder objFolder = objFactory[parentAlmId];

				list.Id = objFolder.ID;

				// Folder 2 gets no ParentId, so the test plan root's father is never read.
				if (parentAlmId != 2) //testplan
					list.ParentId = ((ISysTreeNode2)objFolder).Father.NodeID;

				ITestFolderFactory folderFactory = (ITestFolderFactory)objFolder.TestFolderFactory;
				List subFolders = folderFactory.NewList("[force_refresh]");

				// add child folders to ITestItemTreeItems
				for (int i = 1; i <= subFolders.Count; i++)
				{
					ISysTreeNode2 _s1 = (ISysTreeNode2)subFolders[i];
					ITestFolderItem choice = testPlanFolderItemFactory.GetNew();
					choice.Name = _s1.Name;
					choice.Id = _s1.NodeID;
					choice.ParentId = _s1.Father.NodeID;
					choice.Path = _s1.Path;
					list.TestFolderItems.Add(choice);
				}

				TestFactory testSetFactory = objFolder.TestFactory;
				List testSets = testSetFactory.NewList("[force_refresh]");
				// test in this folder
				for (int i = 1; i <= testSets.Count; i++)
				{
					Test theTestObject = (Test)testSets[i];
					ITestItem choice = new TestItem();
					choice.Id = theTestObject.ID;
					choice.Name = theTestObject.Name;
					// Tests have no tree path of their own here, so each one takes the path of the
					// folder being listed.
					choice.Path = ((ISysTreeNode)objFolder).Path;
					choice.ParentId = theTestObject.FolderId;
					choice.TypeId = theTestObject.Type;
					list.TestItems.Add(choice);
				}

				// Both lists are sorted by Name only after they are filled, so folders and tests
				// come back in name order rather than OTA order.
				list.TestFolderItems.Sort(delegate (ITestFolderItem a, ITestFolderItem b) { return a.Name.CompareTo(b.Name); });
				list.TestItems.Sort(delegate (ITestItem a, ITestItem b) { return a.Name.CompareTo(b.Name); });
				return list;
			}
		}

		public List<List<IALMSchemaField>> GetTestSchemas()
		{
			_logger.Trace("GetTestSchemas::");
			if (_almHelper.otaTDConn == null)
				throw new InvalidOperationException("No TDConnection for Service");

			if (!_almHelper.otaTDConn.Connected)
				throw new InvalidOperationException("Not connected to a project");

			// The four schemas are returned in a fixed order (test, step, configuration,
			// parameter), so callers can pick each list by its index.
			List<List<IALMSchemaField>> returnData = new List<List<IALMSchemaField>>();
			returnData.Add(GetSchema("Test"));
			returnData.Add(GetSchema("DesginStep"));
			returnData.Add(GetSchema("TestConfiguration"));
			returnData.Add(GetSchema("TestParam"));
			return returnData;
		}

		public List<IUIAction> GetUIActions(string entityType, long? almId)
		{
			_logger.Trace("GetUIActions::entityType(" + entityType.LogParam() + ")  almId(" + almId.LogParam() + ")");
			// The matching setup call must run before the action list is read, because the rules
			// below are checked against the entity loaded here.
			switch (entityType)
			{
				case "Test":
					AlmTestSetup(almId.ToString(), "", "", "", true);
					break;

				case "TestFolder":
					AlmTestFolderSetup(almId.ToString(), true);
					break;

				default:
					var ex = new ArgumentException("Invalid Entity Type : entType<" + entityType + ">", "entType");
					throw ex;
			}

			List<IUIAction> list = new List<IUIAction>();
			foreach (IAction item in testRulesetEntity.ActionList)
			{
				// Only actions whose rules pass with CheckRules(false) are offered, and they are
				// returned in ActionList order.
				if (item.ExecutableSupport.CheckRules(false))
				{
					list.Add(new UIAction
					{
						Name = item.Name
                     ,
						DisplayText = item.DisplayText
					});
				}
			}

			return list;
		}

		public List<string> GetUsingTests()
		{
			_logger.Trace("GetUsingTests::");
			List<string> list = new List<string>();

			UserAssetFactory objFact = (UserAssetFactory)_almHelper.otaTDConn.UserAssetFactory;
			ISupportAssetRelations2 test2 = (ISupportAssetRelations2)otaTest;

			List relations = test2.Using;

			// Each relation contributes at most one id, either directly or through a user asset.
			for (int i = 1; i <= relations.Count; i++)
			{
				AssetRelation _rel = (AssetRelation)relations[i];
				string osrt = _rel["ASR_RELATED_TYPE"].ToString();

				// This type match is case-sensitive, unlike the owner-type check below.
				if (osrt.Equals("TEST"))
				{
					dynamic orid = _rel["ASR_RELATED_ID"].ToString();
					list.Add(orid);
				}

				// A user-asset relation is followed to its asset, and the asset's owner id is kept
				// only when that owner is a test.
				if (osrt.Equals("USER_ASSETS"))
				{
					dynamic orid = _rel["ASR_RELATED_ID"].ToString();
					UserAsset tmpUserAsset = (UserAsset)objFact[orid];
					string ownerType = tmpUserAsset["UAS_OWNER_TYPE"].ToString();
					if (ownerType.Equals("TEST", StringComparison.OrdinalIgnoreCase))
					{
						dynamic oid = tmpUserAsset["UAS_OWNER_ID"].ToString();
						list.Add(oid);
					}
				}
			}

			return list;
		}
	}
}
