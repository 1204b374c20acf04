/*
 * Fills a component's used-by dependency list from a list of asset relations, turning each
 * relation into a link to the test or resource that owns it. The owner type of each relation picks
 * which connection factory resolves the owner and which link type ("TEST" or "RESOURCE") is
 * recorded.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;


using log4net;
using log4net.Config;

using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.AgiliProve.ALM.API.Exceptions;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.Analyzer.Log;

using Mercury.TD.Client.Ota.QC9;
using Link = Telsatra.AgiliProve.ALM.API.Models.Link;



namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmComponentData: IAlmComponentData, ISystemEntitySupportLockable
    {
        private void AddDependenciesUsedBy(IComponentEntity component, List otaList)
        {
            _logger.Trace("AddDependenciesUsedBy::component(" + component.LogParam() + ")  otaList(" + otaList.LogParam() + ")");
            UserAssetFactory uaf = (UserAssetFactory)_almHelper.otaTDConn.UserAssetFactory;
            // The list is indexed from 1, so the loop runs from 1 to Count inclusive; an empty
            // list adds nothing.
            for (int i = 1; i <= otaList.Count; i++)
            {
                AssetRelation otaRelation = (AssetRelation)otaList[i];
                // Relations whose owner type matches none of the three branches are skipped.
                if (otaRelation["ASR_OWNER_TYPE"].ToString().Equals("USER_ASSETS"))
                {
                    UserAsset uao = (UserAsset)uaf[otaRelation["ASR_OWNER_ID"].ToString()];
                    // Only user assets owned by a test yield a link, carrying that test's id but
                    // the user asset's name.
                    if (uao["UAS_OWNER_TYPE"].ToString().Equals("TEST"))
                    {
                        component.DependenciesUsedBy.Add(new Link(uao["UAS_OWNER_ID"].ToString(), "TEST", uao["UAS_NAME"].ToString()));
                    }
                }
                if (otaRelation["ASR_OWNER_TYPE"].ToString().Equals("RESOURCES"))
                {
                    // int.Parse throws FormatException on a non-numeric id, which stops the
                    // remaining relations from being processed.
                    int owner_id = int.Parse(otaRelation["ASR_OWNER_ID"].ToString());
                    QCResource otaResourceTest = (QCResource)((QCResourceFactory)_almHelper.otaTDConn.QCResourceFactory)[owner_id];

                    component.DependenciesUsedBy.Add(new Link(otaResourceTest.ID.ToString(), "RESOURCE", otaResourceTest.Name));
                }
                if (otaRelation["ASR_OWNER_TYPE"].ToString().Equals("TEST"))
                {
                    int owner_id = int.Parse(otaRelation["ASR_OWNER_ID"].ToString());
                    Test otaResourceTest = (Test)((TestFactory)_almHelper.otaTDConn.TestFactory)[owner_id];

                    component.DependenciesUsedBy.Add(new Link(otaResourceTest.ID.ToString(), "TEST", otaResourceTest.Name));
                }
            }
        }
    }
}
