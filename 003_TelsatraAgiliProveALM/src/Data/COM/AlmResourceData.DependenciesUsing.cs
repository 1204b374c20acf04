/*
 * Fills a resource's DependenciesUsing list from a list of asset relations. A relation to a user
 * asset owned by a test adds a TEST link, and a relation to another resource adds a RESOURCE link;
 * other related types add nothing.
 */
using System.Collections.Generic;
using Mercury.TD.Client.Ota.QC9;
using Link = Telsatra.AgiliProve.ALM.API.Models.Link;
using Telsatra.AgiliProve.ALM.API.Exceptions;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.Analyzer.Log;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmResourceData: IAlmResourceData, ISystemEntitySupportLockable
    {
        /// <summary>
        /// Appends to resource.DependenciesUsing without clearing it first, so existing entries
        /// stay.
        /// </summary>
        private void AddDepencenciesUsing(IResourceEntity resource, List otaList)
        {
            _logger.Trace("AddDepencenciesUsing::resource(" +
                          Log4NetExtensions.LogParam(resource) +
                          ")  otaList(" +
                          Log4NetExtensions.LogParam(otaList) + ")");

            // Both factories are fetched once and then used inside the loop to look up related
            // items by id.
            var assetFactory = (UserAssetFactory)_almHelper.otaTDConn.UserAssetFactory;
            var resourceFactory = (QCResourceFactory)_almHelper.otaTDConn.QCResourceFactory;

            // The OTA list is indexed from 1, so the loop runs from 1 through Count; an empty list
            // adds nothing.
            for (var i = 1; i <= otaList.Count; i++)
            {
                var item = (AssetRelation)otaList[i];

                if (item["ASR_RELATED_TYPE"].ToString() == "USER_ASSETS")
                {
                    var userAsset = (UserAsset)assetFactory[item["ASR_RELATED_ID"].ToString()];
                    // User assets whose owner type is anything other than TEST are skipped.
                    if (userAsset["UAS_OWNER_TYPE"].ToString() == "TEST")
                    {
                        // The link carries the owning test's id with the asset's name, not the
                        // asset's own id.
                        resource.DependenciesUsing.Add(new Link(userAsset["UAS_OWNER_ID"].ToString(), "TEST", userAsset["UAS_NAME"].ToString()));
                    }
                }
                else if (item["ASR_RELATED_TYPE"].ToString() == "RESOURCES")
                {
                    var objId = item["ASR_RELATED_ID"].ToString();
                    var qcResource = (QCResource)resourceFactory[objId];

                    resource.DependenciesUsing.Add(new Link(objId, "RESOURCE", qcResource.Name));
                }
            }
        }
    }
}
