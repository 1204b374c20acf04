/*
 * Fills a resource's DependenciesUsedBy list from a collection of ALM asset relations, turning
 * each relation's owner into a Link. Relations owned by user assets are followed one step through
 * the user asset factory and kept only when that asset belongs to a test. Relations owned by
 * resources or tests are fetched directly by numeric ID.
 */
using System.Collections.Generic;

using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Models;
using Mercury.TD.Client.Ota.QC9;
using Log4NetExtensions = Telsatra.Analyzer.Log.Log4NetExtensions;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmResourceData : IAlmResourceData, Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset.ISystemEntitySupportLockable
    {
        private void AddDependenciesUsedBy(IResourceEntity resource, List otaList)
        {
            _logger.Trace("AddDependenciesUsedBy::resource(" + Log4NetExtensions.LogParam(resource) + ")  otaList(" + Log4NetExtensions.LogParam(otaList) + ")");

            var userAssetFactory = (UserAssetFactory)_almHelper.otaTDConn.UserAssetFactory;

            // The OTA list is indexed from 1, so the loop runs from 1 through Count inclusive.
            for (int j = 1; j <= otaList.Count; j++)
            {
                AssetRelation otaAssetRelation = otaList[j];

                // Owner types other than the three checked here add no link.
                if (otaAssetRelation["ASR_OWNER_TYPE"].ToString() == "USER_ASSETS")
                {
                    UserAsset userAsset = userAssetFactory[otaAssetRelation["ASR_OWNER_ID"].ToString()];

                    // User assets owned by anything other than a test are skipped.
                    if (userAsset["UAS_OWNER_TYPE"].ToString() == "TEST")
                    {
                        resource.DependenciesUsedBy.Add(new Telsatra.AgiliProve.ALM.API.Models.Link(userAsset["UAS_OWNER_ID"].ToString(), "TEST", userAsset["UAS_NAME"].ToString()));
                    }
                }

                if (otaAssetRelation["ASR_OWNER_TYPE"].ToString() == "RESOURCES")
                {
                    // int.Parse throws on a non-numeric owner ID, which stops the loop but keeps
                    // links already added.
                    int resourceId = int.Parse(otaAssetRelation["ASR_OWNER_ID"].ToString());
                    QCResource otaResource = _almHelper.otaTDConn.QCResourceFactory[resourceId];

                    resource.DependenciesUsedBy.Add(new Telsatra.AgiliProve.ALM.API.Models.Link(otaResource.ID.ToString(), "RESOURCE", otaResource.Name));
                }

                if (otaAssetRelation["ASR_OWNER_TYPE"].ToString() == "TEST")
                {
                    int testId = int.Parse(otaAssetRelation["ASR_OWNER_ID"].ToString());
                    Test otaTest = _almHelper.otaTDConn.TestFactory[testId];

                    resource.DependenciesUsedBy.Add(new Telsatra.AgiliProve.ALM.API.Models.Link(otaTest.ID.ToString(), "TEST", otaTest.Name));
                }

            }
        }

    }

}
