/*
 * Fills a test's used-by dependency list from ALM asset relations. It resolves each relation's
 * owner through the connection's OTA factories and records it as a link with an id, a type label
 * and a name.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.CoreReporting;
using System;
using System.Collections.Generic;
using Log4NetExtensions = Telsatra.Analyzer.Log.Log4NetExtensions;
using OTA = Mercury.TD.Client.Ota.QC9;
using Telsatra.Analyzer.Log;
using Mercury.TD.Client.Ota.QC9;
using Link = Telsatra.AgiliProve.ALM.API.Models.Link;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmTestData : IAlmTestData, ISystemEntitySupportLockable
    {
        /// <summary>
        /// Appends to test.DependenciesUsedBy without clearing it or checking for existing entries,
        /// so a second call with the same list adds duplicate links. Relations whose related type
        /// matches none of the three cases are skipped.
        /// </summary>
        private void AddDependenciesUsedBy(ITestEntity test, List otaList)
        {
            _logger.Trace("AddDependenciesUsedBy::test(" + test.LogParam() + ")  otaList(" + otaList.LogParam() + ")");
            
            
                OTA.UserAssetFactory factory = (OTA.UserAssetFactory)_almHelper.otaTDConn.UserAssetFactory;
                // Positions run from 1 through Count inclusive, so the list is read with one-based
                // indexes.
                for (int position = 1; position <= otaList.Count; position++)
                {
                    AssetRelation assetRelation = (OTA.AssetRelation)otaList[position];

                    switch ((string)assetRelation["ASR_RELATED_TYPE"].ToString())
                    {
                        case "USER_ASSETS":
                            // Only user assets owned by a test produce a link, and that link
                            // points at the owning test (UAS_OWNER_ID) under the asset's name, not
                            // at the asset itself.
                            UserAsset userAsset = (OTA.UserAsset)factory[assetRelation["ASR_OWNER_ID"].ToString()];
                            if (userAsset["UAS_OWNER_TYPE"].ToString().Equals("TEST"))
                                test.DependenciesUsedBy.Add(new Link(userAsset["UAS_OWNER_ID"].ToString(), "TEST", userAsset["UAS_NAME"].ToString()));
                            break;
                        case "RESOURCES":
                            // int.Parse throws if the owner id is not an integer, which ends the
                            // loop with the earlier links already added.
                            var id1 = int.Parse(assetRelation["ASR_OWNER_ID"].ToString());
                            QCResource res = (OTA.QCResource)((OTA.QCResourceFactory)_almHelper.otaTDConn.QCResourceFactory)[id1];
                            test.DependenciesUsedBy.Add(new Link(res.ID.ToString(), "RESOURCE", res.Name));
                            break;
                        case "TEST":
                            // Here the owner is itself a test, linked by its own id and name.
                            var id2 = int.Parse(assetRelation["ASR_OWNER_ID"].ToString());
                            OTA.Test tst = (OTA.Test)((OTA.TestFactory)_almHelper.otaTDConn.TestFactory)[id2];
                            test.DependenciesUsedBy.Add(new Link(tst.ID.ToString(), "TEST", tst.Name));
                            break;
                    }
                }
            
        }
    }
}
