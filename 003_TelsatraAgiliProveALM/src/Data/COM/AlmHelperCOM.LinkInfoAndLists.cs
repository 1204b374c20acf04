/*
 * Copies data from OTA link and customization objects into the program's own link, field and
 * signature entities. FillInLinkInfoFrom fills the source side of a link with the ID, type tag and
 * name of its linked-by entity, picking the entity kind through the matching check methods.
 * TryGetList copies the top-level values of a field's customization list into the field's options.
 * AddDefectLink records each link from a link factory as a defect item on an entity. All three log
 * their arguments before reading any OTA data.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using log4net;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
using Telsatra.AgiliProve.ALM.Data;
using Mercury.TD.Client.Ota.QC9;
using Telsatra.Analyzer.Log;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmHelperCOM : IAlmHelper, IDisposable
    {

        private void FillInLinkInfoFrom(Link otaLink, API.Interfaces.ILink lnk)
        {
            _logger.Trace($"FillInLinkInfoFrom::otaLink({otaLink.LogParam()})  lnk({lnk.LogParam()})");

            // The checks run as separate ifs, not else-if, so when more than one reports true the
            // later block's values overwrite the earlier ones; when none match, the From fields
            // keep whatever they held before.
            if (CheckReqBugLink(otaLink))
            {
                Req otaReq = (Req)otaLink.LinkedByEntity;
                lnk.From_AlmId = otaReq.ID.ToString();
                lnk.From_Type = "REQ";
                lnk.From_Name = otaReq.Name;
            }

            if (CheckTestBugLink(otaLink))
            {
                Test otaTest = (Test)otaLink.LinkedByEntity;
                lnk.From_AlmId = otaTest.ID.ToString();
                lnk.From_Type = "TEST";
                lnk.From_Name = otaTest.Name;
            }

            if (CheckTestSetBugLink(otaLink))
            {
                TestSet otaTestSet = (TestSet)otaLink.LinkedByEntity;
                lnk.From_AlmId = otaTestSet.ID.ToString();
                lnk.From_Type = "TESTSET";
                lnk.From_Name = otaTestSet.Name;
            }

            if (CheckRunBugLink(otaLink))
            {
                Run otaRun = (Run)otaLink.LinkedByEntity;
                lnk.From_AlmId = otaRun.ID.ToString();
                lnk.From_Type = "RUN";
                lnk.From_Name = otaRun.Name;
            }

            if (CheckStepBugLink(otaLink))
            {
                Step otaStep = (Step)otaLink.LinkedByEntity;
                lnk.From_AlmId = otaStep.ID.ToString();
                lnk.From_Type = "STEP";
                lnk.From_Name = otaStep.Name;
            }

            if (CheckTestCyclBugLink(otaLink))
            {
                TSTest otaTestInstance = (TSTest)otaLink.LinkedByEntity;
                lnk.From_AlmId = otaTestInstance.ID.ToString();
                lnk.From_Type = "TESTINSTANCE";
                lnk.From_Name = otaTestInstance.Name;
            }

            if (CheckBugBugLink(otaLink))
            {
                Bug otaDefect = (Bug)otaLink.LinkedByEntity;
                lnk.From_AlmId = otaDefect.ID.ToString();
                lnk.From_Type = "DEFECT";
                // Defects take their name from Summary, while every other kind above uses Name.
                lnk.From_Name = otaDefect.Summary;
            }
        }

        private void TryGetList(Customization otaCustomization, CustomizationField otaCustomizationField, Telsatra.AgiliProve.ALM.API.Interfaces.IOtaField field)
        {
            _logger.Trace($"TryGetList::otaCustomization({otaCustomization.LogParam()})  otaCustomizationField({otaCustomizationField.LogParam()})  field({field.LogParam()})");

            // A field without a customization list gets no options added.
            if (otaCustomizationField.List != null)
            {
                var customizationList = (CustomizationList)otaCustomizationField.List;
                var rootNode = (CustomizationListNode)customizationList.RootNode;
                var children = rootNode.Children;
                // OTA collections are indexed from 1, so the loop runs from 1 to Count inclusive;
                // with three children it reads indexes 1, 2 and 3. Only direct children of the
                // root node are read, not deeper levels.
                for (var i = 1; i <= children.Count; i++)
                {
                    var child = (CustomizationListNode)children[i];
                    field.Options.Add(child.Name);
                }
            }
        }

        /// <summary>
        /// Being static, this uses only its arguments and the static logger, never instance state.
        /// </summary>
        internal static void AddDefectLink(LinkFactory otaLinkFactory, ISignatureEntity entity)
        {
            _logger.Trace($"AddDefectLink::otaLinkFactory({otaLinkFactory.LogParam()})  entity({entity.LogParam()})");

            var links = otaLinkFactory.NewList("");
            if (links.Count > 0)
            {
                foreach (Link link in links)
                {
                    // Each link's target entity is cast to Bug, and its ID and summary become the
                    // linked item's key and text under the type "Defect".
                    var defect = (Bug)link.TargetEntity;
                    entity.AddLinkedItem("Defect", defect.ID.ToString(), defect.Summary.ToString());
                }
            }
        }
    }
}
