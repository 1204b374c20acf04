/*
 * Fills in a link record from an ALM defect link. It describes the entity the link comes from with
 * an ID, a type tag and a display name. Each Check*BugLink predicate is tested in turn as an
 * independent if, not else-if. If several match, the last matching block's values win. If none
 * match, lnk is left unchanged.
 */
using System;
using System.Windows.Forms;
using Mercury.TD.Client.Ota.QC9;
using Microsoft.CSharp;
using Telsatra.AgiliProve.ALM.API;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.Data.COM;
using Telsatra.AgiliProve.ALM.Data.Properties;
using Telsatra.Analyzer.Log;

using otaEntities = Mercury.TD.Client.Ota.QC9;
#pragma warning disable 1591

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    /// <summary>
    /// Provides methods to interact with HP ALM via COM.
    /// </summary>
    public partial class AlmHelperCOM : IAlmHelper, IDisposable
    {
        #region Bug Section
        
        internal void FillInLinkInfoForDefect(Link otaLink, API.Interfaces.ILink lnk)
        {
            _logger.Trace("FillInLinkInfoForDefect::otaLink(" + Telsatra.Analyzer.Log.Log4NetExtensions.LogParam(otaLink) + ")  lnk(" + Telsatra.Analyzer.Log.Log4NetExtensions.LogParam(lnk) + ")");
            // The cast below assumes LinkedByEntity is a Req whenever CheckReqBugLink returns
            // true; if it is not, the cast throws InvalidCastException. The same pattern holds for
            // each block.
            if (CheckReqBugLink(otaLink))
            {
                otaEntities.Req otaReq = (otaEntities.Req)otaLink.LinkedByEntity;
                lnk.AlmId = otaReq.ID.ToString();
                lnk.Type = "REQ";
                lnk.Name = otaReq.Name;
            }

            if (CheckTestBugLink(otaLink))
            {
                otaEntities.Test otaReq = (otaEntities.Test)otaLink.LinkedByEntity;
                lnk.AlmId = otaReq.ID.ToString();
                lnk.Type = "TEST";
                lnk.Name = otaReq.Name;
            }

            if (CheckTestSetBugLink(otaLink))
            {
                otaEntities.TestSet otaReq = (otaEntities.TestSet)otaLink.LinkedByEntity;
                lnk.AlmId = otaReq.ID.ToString();
                lnk.Type = "TESTSET";
                lnk.Name = otaReq.Name;
            }

            if (CheckRunBugLink(otaLink))
            {
                otaEntities.Run otaReq = (otaEntities.Run)otaLink.LinkedByEntity;
                lnk.AlmId = otaReq.ID.ToString();
                lnk.Type = "RUN";
                lnk.Name = otaReq.Name;
            }

            if (CheckStepBugLink(otaLink))
            {
                // Step links are reported against their parent run: AlmId is the run's ID and Type
                // is RUN. The step shows only in the name, e.g. run "R1" and step 5 "Login" give
                // "Run:R1 :: Step: 5=Login".
                otaEntities.Step otaStep = (otaEntities.Step)otaLink.LinkedByEntity;
                otaEntities.Run otaRun = (otaEntities.Run)otaStep.Run;
                lnk.AlmId = otaRun.ID.ToString();
                lnk.Type = "RUN";
                lnk.Name = string.Format("Run:{0} :: Step: {1}={2}", otaRun.Name, otaStep.ID.ToString(), otaStep.Name);
            }
            if (CheckTestCyclBugLink(otaLink))
            {
                // AlmId takes the test instance's ID, not the test set's, although Type is
                // TESTSET. Set "Smoke" with instance 12 "Login" gives "TestSet:Smoke ::
                // TestInstance: 12=Login".
                Mercury.TD.Client.Ota.QC9.TSTest otaTsTest = (Mercury.TD.Client.Ota.QC9.TSTest)otaLink.LinkedByEntity;
                Mercury.TD.Client.Ota.QC9.TestSet otaTestSet = (Mercury.TD.Client.Ota.QC9.TestSet)otaTsTest.TestSet;
                lnk.AlmId = otaTsTest.ID.ToString();
                lnk.Type = "TESTSET";
                lnk.Name = string.Format("TestSet:{0} :: TestInstance: {1}={2}", otaTestSet.Name, otaTsTest.ID.ToString(), otaTsTest.Name);
            }
            if (CheckBugBugLink(otaLink))
            {
                // Bug-to-bug links use the linked bug's Summary as the display name, since the
                // other blocks read Name.
                otaEntities.Bug otaBug = (otaEntities.Bug)otaLink.LinkedByEntity;
                lnk.AlmId = otaBug.ID.ToString();
                lnk.Type = "BUG";
                lnk.Name = otaBug.Summary;
            }
        }
        #endregion
    }
}
