/*
 * Reads requirement field values and trace links through the ALM OTA COM API and returns them as
 * plain strings. The two field readers look up a requirement by id through the connection's
 * ReqFactory held by _almHelper, and turn each requested field into a string with the helper's
 * GetFieldStringRepresentation. The versioned reader also walks the requirement's version list to
 * find one version number. The two trace readers do not take an id; they work on the otaReq
 * instance field and return the ids of linked requirements as strings.
 */
using System;
using System.Collections.Generic;
using Mercury.TD.Client.Ota.QC9;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    #region Using directives
    using log4net;
    using Telsatra.Analyzer.Log;

    #endregion

    public partial class AlmReqData : IAlmReqData, ISystemEntitySupportLockable
    {
        #region Public Methods

        /// <summary>
        /// Get Requirement data
        /// </summary>
        /// <param name="reqId">Get Requirment identified by reqId</param>
        /// <param name="fieldNames">Collection of fields for which value needs to be returned</param>
        public Dictionary<string, string> GetReqFields(int reqId, List<string> fieldNames)
        {
            _logger.Trace(string.Concat("GetReqFields::", "reqId(", reqId.LogParam(), ")  fieldNames(", fieldNames.LogParam(), ")"));

            ReqFactory reqFactory = (ReqFactory)_almHelper.otaTDConn.ReqFactory;

            Req req = (Req)reqFactory[reqId];

            // An unknown id is logged as an error and then raised as an ArgumentException naming
            // reqId, so callers never get a partial result.
            if (req == null)
            {
                var ae = new ArgumentException(string.Format("Unable to find req ID <{0}>", reqId), "reqId");
                _logger.Error(ae.Message, ae);
                throw ae;
            }

            // Keys are the requested names as given, so a name repeated in fieldNames makes
            // Dictionary.Add throw an ArgumentException.
            Dictionary<string, string> rtnValue = new Dictionary<string, string>();

            foreach (string fieldName in fieldNames)
            {
                var fieldValue = req[fieldName];

                // A null field value is stored as an empty string, so every requested name always
                // appears in the result.
                if (fieldValue != null)
                {
                    rtnValue.Add(fieldName, _almHelper.GetFieldStringRepresentation(fieldValue));
                }
                else
                {
                    rtnValue.Add(fieldName, "");
                }
            }

            return rtnValue;
        }

        /// <summary>
        /// Get Requirement version data
        /// </summary>
        /// <param name="reqId">Get Requirment identified by reqId</param>
        /// <param name="version">The version to retrieve the data from</param>
        /// <param name="fieldNames">Collection of fields for which value needs to be returned</param>
        public Dictionary<string, string> GetReqFieldsForVersion(int reqId, int version, List<string> fieldNames)
        {
            _logger.Trace(string.Concat("GetReqFieldsForVersion::", "reqId(", reqId.LogParam(), ")  version(", version.LogParam(), ")  fieldNames(", fieldNames.LogParam(), ")"));

            ReqFactory reqFactory = (ReqFactory)_almHelper.otaTDConn.ReqFactory;

            Req req = (Req)reqFactory[reqId];

            if (req == null)
            {
                var ae = new ArgumentException(string.Format("Unable to find req ID <{0}>", reqId), "reqId");
                _logger.Error(ae.Message, ae);
                throw ae;
            }

            // The same requirement object is read through its versioning interface to reach its
            // version control.
            IVersionedEntity ve = (IVersionedEntity)req;
            if (ve == null)
            {
                var ae = new ArgumentException(string.Format("Unable to get VersionedEntity for requirement ID <{0}>", reqId), "reqId");
                _logger.Error(ae.Message, ae);
                throw ae;
            }

            Dictionary<string, string> rtnValue = new Dictionary<string, string>();

            VersionControl vc = (VersionControl)ve.VC;

            List versionList = vc.Versions();

            // Linear search over all versions: the first entry whose VersionNumber equals version
            // fills the result and returns at once.
            foreach (IVersionedEntity variableVersion in versionList)
            {
                if (variableVersion.VersionNumber == version)
                {
                    Req variableAlmReq = (Req)variableVersion;
                    foreach (string fieldName in fieldNames)
                    {
                        var fieldValue = variableAlmReq[fieldName];

                        if (fieldValue != null)
                        {
                            rtnValue.Add(fieldName, _almHelper.GetFieldStringRepresentation(fieldValue));
                        }
                        else
                        {
                            rtnValue.Add(fieldName, "");
                        }
                    }

                    // Returning here stops the search, so later versions with the same number are
                    // never read.
                    return rtnValue;
                }
            }

            // No matching version gives an empty dictionary, not an exception, unlike an unknown
            // reqId.
            return rtnValue;
        }

        /// <summary>
        /// Get Requirement trace from data
        /// </summary>
        public List<string> GetReqTraceFrom()
        {
            _logger.Trace("GetReqTraceFrom::");

            // Index 0 selects the trace factory whose entries are read through FromReq below.
            ReqTraceFactory traceFromReqList = otaReq.ReqTraceFactory[0];

            var sReqTraceFrom = new List<string>();

            // The list is rebuilt from the factory with this filter string on each call, not taken
            // from an earlier list.
            List traceFromReqTrace = traceFromReqList.NewList("[force_refresh]");

            // The list is indexed from 1 through Count inclusive; with Count 3 the loop reads
            // items 1, 2 and 3, and an empty list gives an empty result.
            for (var index = 1; index <= traceFromReqTrace.Count; index++)
            {
                Trace item = (Trace)traceFromReqTrace[index];
                sReqTraceFrom.Add(item.FromReq.Id.ToString());
            }

            return sReqTraceFrom;
        }

        /// <summary>
        /// Get Requirement trace to data
        /// </summary>
        public List<string> GetReqTraceTo()
        {
            _logger.Trace("GetReqTraceTo::");

            // Same steps as GetReqTraceFrom, but index 1 selects the factory whose entries are
            // read through ToReq.
            ReqTraceFactory traceToReqList = otaReq.ReqTraceFactory[1];

            var sReqTraceTo = new List<string>();

            List traceToReqTrace = traceToReqList.NewList("[force_refresh]");

            for (var index = 1; index <= traceToReqTrace.Count; index++)
            {
                Trace item = (Trace)traceToReqTrace[index];
                sReqTraceTo.Add(item.ToReq.Id.ToString());
            }

            return sReqTraceTo;
        }

        #endregion
    }
}
