/*
 * Reads and writes a test plan's named field values by routing each field name, according to its
 * prefix, to one of five field collections. The actual lookup or update is then handed to
 * AlmIntegrationHelper. Get and set accept the same five prefixes, and any other name is logged at
 * error level and rejected with an ArgumentException.
 */
using log4net;
using static Telsatra.Analyzer.Log.Log4NetExtensions;
using System;

namespace Telsatra.AgiliProve.ALM.Integration.Service
{
	public partial class EntTestPlan : Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service.IEntTestPlan,Telsatra.AgiliProve.ALM.API.Interfaces.IVirtualFieldSupport
	{

		/// <summary>
		/// Prefix matching is case-sensitive, so "ts_Name" reaches the exception; a "TSC_" name
		/// never enters the "TS_" branch because its third character differs.
		/// </summary>
		public string GetFieldValue(string fieldName)
		{
			_logger.Trace("GetFieldValue::fieldName(" + fieldName.LogParam() + ")");
			if (fieldName.StartsWith("TS_"))
			{
				return AlmIntegrationHelper.GetCollectionFieldValue(this.Test_Fields, fieldName, "");
			}
			else if (fieldName.StartsWith("DS_"))
			{
				return AlmIntegrationHelper.GetCollectionFieldValue(this.DesignStep_Fields, fieldName, "");
			}
			else if (fieldName.StartsWith("TSC_"))
			{
				return AlmIntegrationHelper.GetCollectionFieldValue(this.TestConfig_Fields, fieldName, "");
			}
			else if (fieldName.StartsWith("TP_"))
			{
				return AlmIntegrationHelper.GetCollectionFieldValue(this.TestParam_Fields, fieldName, "");
			}
			else if (fieldName.StartsWith("AL_"))
			{
				return AlmIntegrationHelper.GetCollectionFieldValue(this.TestFolder_Fields, fieldName, "");
			}
			else
			{
				// Logging before the throw records the bad name even if a caller catches the
				// exception.
				ArgumentException e = new ArgumentException("Fieldname(" + fieldName + ") is invalid.", "fieldName");
				_logger.Error(e.Message, e);
				throw e;
			}
		}

		/// <summary>
		/// Uses the same prefix-to-collection routing as GetFieldValue and passes fieldValue on
		/// unchanged.
		/// </summary>
		public void SetFieldValue(string fieldName, string fieldValue)
		{
			_logger.Trace("SetFieldValue::fieldName(" + fieldName.LogParam() + ")  fieldValue(" + fieldValue.LogParam() + ")");
			if (fieldName.StartsWith("TS_"))
			{
				AlmIntegrationHelper.SetCollectionFieldValue(this.Test_Fields, fieldName, fieldValue);
			}
			else if (fieldName.StartsWith("DS_"))
			{
				AlmIntegrationHelper.SetCollectionFieldValue(this.DesignStep_Fields, fieldName, fieldValue);
			}
			else if (fieldName.StartsWith("TSC_"))
			{
				AlmIntegrationHelper.SetCollectionFieldValue(this.TestConfig_Fields, fieldName, fieldValue);
			}
			else if (fieldName.StartsWith("TP_"))
			{
				AlmIntegrationHelper.SetCollectionFieldValue(this.TestParam_Fields, fieldName, fieldValue);
			}
			else if (fieldName.StartsWith("AL_"))
			{
				AlmIntegrationHelper.SetCollectionFieldValue(this.TestFolder_Fields, fieldName, fieldValue);
			}
			else
			{
				ArgumentException e = new ArgumentException("Fieldname(" + fieldName + ") is invalid.", "fieldName");
				_logger.Error(e.Message, e);
				throw e;
			}
		}

        
    }//End Service Class

}
