/*
 * Reads requirement field values and requirement tree entries through the OTA COM client. Coverage
 * fields are read from each test in the requirement's cover list. Single field values come either
 * from VirtualFieldSupport or from the live otaReq object, depending on isNewReq. Tree children
 * are copied into items from reqTreeItemFactory, which needs _almHelper to hold a connected
 * otaTDConn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.ALM.API;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.Factories;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Mercury.TD.Client.Ota.QC9;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmReqData : IAlmReqData, ISystemEntitySupportLockable
	{
        #region IAlmReqData

        /// <summary>
        /// Maps each covering test's ID, as a string, to a map from each requested field name to
        /// that field's string form; a repeated name in fieldNames makes Dictionary.Add throw
        /// ArgumentException.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> GetTestCoverageFields(List<string> fieldNames)
        {
            _logger.Trace($"GetTestCoverageFields::fieldNames({fieldNames.LogParam()})");
            var returnValue = new Dictionary<string, Dictionary<string, string>>();
            var resultList = otaReq.GetCoverList(false);
            // The COM list is 1-based, so the loop runs from 1 to Count inclusive.
            for (var i = 1; i <= resultList.Count; i++)
            {
                var test = (Test) resultList[i];

                var newDict = new Dictionary<string, string>();
                foreach (var v in fieldNames)
                {
                    var x = _almHelper.GetFieldStringRepresentation(test[v]);
                    newDict.Add(v, x);
                }

                returnValue.Add(test.ID.ToString(), newDict);
            }

            return returnValue;
        }



        public string GetFieldValue(string fieldName)
		{
            _logger.Trace($"GetFieldValue::fieldName({fieldName.LogParam()})");
		    // Only names with the RQ_ prefix are accepted; any other name throws ArgumentException
		    // naming the fieldName parameter.
		    if (fieldName.StartsWith("RQ_"))
		    {
		        // For a new requirement the value is taken from VirtualFieldSupport rather than
		        // from otaReq.
		        if (isNewReq)
		        {
		            return VirtualFieldSupport.GetFieldValue(fieldName);
		        }
		        else
		        {

		            // The two target fields are formatted with their schema entry from
		            // GetSchema("Req") through the overload below; if no entry matches, sq is null
		            // and is passed on unchanged.
		            if (fieldName.Equals("RQ_TARGET_REL") || fieldName.Equals("RQ_TARGET_RCYC"))
		            {

		                List<IALMSchemaField> schemaFields = GetSchema("Req");
		                IALMSchemaField sq = schemaFields.FirstOrDefault(o => o.ALMFldName.Equals(fieldName));
		                return GetFieldValue(fieldName, sq);

		            }
		            else
		            {
		                var obj = otaReq[fieldName];
		                return _almHelper.GetFieldStringRepresentation(obj);
		            }
		        }
		    }
		    else
		    {
		        var e = new ArgumentException($"GetFieldValue : Invalid field name {fieldName}", "fieldName");
                throw e;
		    }
	
		}

        public string GetFieldValue(string fieldName, IALMSchemaField schemaField)
        {
            _logger.Trace($"GetFieldValue::fieldName({fieldName.LogParam()})  schemaField({schemaField.LogParam()})");
            if (fieldName.StartsWith("RQ_"))
            {
                if (isNewReq)
                {
                    // This overload reads only otaReq, so it rejects new requirements instead of
                    // falling back to VirtualFieldSupport.
                    throw new ArgumentException($"GetFieldValue with schema field for {fieldName} is not valid on new item");
                }
                else
                {
                    var obj = otaReq[fieldName];
                    return _almHelper.GetFieldStringRepresentation(obj, schemaField);
                }
            }
            else
            {
                var e = new ArgumentException($"GetFieldValue : Invalid field name {fieldName}", "fieldName");
                throw e;
            }

        }


        /// <summary>
        /// Passing -1 returns a one-element list holding the requirement with ID 0, with ParentId
        /// -1; any other value returns the direct children of that ID, and a null value reaches
        /// parentAlmId.Value and throws InvalidOperationException.
        /// </summary>
        public List<IReqTreeItem> GetReqTreeChildren(long? parentAlmId)
        {
            _logger.Trace($"GetReqTreeChildren::parentAlmId({parentAlmId.LogParam()})");
            // Both checks run before any factory access, so a missing or disconnected connection
            // fails with InvalidOperationException rather than a COM error.
            if (_almHelper.otaTDConn == null)
                throw new InvalidOperationException("No TDConnection for Service");
            if (!_almHelper.otaTDConn.Connected)
                throw new InvalidOperationException("Not connected to a project");
            if (parentAlmId == -1)
            {


                List<IReqTreeItem> _list = new List<IReqTreeItem>();


                var factory = (ReqFactory)_almHelper.otaTDConn.ReqFactory;
                Req otaReq = factory[0];


                var item = reqTreeItemFactory.GetNew();

                item.Id = otaReq.ID;
                item.ParentId = (int)parentAlmId.Value; ;
                item.ChildCount = otaReq.Count;
                item.Type = otaReq.TypeId;


                // The version is read only when version control is enabled; a missing or
                // non-numeric value leaves Ver at 0, so "3" gives 3 and "abc" gives 0.
                if (_almHelper.IsVersionControlEnabled())
                {
                    var ver = otaReq["RQ_VC_VERSION_NUMBER"];
                    item.Ver = 0;
                    if (ver != null)
                    {
                        int v = 0;
                        int.TryParse(ver.ToString(), out v);
                        item.Ver = v;
                    }
                }
                item.Name = otaReq.Name;
                item.Path = otaReq.Path;
                // RQ_REQ_PATH is stored separately from the display Path.
                item.InternalPath = otaReq[$"RQ_REQ_PATH"].ToString();
                item.Type = otaReq.TypeId;

                _list.Add(item);


                return _list;
            }
            else
            {
                List<IReqTreeItem> _list = new List<IReqTreeItem>();


                var factory = (ReqFactory)_almHelper.otaTDConn.ReqFactory;

                // The children list is also 1-based, which is why the loop below starts at 1.
                var lst = factory.GetChildrenList((int)parentAlmId.Value);

                for (int i = 1; i <= lst.Count; i++)
                {
                    Req otaReq = (Req)lst[i];

                    var item = reqTreeItemFactory.GetNew();

                    item.Id = otaReq.ID;
                    // Every child carries the requested parent ID, narrowed from long to int.
                    item.ParentId = (int)parentAlmId.Value;;
                    item.ChildCount = otaReq.Count;
                    item.Type = otaReq.TypeId;


                    if (_almHelper.IsVersionControlEnabled())
                    {
                        var ver = otaReq["RQ_VC_VERSION_NUMBER"];
                        item.Ver = 0;
                        if (ver != null)
                        {
                            int v = 0;
                            int.TryParse(ver.ToString(), out v);
                            item.Ver = v;
                        }
                    }
                    item.Name = otaReq.Name;
                    item.Path = otaReq.Path;
                    item.InternalPath = otaReq[$"RQ_REQ_PATH"].ToString();
                    item.Type = otaReq.TypeId;

                    _list.Add(item);
                }


                return _list;
            }

        }

        #endregion

	}
}
