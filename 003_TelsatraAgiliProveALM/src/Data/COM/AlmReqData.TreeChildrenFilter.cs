using log4net;
using Telsatra.AgiliProve.ALM.API.Exceptions;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.Analyzer.Log;
using System.Collections.Generic;
using System;
using Mercury.TD.Client.Ota.QC9;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
	public partial class AlmReqData : IAlmReqData, ISystemEntitySupportLockable
	{
		/// <summary>
		/// Returns the direct children of parentAlmId that match the filter or have a matching
		/// descendant; parentAlmId of null or 0 means the root, and -1 is mapped to 0.
		/// </summary>
		public List<IReqTreeItem> GetReqTreeChildrenFilter(long? parentAlmId, Dictionary<string, string> filter)
		{
            _logger.Trace($"GetReqTreeChildrenFilter::parentAlmId({parentAlmId.LogParam()})  filter({filter.LogParam()})");
			if (_almHelper.otaTDConn == null)
			{
				throw new InvalidOperationException("No TDConnection for Service");
			}
			if (!_almHelper.otaTDConn.Connected)
			{
				throw new InvalidOperationException("Not connected to a project");
			}
			if (parentAlmId == null || parentAlmId == -1)
			{
				parentAlmId = 0;
			}
			List<IReqTreeItem> list = new List<IReqTreeItem> { };
			ReqFactory reqFactory = (ReqFactory)_almHelper.otaTDConn.ReqFactory;
			TestFactory testFactory = (TestFactory)_almHelper.otaTDConn.TestFactory;
			Req req = reqFactory[parentAlmId];
			TDFilter tDFilter = reqFactory.Filter;
			TDFilter tDFilter2 = testFactory.Filter;
			bool flag = false;
			// Keys with "->" are cross filters; only the "REQ-Test" prefix is used, and other
			// prefixed keys are dropped without notice.
			foreach (string key in filter.Keys)
			{
				if (!key.Contains("->"))
				{
					try
					{
						tDFilter[key] = filter[key];
					}
					catch (Exception ex)
					{
						AlmFilterException ex2 = new AlmFilterException(ex.Message);
						throw ex2;
					}
				}
				else
				{
					string textBefore = key.GetTextBefore("->");
					string textAfter = key.GetTextAfter("->");
					string text = filter[key];
					if (textBefore == "REQ-Test")
					{
						flag = true;
						tDFilter2[textAfter] = text;
					}
				}
			}
			// Noted before the loop because RQ_FATHER_NAME in tDFilter is overwritten for each
			// child below.
			bool flag2 = filter.ContainsKey("RQ_FATHER_NAME");
			if (flag)
			{
				tDFilter.SetXFilter("REQ-Test", true, tDFilter2.Text);
			}
			List filteredChildrenList = reqFactory.GetFilteredChildrenList((int)parentAlmId, tDFilter);
			List<int> list2 = new List<int> { };
			foreach (Req item in filteredChildrenList)
			{
				list2.Add(item.ID);
			}
			List childrenList = reqFactory.GetChildrenList((int)parentAlmId);
			// The OTA list is 1-based, so i runs from 1 to Count inclusive.
			for (int i = 1; i <= childrenList.Count; i++)
			{
				Req req2 = (Req)childrenList[i];
				bool flag3 = false;
				if (list2.Contains(req2.ID))
				{
					flag3 = true;
				}
				else
				{
					// A non-matching child is kept only when a matching requirement exists under
					// its path; childless ones are skipped.
					if (req2.Count > 0)
					{
						if (flag2)
						{
							// Combines the caller's own father-name condition with the child's
							// path, e.g. "(A) AND ^Root\Child^".
							tDFilter["RQ_FATHER_NAME"] = "(" + filter["RQ_FATHER_NAME"] + ") AND ^" + req2.Path + "^";
						}
						else
						{
							tDFilter["RQ_FATHER_NAME"] = "^" + req2.Path + "^";
						}
						List list3 = tDFilter.NewList();
						if (list3.Count > 0)
						{
							flag3 = true;
						}
					}
				}
				if (flag3)
				{
					IReqTreeItem reqTreeItem = new ReqTreeItem();
					reqTreeItem.Id = (req2.ID);
					reqTreeItem.ParentId = (int)parentAlmId;
					reqTreeItem.ChildCount = (req2.Count);
					reqTreeItem.Type = req2.TypeId;
					if (_almHelper.IsVersionControlEnabled())
					{
						// Ver stays 0 when the field is null or not an integer.
						object obj = req2["RQ_VC_VERSION_NUMBER"];
						reqTreeItem.Ver = 0;
						if (obj != null)
						{
							int result = 0;
							int.TryParse(obj.ToString(), out result);
							reqTreeItem.Ver = result;
						}
					}
					reqTreeItem.Name = (req2.Name);
					reqTreeItem.Path = (req2.Path);
					reqTreeItem.InternalPath = (req2["RQ_REQ_PATH"].ToString());
					reqTreeItem.Type = req2.TypeId;
					list.Add(reqTreeItem);
				}
			}
			return list;
		}
	}
}
