/*
 * Returns the direct children of a requirement tree node that either match a caller-supplied field
 * filter themselves or have a descendant that matches it. Plain keys set fields on a requirement
 * filter. Keys of the form "REQ-Test->FIELD" build a test filter that is attached to the
 * requirement filter as a cross filter. Children that match directly are collected first; each
 * other child that has children is kept only if a path-restricted query returns results.
 */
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
			// A null or -1 parent is treated as the root node, id 0.
			if (parentAlmId == null || parentAlmId == -1)
			{
				parentAlmId = 0;
			}
			List<IReqTreeItem> treeItems = new List<IReqTreeItem> { };
			ReqFactory reqFactory = (ReqFactory)_almHelper.otaTDConn.ReqFactory;
			TestFactory testFactory = (TestFactory)_almHelper.otaTDConn.TestFactory;
			Req req = reqFactory[parentAlmId];
			TDFilter tDFilter = reqFactory.Filter;
			TDFilter testFilter = testFactory.Filter;
			bool hasTestCrossFilter = false;
			// Keys containing "->" with any prefix other than "REQ-Test" are skipped. Errors from
			// setting a field are rethrown as AlmFilterException, which carries only the original
			// message.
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
						AlmFilterException filterException = new AlmFilterException(ex.Message);
						throw filterException;
					}
				}
				else
				{
					string textBefore = key.GetTextBefore("->");
					string textAfter = key.GetTextAfter("->");
					string text = filter[key];
					if (textBefore == "REQ-Test")
					{
						hasTestCrossFilter = true;
						testFilter[textAfter] = text;
					}
				}
			}
			// This is checked before the loop below, which overwrites RQ_FATHER_NAME on tDFilter
			// for each child. The caller's own value is always read back from filter.
			bool hasFatherNameFilter = filter.ContainsKey("RQ_FATHER_NAME");
			if (hasTestCrossFilter)
			{
				tDFilter.SetXFilter("REQ-Test", true, testFilter.Text);
			}
			List filteredChildrenList = reqFactory.GetFilteredChildrenList((int)parentAlmId, tDFilter);
			List<int> matchingChildIds = new List<int> { };
			foreach (Req item in filteredChildrenList)
			{
				matchingChildIds.Add(item.ID);
			}
			List childrenList = reqFactory.GetChildrenList((int)parentAlmId);
			// The list is read from index 1 through Count inclusive.
			for (int i = 1; i <= childrenList.Count; i++)
			{
				Req childReq = (Req)childrenList[i];
				bool include = false;
				if (matchingChildIds.Contains(childReq.ID))
				{
					include = true;
				}
				else
				{
					// A child with no children of its own can only be included by matching
					// directly.
					if (childReq.Count > 0)
					{
						if (hasFatherNameFilter)
						{
							// For example, a filter value X and child path P give "(X) AND ^P^".
							tDFilter["RQ_FATHER_NAME"] = "(" + filter["RQ_FATHER_NAME"] + ") AND ^" + childReq.Path + "^";
						}
						else
						{
							tDFilter["RQ_FATHER_NAME"] = "^" + childReq.Path + "^";
						}
						// The filter now carries the path condition; if the query returns any
						// item, the child is kept.
						List list3 = tDFilter.NewList();
						if (list3.Count > 0)
						{
							include = true;
						}
					}
				}
				if (include)
				{
					IReqTreeItem reqTreeItem = new ReqTreeItem();
					reqTreeItem.Id = (childReq.ID);
					reqTreeItem.ParentId = (int)parentAlmId;
					reqTreeItem.ChildCount = (childReq.Count);
					reqTreeItem.Type = childReq.TypeId;
					if (_almHelper.IsVersionControlEnabled())
					{
						// The version is read only when version control is on. A missing or
						// non-numeric value leaves Ver at 0.
						object obj = childReq["RQ_VC_VERSION_NUMBER"];
						reqTreeItem.Ver = 0;
						if (obj != null)
						{
							int result = 0;
							int.TryParse(obj.ToString(), out result);
							reqTreeItem.Ver = result;
						}
					}
					reqTreeItem.Name = (childReq.Name);
					reqTreeItem.Path = (childReq.Path);
					reqTreeItem.InternalPath = (childReq["RQ_REQ_PATH"].ToString());
					reqTreeItem.Type = childReq.TypeId;
					treeItems.Add(reqTreeItem);
				}
			}
			return treeItems;
		}
	}
}
