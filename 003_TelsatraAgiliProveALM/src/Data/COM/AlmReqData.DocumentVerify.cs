/*
 * Checks a requirement tree against one document type from a document configuration, walking each
 * requirement list and then each requirement's children depth-first. Each requirement is checked
 * for its version-control status, its type, its approval status and, optionally, three document
 * fields. Every failing requirement adds a description block to a shared StringBuilder. The
 * overall result is false if anything at any depth fails.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Models.Ruleset;
using Mercury.TD.Client.Ota.QC9;
using System;
using System.Collections.Generic;
using System.Linq;
using Telsatra.Analyzer.Log;

namespace Telsatra.AgiliProve.ALM.Data.COM;

public partial class AlmReqData : IAlmReqData, ISystemEntitySupportLockable
{
    /// <summary>
    /// Returns true only when every requirement in otaReqList and all of its descendants pass.
    /// Error text goes into sbErrMsg, which every recursive call shares.
    /// </summary>
    private bool doVerifyDocument(ReqDocumentConfig docConfig, ReqFactory reqFactory, Mercury.TD.Client.Ota.QC9.List otaReqList, string docTypeField, string docTypeValue, string docIdField, string docIdValue, string docAlmIdField, string docAlmIdValue, string approvalStatusField, bool checkedOut, List<string> approvalStatuses, bool docFields, System.Text.StringBuilder sbErrMsg)
	{
	    _logger.Trace("doVerifyDocument::docConfig(" + docConfig.LogParam() + ")  reqFactory(" + reqFactory.LogParam() + ")  otaReqList(" + otaReqList.LogParam() + ")  docTypeField(" + docTypeField.LogParam() + ")  docTypeValue(" + docTypeValue.LogParam() + ")  docIdField(" + docIdField.LogParam() + ")  docIdValue(" + docIdValue.LogParam() + ")  docAlmIdField(" + docAlmIdField.LogParam() + ")  docAlmIdValue(" + docAlmIdValue.LogParam() + ")  approvalStatusField(" + approvalStatusField.LogParam() + ")  checkedOut(" + checkedOut.LogParam() + ")  approvalStatuses(" + approvalStatuses.LogParam() + ")  docFields(" + docFields.LogParam() + ")  sbErrMsg(" + sbErrMsg.LogParam() + ")");
		bool isValid = true;
		
		// The loop runs from 1 to Count inclusive, so the list is indexed as one-based.
		for ( int i=1 ; i<=otaReqList.Count ; i++ )
		{
			// The flag is inverted: true means no problem has been found yet, and any failed check
			// sets it to false.
			var foundedInvalid = true;
			var sbReqDesc = new System.Text.StringBuilder();
			
			var requirement = (Req)otaReqList[i];
			requirement.Refresh();
			
			sbReqDesc.AppendLine(string.Format("Requirement: {0} - {1}", requirement.ID.ToString(), requirement.Name));

			// First throws if no configured document type has the name docTypeValue.
			var docType = docConfig.DocTypes.Where(o=>o.DocTypeName.Equals(docTypeValue)).First();
			
			if(IsVersionControl())
			{
			    // A checked-out requirement counts as a failure only when version control is
			    // enabled.
			    var versionStatus = _almHelper.GetFieldStringRepresentation(requirement["RQ_VC_STATUS"]);
				if(versionStatus.Equals("Checked_Out"))
				{
					foundedInvalid = false;
					sbReqDesc.AppendLine("    Requirement was checked Out");
				}
			}
			
			var otaChildReqType = _almHelper.GetFieldStringRepresentation(requirement["RQ_TYPE_ID"]);
			// The requirement's type must be one of the document type's child types.
			if (docType.ChildTypes.Count(x => x.Name.Equals(otaChildReqType)) == 0)
			{
				foundedInvalid = false;
				sbReqDesc.AppendLine("    Invalid Requirement Type");
			}
			
			var approvalStatus = _almHelper.GetFieldStringRepresentation(requirement[approvalStatusField]);
			if (!approvalStatuses.Contains(approvalStatus))
			{
				foundedInvalid = false;
				sbReqDesc.AppendLine(string.Format("    Invalid Approval Status <{0}>", approvalStatus));
			}
			
			// When docFields is set, the three document fields must equal the expected values
			// exactly, using case-sensitive ordinal comparison.
			if (docFields)
			{
				string docTypeValueField = _almHelper.GetFieldStringRepresentation(requirement[docTypeField]);
				if(!docTypeValueField.Equals(docTypeValue))
				{
					foundedInvalid = false;
				    sbReqDesc.AppendLine("    Invalid Doc Type");
				}
				
				string docIdValueField = _almHelper.GetFieldStringRepresentation(requirement[docIdField]);
				if(!docIdValueField.Equals(docIdValue))
				{
					foundedInvalid = false;
				    sbReqDesc.AppendLine("    Invalid Doc Id");
				}
				
				string docAlmIdValueField = _almHelper.GetFieldStringRepresentation(requirement[docAlmIdField]);
				if(!docAlmIdValueField.Equals(docAlmIdValue))
				{
					foundedInvalid = false;
				    sbReqDesc.AppendLine("    Invalid Doc Alm Id");
				}
			}
			
			// A requirement with a wrong type and a bad status adds its header line and two
			// indented lines.
			if(!foundedInvalid)
			{
	            sbErrMsg.AppendLine(sbReqDesc.ToString());
				isValid = false;
			}

			// Children are always checked, even under a failing parent, so all descendants get
			// reported.
			var otaChildReqList = reqFactory.GetChildrenList(requirement.ID);
			var childValid = doVerifyDocument(docConfig, reqFactory, otaChildReqList, docTypeField, docTypeValue, docIdField, docIdValue, docAlmIdField, docAlmIdValue, approvalStatusField, checkedOut, approvalStatuses, docFields, sbErrMsg);
			isValid = isValid && childValid;
		}
		
		return isValid;
	}

}
