/*
 * Provides helpers for the requirement data class. One builds an ALM requirement filter from a
 * field-name-to-value dictionary and can narrow it by linked tests. Another wraps a name and value
 * in a new entity field taken from entityFieldFactory. A third returns the version control object
 * of the current requirement. The filter helper takes its requirement and test factories from the
 * OTA connection held by _almHelper.
 */
using log4net;
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.ALM.API.Exceptions;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Extensions;
using Mercury.TD.Client.Ota.QC9;
using System;
using System.Collections.Generic;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmReqData : IAlmReqData, Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset.ISystemEntitySupportLockable
    {
        private static ILog _logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

        private IEntityField GetNewEntityField(string name, string value)
        {
            _logger.Trace($"GetNewEntityField::name({name.LogParam()})  value({value.LogParam()})");
            IEntityField newField = entityFieldFactory.GetNew();
            newField.Name = name;
            newField.Value = value;
            return newField;
        }

        /// <summary>
        /// Build a filter from an Agili-Prove Dictionary of Filter-String-Fields.
        /// Results are ordered by RQ_REQ_PATH, so parents are listed before their children.
        /// </summary>
        /// <param name="FieldValues">Field name and filter value; a name of the form "REQ-Test->FIELD" filters on the linked tests</param>
        private TDFilter GetTDFilter(Dictionary<string, string> FieldValues)
        {
            _logger.Trace($"GetTDFilter::FieldValues({FieldValues.LogParam()})");

            ReqFactory reqFactory = (ReqFactory)_almHelper.otaTDConn.ReqFactory;
            TestFactory testFactory = (TestFactory)_almHelper.otaTDConn.TestFactory;
            TDFilter tFilter = reqFactory.Filter;
            // A separate test filter collects conditions on linked tests. Its text is merged into
            // the requirement filter only at the end.
            TDFilter ttFilter = testFactory.Filter;
            // This is set only when some key has the "REQ-Test" prefix, so an empty test filter is
            // never attached.
            bool includeReqTestLink = false;
            try
            {
                foreach (string fName in FieldValues.Keys)
                {
                    if (!fName.Contains("->"))
                    {
                        tFilter[fName] = FieldValues[fName];
                    }
                    else
                    {
                        // For a key such as "REQ-Test->FIELD", the text before the marker picks
                        // the linked entity and the text after it names the field. Any prefix
                        // other than "REQ-Test" matches no case and is dropped without notice.
                        string linkedEntityType = fName.GetTextBefore("->");
                        string linkedEntityFieldName = fName.GetTextAfter("->");
                        string linkedEntityFinter = FieldValues[fName];
                        switch (linkedEntityType)
                        {
                            case "REQ-Test":
                                includeReqTestLink = true;
                                ttFilter[linkedEntityFieldName] = linkedEntityFinter;
                                break;
                        }
                    }
                }
                tFilter.set_Order("RQ_REQ_PATH", 1);
                if (includeReqTestLink)
                    tFilter.SetXFilter("REQ-Test", true, ttFilter.Text);
                return tFilter;
            }
            catch (Exception ex)
            {
                // Any failure while building the filter is rethrown as AlmFilterException. Only
                // the original message is carried over.
                throw new AlmFilterException(ex.Message);
            }
        }


        private VersionControl GetReqVerCtrl()
        {
            _logger.Trace("GetReqVerCtrl::");
            VersionControl verCtrl = null;
            // Returns null when no requirement is loaded. Otherwise the cast throws
            // InvalidCastException if otaReq does not implement IVersionedEntity.
            if (otaReq != null)
            {
                IVersionedEntity otaReqWithVC = (IVersionedEntity)otaReq;
                verCtrl = otaReqWithVC.VC;
            }
            return verCtrl;
        }

    }
}
