/*
 * Points the class's cached OTA test set and test instance at the requested IDs, and fetches each
 * object through a factory only when the cached one is missing or has another ID. AlmTestSetSetup
 * picks the test set and then its test instance; AlmTSTestSetup switches only the test instance
 * and needs otaTestSet already set.
 */
using System;
using System.Windows.Forms;
using log4net;
using Telsatra.Analyzer.Log;
using static Telsatra.Analyzer.Log.Log4NetExtensions;

using Mercury.TD.Client.Ota.QC9;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
	public partial class AlmTestSetData : IAlmTestSetData, Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset.ISystemEntitySupportLockable
	{
		#region Internal init/fini procedures

		#region Init procedures
		public void AlmTestSetSetup(string testSetId, string tsTestId, bool doRefresh=false)
		{
			_logger.Trace("AlmTestSetSetup::testSetId(" + LogParam(testSetId) + ")" + "  tsTestId(" + LogParam(tsTestId) + ")" + "  doRefresh(" + LogParam(doRefresh) + ")");
			// The test lab folder binding is cleared on every call, whatever IDs are passed.
			otaTestLabFolder = null;
			isNewTestLabFolder = false;

			// A null or empty test set ID marks a new test set and drops both cached objects.
			if(string.IsNullOrEmpty(testSetId))
			{
				isNewTestSet = true;
				otaTestSet = null;
				otaTSTest = null;
			}
			else
			{
				isNewTestSet = false;
				// IDs are compared as strings, so an ID of 5 matches "5" but not "05"; a new set
				// also clears the test instance.
				if(otaTestSet == null || !otaTestSet.ID.ToString().Equals(testSetId))
				{
					Mercury.TD.Client.Ota.QC9.TestSetFactory f = (Mercury.TD.Client.Ota.QC9.TestSetFactory)_almHelper.otaTDConn.TestSetFactory;
					otaTestSet = (Mercury.TD.Client.Ota.QC9.TestSet)f[testSetId];
					otaTSTest = null;
				}
					
				if(doRefresh)
					otaTestSet.Refresh();
					
				if(otaTestSet != null)
				{							
					if(string.IsNullOrEmpty(tsTestId))
					{
						otaTSTest = null;
						isNewTSTest = true;
					}
					else
					{
						// sono sicuro di aprire il test line corretto sul test set corretto.
						isNewTSTest = false;
						if(otaTSTest == null || !otaTSTest.ID.ToString().Equals(tsTestId))
						{
							otaTSTest = otaTestSet.TSTestFactory[tsTestId];
						}
					}
				}
			}
		}

		public void AlmTSTestSetup(string tsTestId, bool doRefresh=false)
		{
			_logger.Trace("AlmTSTestSetup::tsTestId(" + LogParam(tsTestId) + ")" + "  doRefresh(" + LogParam(doRefresh) + ")");
			Mercury.TD.Client.Ota.QC9.TSTestFactory f = (Mercury.TD.Client.Ota.QC9.TSTestFactory)otaTestSet.TSTestFactory;
			if(otaTSTest == null || !otaTSTest.ID.ToString().Equals(tsTestId))
			{
				otaTSTest = f[tsTestId];				
			}
		}
#endregion Init procedures

#endregion Internal init/fini procedures
	}
}
