/*
 * Reads information about the run and step that this AlmRunData currently holds (otaRun and
 * otaStep) through the ALM OTA client. It covers three things: field values of the requirements
 * covered by the run's test, counts of linked defects, and entity IDs. Each method first logs its
 * arguments through _logger. Each method then branches on whether the run or step is set. A
 * missing run makes GetCoveredRequirementFields throw, while the other two methods return -1 or
 * null for a missing entity.
 */
using Mercury.TD.Client.Ota.QC9;
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.Data;
using Telsatra.AgiliProve.ALM.Data.Interfaces;
using System;
using System.Collections.Generic;

namespace Telsatra.AgiliProve.ALM.Data.COM 
{
    public partial class AlmRunData : IAlmRunData, ISystemEntitySupportLockable
    {
        /// <summary>
        /// Get each coverage of the run with the specify fields
        /// </summary>
        /// <param name="fieldNames">list of fields required for the covered requirements</param>
        /// <returns>
        /// Dictionary of Covered Requirements, each Requirement have an attached Dictionary
        /// where the key is the name of the field and the value is the field value 
        /// </returns>
        /// <exception cref="ArgumentException"> There is no currently selected run </exception>
	    public Dictionary<string,Dictionary<string,string>> GetCoveredRequirementFields(List<string> fieldNames)
	    {
		    _logger.Trace($"GetCoveredRequirementFields::fieldNames({Log4NetExtensions.LogParam(fieldNames)})");
			// A run must be selected first, because the test whose coverage is read is found
			// through otaRun.TestId.
			if( otaRun == null )
				throw new ArgumentException("There is not a currently selected test");

            Dictionary<string, Dictionary<string, string>> retDict = new Dictionary<string, Dictionary<string, string>>();
            try
            {
				//per il test associato al run ottengo i requisiti
				TestFactory otaTestFactory = _almHelper.otaTDConn.TestFactory;
                Mercury.TD.Client.Ota.QC9.Test otaTest = otaTestFactory[otaRun.TestId];
                List coverages = otaTest.GetCoverList();
                // The OTA List is indexed from 1, so the loop runs from 1 up to Count inclusive.
                for (int i = 1; i <= coverages.Count; i++)
                {
                    Req r = coverages[i];
                    Dictionary<string, string> reqFields = new Dictionary<string, string>();
                    foreach(var fieldName in fieldNames)
                    {
                        var fldVal = r[fieldName];

                        // Null or empty values become the marker "#NULL#". For example, a blank
                        // field yields "#NULL#", while "High" stays "High".
                        fldVal = string.IsNullOrEmpty(fldVal) ? "#NULL#" : fldVal.ToString();
                        // If fieldNames contains the same name twice, Add throws
                        // ArgumentException.
                        reqFields.Add(fieldName, fldVal);

                    }
                    // Results are keyed by the requirement ID as a string. A requirement ID that
                    // appears twice in the coverage list would make Add throw.
                    retDict.Add(r.ID.ToString(), reqFields);
                }
            }
            catch (Exception) 
			{                
                throw;
            }
            return retDict;
        }

        public int GetDefectCount(string entityType)
        {
			_logger.Trace($"GetDefectCount::entityType({Log4NetExtensions.LogParam(entityType)})");

            // Only "Run" and "Step" are matched, and any other value falls through to -1.
            switch (entityType)
            {
                case "Run":
                    {
						if (otaRun != null)
						{
							ILinkFactory otaRunBugLinkFactory = (ILinkFactory) ((ILinkable)otaRun).BugLinkFactory;
							// The run's defect links are listed with the filter string
							// "[force_refresh]", while the step version passes an empty filter.
							List otaRunBugLinkList = otaRunBugLinkFactory.NewList("[force_refresh]");
							return otaRunBugLinkList.Count;
						}
                        break;
                    }
                case "Step":
                    {
						if (otaStep != null)
						{
							ILinkFactory otaStepBugLinkFactory = (ILinkFactory) ((ILinkable)otaStep).BugLinkFactory;
							List otaStepBugLinkList = otaStepBugLinkFactory.NewList("");
							return otaStepBugLinkList.Count;
						}
                        break;
                    }              
            }
            // -1 signals an unknown entity type or no current run or step. It is not a valid
            // count, so callers must check for it.
            return (-1);
        }

		public string GetEntityId(string subEntityType)
		{
			_logger.Trace($"GetEntityId::subEntityType({Log4NetExtensions.LogParam(subEntityType)})");

			// "Run" returns Id even when no run is set. "Step" returns null when no step is
			// selected, and every other value throws.
			switch (subEntityType)
			{
				case "Run":
				{
					return (this.Id);
				}
				case "Step":
				{
					if (this.otaStep != null)
						return (this.otaStep.ID.ToString());
					break;
				}
				default:
				{
					ArgumentException ex = new ArgumentException("Invalid Entity Type : entType<" + subEntityType + ">",
						"entType");
					throw ex;
				}
			}
			// This line is reached only for "Step" when otaStep is null.
			return null;
		}		
	}
}
