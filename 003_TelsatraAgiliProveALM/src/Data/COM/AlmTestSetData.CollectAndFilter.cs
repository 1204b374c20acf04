/*
 * Reads field values from ALM test lab entities through the OTA COM objects and builds test set
 * filters. Test sets under a folder, optionally down through subfolders, and the chain of folders
 * above a folder are each stored in a caller-owned dictionary keyed by entity ID. Each entry maps
 * every requested field name to its string form.
 */
using Telsatra.AgiliProve.ALM.API.Exceptions;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.Factories;
using Telsatra.Analyzer.Log;
using Mercury.TD.Client.Ota.QC9;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
	public partial class AlmTestSetData : IAlmTestSetData, ISystemEntitySupportLockable
	{
		/// <summary>
		/// Depth 0 reads only this folder's test sets. Depth 1 also reads direct subfolders, which
		/// are called with 0. A negative depth never reaches 0, so every level below is read.
		/// </summary>
		private void CollectChildTestSetValues(Dictionary<string, Dictionary<string, string>> retVal, TestLabFolder baseTestSetFolder, List<string> fieldNames, int depth = 0)
        {
			_logger.Trace("CollectChildTestSetValues::retVal(" + retVal.LogParam() + ")  baseTestSetFolder(" + baseTestSetFolder.LogParam() +
				")  fieldNames(" + fieldNames.LogParam() + ")  depth(" + depth.LogParam() + ")");

			TestSetFactory TestSetFac = (TestSetFactory)baseTestSetFolder.TestSetFactory;
			List otaTs = TestSetFac.NewList("");
			// OTA lists are 1-based, so j runs from 1 through the count captured once in i.
			for (int i = otaTs.Count, j = 1; j <= i; j++)
			{
				TestSet nextTestSet = ((TestSet)otaTs[j]);
				nextTestSet.Refresh();

				var elementValues = new Dictionary<string, string>();
				foreach (string field in fieldNames)
					elementValues.Add(field, _almHelper.GetFieldStringRepresentation(nextTestSet[field]));

				// Dictionary.Add throws if an ID is already in retVal, so the same test set must
				// not be reached twice.
				retVal.Add(nextTestSet.ID.ToString(), elementValues);
			}

			if(depth > 0 || depth < 0) 
            {
				TestLabFolderFactory FolderFactory = (TestLabFolderFactory)baseTestSetFolder.TestLabFolderFactory;
				List otaFolders = FolderFactory.NewList("");
				for (int i = otaFolders.Count, j = 1; j <= i; j++)
				{
					TestLabFolder folder = ((TestLabFolder)otaFolders[j]);
					CollectChildTestSetValues(retVal, folder, fieldNames, depth - 1);
				}
			}
        }

		/// <summary>
		/// Adds the folder, then recurses on its CF_FATHER_ID until that parses to a negative
		/// number. The whole chain ends up in retVal.
		/// </summary>
		private void CollectParentFolderFieldValues(Dictionary<string, Dictionary<string, string>> retVal, TestLabFolderFactory otaTestLabFolderFactor, List<string> fieldNames, int folderId)
		{
			_logger.Trace("CollectParentFolderFieldValues::retVal(" + retVal.LogParam() + ")  otaTestLabFolderFactor(" + otaTestLabFolderFactor.LogParam() +
				")  fieldNames(" + fieldNames.LogParam() + ")  folderId(" + folderId.LogParam() + ")");

			TestLabFolder otaTestLabFolder = ((TestLabFolder)otaTestLabFolderFactor[folderId]);
			otaTestLabFolder.Refresh();

			var elementValues = new Dictionary<string, string>();
            foreach (string field in fieldNames) 
				elementValues.Add(field, _almHelper.GetFieldStringRepresentation(otaTestLabFolder[field]));
			retVal.Add(otaTestLabFolder.ID.ToString(), elementValues);

			// int.Parse throws if the father ID is not an integer string.
			var parentId = int.Parse(otaTestLabFolder["CF_FATHER_ID"].ToString());
            if (parentId >= 0)
            {
				CollectParentFolderFieldValues(retVal, otaTestLabFolderFactor, fieldNames, parentId);
            }
        }

		private IEntityField GetNewEntityField(string name, string value)
        {
			_logger.Trace("GetNewEntityField::name(" + name.LogParam() + ")  value(" + value.LogParam() + ")");

			IEntityField field = entityFieldFactory.GetNew();
			field.Name = name;
			field.Value = value;
			return field;

		}

		/// <summary>
		/// Builds the filter on the connection-wide test set factory. Any failure is rethrown as
		/// AlmFilterException carrying only the message.
		/// </summary>
		private TDFilter GetTDFilter(Dictionary<string, string> FieldValues)
        {
			_logger.Trace("GetTDFilter::FieldValues(" + FieldValues.LogParam() + ")");

			TestSetFactory otaTestSetFactory = (TestSetFactory)_almHelper.otaTDConn.TestSetFactory;
			TDFilter otaTestSetFilter = (TDFilter)otaTestSetFactory.Filter;

			try
			{
				foreach (var key in FieldValues.Keys)
				{
					// Ignore synthetic fields
					if (key.Contains("->"))
						continue;

					otaTestSetFilter[key] = FieldValues[key];
				}

				// Sorts results by cycle ID as the first sort priority.
				otaTestSetFilter.set_Order("CY_CYCLE_ID", 1);

				return otaTestSetFilter;
			}
			catch (Exception ex)
			{
				throw new Telsatra.AgiliProve.ALM.API.Exceptions.AlmFilterException(ex.Message);
			}
        }
    }
}
