/*
 * Reads run data from an ALM project through the OTA COM client. GetRunEntity checks the
 * connection, calls AlmSetup to bind otaRun, refreshes it, and then builds an IRunEntity from the
 * schema fields, attachments, steps and defect links. GetLinkedDefectFields also reads from otaRun
 * but does not bind it itself, so a run must already be set up. GetRunFields and GetRunCount go
 * straight to the connection's run factory and leave otaRun alone.
 */
using log4net;
using Telsatra.AgiliProve.ALM.API;
using Telsatra.AgiliProve.ALM.API.Exceptions;
using Telsatra.AgiliProve.ALM.API.Helper;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.Analyzer.Log;
using System;
using System.Collections.Generic;
using System.Linq;
using static Telsatra.Analyzer.Log.Log4NetExtensions;

using TDC = Mercury.TD.Client;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmRunData : IAlmRunData, ISystemEntitySupportLockable
    {
		/// <summary>
		/// Builds a map from defect ID to a map of field name to value string, with null field
		/// values stored as "". When includeStepDefects is false, only links whose LinkedByEntity
		/// is the Run itself are kept, so defects linked from a step are skipped.
		/// </summary>
		public Dictionary<string, Dictionary<string, string>> GetLinkedDefectFields(List<string> fieldNames, bool includeStepDefects)
		{
			_logger.Trace("GetLinkedDefectFields::fieldNames("+ LogParam(fieldNames) + ")  includeStepDefects("+ LogParam(includeStepDefects) + ")");

			var returnData = new Dictionary<string, Dictionary<string, string>>();

			var linkFact = (TDC.Ota.QC9.ILinkFactory)otaRun.BugLinkFactory;
			// The collection is reloaded from ALM so that links added since the run was loaded are
			// included.
			TDC.Ota.QC9.List defectLinks = linkFact.NewList("[force_refresh]");                 // Reload the Links from ALM

			// OTA lists are 1-based, so the index runs from 1 up to Count inclusive.
			for (int endex = 1; endex <= defectLinks.Count; endex++)
			{
				TDC.Ota.QC9.Link defectLink = (TDC.Ota.QC9.Link)defectLinks[endex];

				if (!includeStepDefects && !(defectLink.LinkedByEntity is TDC.Ota.QC9.Run))
				{
					continue;
				}

				var defect = (TDC.Ota.QC9.Bug)defectLink.TargetEntity;
				var key = defect.ID.ToString();

				// One defect can be linked from both the run and a step, so a later link to the
				// same ID is ignored rather than making Add throw on a duplicate key.
				if (!returnData.ContainsKey(key))
				{
					var linkedFields = new Dictionary<string, string>();
					foreach (var fieldName in fieldNames)
					{
						// Add throws if fieldNames contains the same name twice.
						linkedFields.Add(fieldName, defect[fieldName]?.ToString() ?? "");
					}

					returnData.Add(key, linkedFields);
				}
			}

			return returnData;
		}

		/// <summary>
		/// With a null filter, all runs are counted. Keys without "-&gt;" set run filter fields
		/// directly. A key such as "RUN-Test-&gt;X" sets field X on a test filter, which is then
		/// applied as a cross filter. Entity names other than "RUN-Test" fall through the switch
		/// and are ignored.
		/// </summary>
		public int GetRunCount(Dictionary<string, string> filterDefinitions = null)
        {
			_logger.Trace("GetRunCount::filterDefinitions(" + LogParam(filterDefinitions) + ")");

			var runFactory = (TDC.Ota.QC9.RunFactory)_almHelper.otaTDConn.RunFactory;
			TDC.Ota.QC9.List otaRunList;

			if (filterDefinitions == null)
				otaRunList = runFactory.NewList("[force_refresh]"); // Reload the List from ALM
			else
			{
				var otaRunFilter = (TDC.Ota.QC9.TDFilter)runFactory.Filter;
				var testFactory = (TDC.Ota.QC9.TestFactory)_almHelper.otaTDConn.TestFactory;
				var otaTestFilter = (TDC.Ota.QC9.TDFilter)testFactory.Filter;

				foreach (KeyValuePair<string, string> entry in filterDefinitions)
				{
					if (!entry.Key.Contains("->"))
					{
						try
						{
							// The filter setter throws on field names or values it rejects. Only
							// the message is carried into AlmFilterException.
							otaRunFilter[entry.Key] = entry.Value;
						}
						catch (Exception ex)
						{
							var e = new AlmFilterException(ex.Message);
							throw e;
						}
					}
					else
					{
						string almEntityName = entry.Key.GetTextBefore("->");
						string almFieldName = entry.Key.GetTextAfter("->");
						string almFilterValue = entry.Value;

						switch (almEntityName)
						{
							case "RUN-Test":
								otaTestFilter[almFieldName] = almFilterValue;
								break;
						}
					}
				}

				// The cross filter is attached only when at least one test field was set, so an
				// empty test filter does not restrict the runs.
				if (otaTestFilter.Fields.Count > 0)
					otaRunFilter.SetXFilter("RUN-Test", true, otaTestFilter.Text);

				otaRunList = otaRunFilter.NewList(); // only from DB, we need the runs not the run defects
			}

			return otaRunList.Count;
		}

		/// <summary>
		/// AlmSetup binds otaRun to almId before the refresh. almId must parse as an int, or
		/// int.Parse throws a FormatException once the refresh has succeeded.
		/// </summary>
		public IRunEntity GetRunEntity(string almId)
        {
			_logger.Trace("GetRunEntity::almId(" + LogParam(almId) + ")");

			if (_almHelper.otaTDConn == null)
                throw new InvalidOperationException("No TDConnection for Service");
            if (!_almHelper.otaTDConn.Connected)
                throw new InvalidOperationException("Not connected to a project");

            AlmSetup(almId, false);

            var schema = GetSchema(Name);

            try
            {
                // Load newly updated Run data
                otaRun.Refresh();
            }
            catch (Exception e)
            {
                throw new AlmEntityNotAvailableException("Req", almId == null ? "" : almId.ToString(), e);
            }

            // results go here
            var _run = runEntityFactory.GetNew();

            _run.Name = otaRun.Name;
            _run.AlmId = int.Parse(almId);
            _run.Fields = new List<IEntityField>();

            foreach (var field in schema)
            {
                // never change the Object x and the string Value!!!
                try
                {
                    // If a schema field cannot be read from the run, the read throws and the outer
                    // catch skips that field, so one missing field does not abort the load.
                    var x = otaRun[field.ALMFldName];     // object
                    var Value = _almHelper.GetFieldStringRepresentation(x, field.ALMType); // string

                    // Empty string representations are left out, so the entity carries only fields
                    // that have content.
                    if (Value.Length > 0)
                    {
                        try
                        {
                            _run.Fields.Add(GetNewEntityField(field.ALMFldName, Value));
                        }
                        catch (Exception exception)
                        {
                            _logger.WarnFormat("Problem adding field to Run: FieldName({0}) Value ({1})", field.ALMFldName, Value);
                            _logger.Warn("Exception", exception);
                        }
                    }
                }
                catch
                {
                    // do nothing, if the field is not avail just ignore it
                    // dummy fields with spaces e.g. RUN.RUN_DESCRIPTION   6e28aa5550de40ec89157d1ae1f134d5.Please check your configuration and contact with your TD administrator.
                }
            }

            // Add Attachments - copied from AlmTestSetData.cs
            var atts = (TDC.Ota.QC9.AttachmentFactory)otaRun.Attachments;
            TDC.Ota.QC9.List attachments = atts.NewList("[force_refresh]");        // Reload the List from ALM
            // Attachments are re-listed with a forced refresh and walked with 1-based indexes,
            // like the other OTA lists.
            for (int aIndex = 1; aIndex <= attachments.Count; aIndex++)
            {
                var attachment = (TDC.Ota.QC9.Attachment)attachments[aIndex];
                IALMAttachment alm_att = new ALMAttachment();
                alm_att.Name = attachment[0];
                alm_att.Size = attachment.FileSizeEx.ToString();
                alm_att.Modified = attachment.LastModified.ToString();
                alm_att.IsImage = ImageHelper.IsImage(alm_att.Name); 

                _run.Attachments.Add(alm_att);
            }

			// Steps are filled in from the same refreshed otaRun after fields and attachments.
			GetRunSteps(_run, otaRun);

			// Add Defect Links
			var linkFac = (TDC.Ota.QC9.LinkFactory)otaRun.BugLinkFactory;
			// Defect links are appended to the run's LinkedDefects list through the helper.
			_almHelper.AddDefectLinks(linkFac, _run.LinkedDefects);

			// The whole entity is serialized only when debug logging is on, because serialization
			// is costly.
			if (_logger.IsDebugEnabled)
            {
                _logger.DebugFormat("Success :: Return\n{0}",
                    Newtonsoft.Json.JsonConvert.SerializeObject(_run));
            }

            return _run;
        }

		/// <summary>
		/// Reads the run by numeric ID from the factory without AlmSetup. Null values become "",
		/// and Add throws if fieldNames repeats a name.
		/// </summary>
		public Dictionary<string, string> GetRunFields(int runId, List<string> fieldNames)
		{
			_logger.Trace("GetRunFields::runId(" + LogParam(runId) + ")  fieldNames(" + LogParam(fieldNames) + ")");

			var runFactory = (TDC.Ota.QC9.RunFactory)_almHelper.otaTDConn.RunFactory;
			var tdRun = (TDC.Ota.QC9.Run)runFactory[runId];

			// A missing run is logged and reported as an ArgumentException naming runId.
			if (tdRun == null)
			{
				ArgumentException ae = new ArgumentException($"Unable to find run ID <{runId}>", nameof(runId));
				_logger.Error(ae.Message, ae);
				throw ae;
			}

			var returnData = new Dictionary<string, string>();
			foreach (var fieldName in fieldNames)
			{
				var x = tdRun[fieldName];
				if (x != null)
				{
					returnData.Add(fieldName, _almHelper.GetFieldStringRepresentation(x));
				}
				else
				{
					returnData.Add(fieldName, "");
				}
			}

			return returnData;
		}
	}
}
