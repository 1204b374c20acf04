/*
 * Builds the list of items a test entity depends on from ALM asset relations. Each relation in the
 * OTA list is read for its related type and ID and looked up through the matching factory on the
 * shared connection. Its name is then appended as a link to the entity's DependenciesUsing
 * collection.
 */
#region Using directives
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime;
using System.Runtime.InteropServices.ComTypes;
using System.Windows;
using System.Windows.Forms;
using System.IO.Compression;
using System.Xml.Serialization;
using System.Dynamic;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Scripting;
using Microsoft.CodeAnalysis.CSharp.Scripting;
using Microsoft.CodeAnalysis.Text;
using System.Data.SqlClient;

using log4net;
using Newtonsoft.Json;
using Telsatra.Analyzer.Log;

using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Exceptions;

using Mercury.TD.Client.Ota.QC9;
using Link = Telsatra.AgiliProve.ALM.API.Models.Link;
using Microsoft.CSharp.RuntimeBinder;
#endregion

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmTestData : IAlmTestData,ISystemEntitySupportLockable
    {
		private void AddDepencenciesUsing(ITestEntity testEntity, List otaList)
        {
		    Log4NetExtensions.Trace(_logger, "AddDepencenciesUsing::testEntity(" + testEntity.LogParam() + ")  otaList(" + otaList.LogParam() + ")");

		    // All four factories are taken once from the connection before the loop, so each
		    // relation only needs an indexer lookup by ID.
		    UserAssetFactory userAssetFactory = (UserAssetFactory)_almHelper.otaTDConn.UserAssetFactory;    // Get User Assets factory
		    QCResourceFactory qCResourceFactory = (QCResourceFactory)_almHelper.otaTDConn.QCResourceFactory; // Get Resources factory
		    TestFactory testFactory = (TestFactory)_almHelper.otaTDConn.TestFactory;                        // Get Tests factory
		    ComponentFactory componentFactory = (ComponentFactory)_almHelper.otaTDConn.ComponentFactory;    // Get Component factory

		    // The OTA list is indexed from 1, so i runs from 1 through Count inclusive; an empty
		    // list adds no links.
		    for (int i = 1; i <= otaList.Count; i++)
		    {
		        AssetRelation assetRelationTmp = otaList[i];
		        _logger.DebugFormat("   ----!!!!!!!!!!---- Using ---  ASR_RELATED_TYPE {0}", assetRelationTmp["ASR_RELATED_TYPE"].ToString());

                if(assetRelationTmp["ASR_RELATED_TYPE"].ToString().Equals("USER_ASSETS"))
		        {
		            UserAsset userAsset = userAssetFactory[assetRelationTmp["ASR_RELATED_ID"].ToString()];

		            // A user asset is recorded only when its owner is a test. The link carries the
		            // owner's test ID with type TEST and the asset's own name, so it points at the
		            // owning test rather than the asset.
		            if(userAsset["UAS_OWNER_TYPE"].ToString().Equals("TEST"))
		            {
		                testEntity.DependenciesUsing.Add(new Link(userAsset["UAS_OWNER_ID"].ToString(), "TEST", userAsset["UAS_NAME"].ToString()));
                    }
                }

		        // The related type can equal only one of the four strings, so each relation adds
		        // at most one link; any other type adds none.
		        if (assetRelationTmp["ASR_RELATED_TYPE"].ToString().Equals("TEST"))
		        {
		            // Because the ID is typed dynamic, the factory indexer and the Link
		            // constructor below are bound at run time.
		            dynamic testId = assetRelationTmp["ASR_RELATED_ID"].ToString();
		            Test test = testFactory[testId];

		            testEntity.DependenciesUsing.Add(new Link(testId, "TEST", test.Name));
                }

		        if (assetRelationTmp["ASR_RELATED_TYPE"].ToString().Equals("COMPONENT"))
		        {
		            dynamic componentId = assetRelationTmp["ASR_RELATED_ID"].ToString();
		            Component component = componentFactory[componentId];

		            testEntity.DependenciesUsing.Add(new Link(componentId, "COMPONENT", component.Name));
		        }

		        if (assetRelationTmp["ASR_RELATED_TYPE"].ToString().Equals("RESOURCES"))
		        {
		            dynamic resourcesId = assetRelationTmp["ASR_RELATED_ID"].ToString();
		            QCResource component = qCResourceFactory[resourcesId];

		            // Relations of type RESOURCES are stored with the link type RESOURCE.
		            testEntity.DependenciesUsing.Add(new Link(resourcesId, "RESOURCE", component.Name));
		        }
            }
        }
    }
}
