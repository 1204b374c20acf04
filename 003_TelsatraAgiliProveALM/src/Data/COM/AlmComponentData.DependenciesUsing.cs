/*
 * Fills a component's DependenciesUsing list from a list of ALM asset relations. Each relation is
 * resolved by its related type through the connection's user-asset or resource factory. User
 * assets add a TEST link only when a test owns them. Resources always add a RESOURCE link.
 * Relations of any other type add nothing.
 */
using System;
using System.Collections.Generic;
using log4net;
using Telsatra.Analyzer.Log;

namespace Telsatra.AgiliProve.ALM.Data.COM {
    public partial class AlmComponentData : IAlmComponentData, API.Interfaces.Ruleset.ISystemEntitySupportLockable {
        private void AddDependenciesUsing(API.Interfaces.IComponentEntity component, Mercury.TD.Client.Ota.QC9.List otaList) {
            _logger.Trace($"AddDependenciesUsing::component({component.LogParam()})  otaList({otaList.LogParam()})");

            var afactory = (Mercury.TD.Client.Ota.QC9.UserAssetFactory)_almHelper.otaTDConn.UserAssetFactory;
            var rfactory = (Mercury.TD.Client.Ota.QC9.QCResourceFactory)_almHelper.otaTDConn.QCResourceFactory;

            // The list is read from index 1 through Count inclusive, matching its 1-based
            // indexing; an empty list adds no links.
            for (int i = 1; i <= otaList.Count; ++i) {
                Mercury.TD.Client.Ota.QC9.AssetRelation asset_rel = (Mercury.TD.Client.Ota.QC9.AssetRelation)otaList[i];

                if (asset_rel["ASR_RELATED_TYPE"].ToString().Equals("USER_ASSETS")) {
                    Mercury.TD.Client.Ota.QC9.UserAsset ua = (Mercury.TD.Client.Ota.QC9.UserAsset)afactory[asset_rel["ASR_RELATED_ID"].ToString()];

                    if (ua["UAS_OWNER_TYPE"].ToString().Equals("TEST")) {
                        // The link carries the owning test's id and the asset's name, not the
                        // asset's own id.
                        component.DependenciesUsing.Add(
                            new API.Models.Link(ua["UAS_OWNER_ID"].ToString(), "TEST", ua["UAS_NAME"].ToString()));
                    }
                }

                if (asset_rel["ASR_RELATED_TYPE"].ToString().Equals("RESOURCES")) {
                    var res_id = asset_rel["ASR_RELATED_ID"].ToString();
                    Mercury.TD.Client.Ota.QC9.QCResource res = (Mercury.TD.Client.Ota.QC9.QCResource)rfactory[res_id];

                    // The link reuses the relation's related id and takes its display name from
                    // the resolved resource.
                    component.DependenciesUsing.Add(
                        new API.Models.Link(res_id, "RESOURCE", res.Name));
                }
            }
        }
    }
}
