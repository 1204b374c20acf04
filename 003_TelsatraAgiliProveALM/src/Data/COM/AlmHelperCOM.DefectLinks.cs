/*
 * Reads the links held by an OTA link factory and turns each one into an API link model, appending
 * it to a list supplied by the caller. Both methods fetch the factory's link list with a
 * "[force_refresh]" filter and convert each entry. They differ in how each model is filled. Any
 * exception is logged and then rethrown.
 */
using log4net;
using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.Analyzer.Log;
using Mercury.TD.Client.Ota.QC9;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    /// <summary>
    /// Access and CRUD operations on HP Quality Center V11
    /// This class uses HP QC Open Test Access Easy-To-Use(EZ) layer and is Easy MAP of supported ALM operations though out-OF-the-box APIs
    /// </summary>
    public partial class AlmHelperCOM : IAlmHelper, IDisposable
    {
        #region ALM operations
        internal void AddDefectLinks(LinkFactory otaLinkFactory, List<Telsatra.AgiliProve.ALM.API.Interfaces.ILink> LinkedDefects)
        {
            _logger.Trace("AddDefectLinks::otaLinkFactory(" + otaLinkFactory.LogParam() + ")  LinkedDefects(" + LinkedDefects.LogParam() + ")");
            try
            {
                // The caller's list is extended rather than replaced, so links it already holds
                // stay in place.
                Mercury.TD.Client.Ota.QC9.List otaLinkedEntities = otaLinkFactory.NewList("[force_refresh]");
                foreach (Mercury.TD.Client.Ota.QC9.Link otaLink in otaLinkedEntities)
                {
                    // The target entity is cast to Bug. A non-Bug target throws here, and links
                    // added before it stay in the caller's list.
                    Mercury.TD.Client.Ota.QC9.Bug otaLinkedBug = (Mercury.TD.Client.Ota.QC9.Bug)otaLink.TargetEntity;
                    Telsatra.AgiliProve.ALM.API.Interfaces.ILink almlink = new Telsatra.AgiliProve.ALM.API.Models.Link(otaLinkedBug.ID.ToString(), "BUG",otaLinkedBug.Summary);
                    // Adds link details on top of the bug ID, type and summary already set by the
                    // constructor.
                    FillInLinkInfoFrom(otaLink, almlink);
                    LinkedDefects.Add(almlink);
                }
            }
            catch (Exception gex)
            {
                _logger.Error(gex.Message);
                // A bare throw rethrows the original exception with its stack trace intact, after
                // only its message has been logged.
                throw ;
            }
        }
        public void AddLinksToDefect(Mercury.TD.Client.Ota.QC9.Bug otaBug, LinkFactory otaLinkFactory, List<Telsatra.AgiliProve.ALM.API.Interfaces.ILink> LinkedDefects)
        {
            _logger.Trace("AddLinksToDefect::otaBug(" + otaBug.LogParam() + ")  otaLinkFactory(" + otaLinkFactory.LogParam() + ")  LinkedDefects(" + LinkedDefects.LogParam() + ")");
            try
            {
                Mercury.TD.Client.Ota.QC9.List otaLinkedEntities = otaLinkFactory.NewList("[force_refresh]");
                foreach (Mercury.TD.Client.Ota.QC9.Link otaLink in otaLinkedEntities)
                {
                    // Starts from an empty model, so FillInLinkInfoForDefect must set every field
                    // the caller relies on.
                    Telsatra.AgiliProve.ALM.API.Interfaces.ILink almlink = new Telsatra.AgiliProve.ALM.API.Models.Link();
                    this.FillInLinkInfoForDefect(otaLink, almlink);
                    LinkedDefects.Add(almlink);
                }
            }
            catch (Exception gex)
            {
                _logger.Error(gex.Message);
                throw ;
            }

        }
        #endregion

    }
}
