/*
 * Runs requirement operations on the OTA COM requirement held by this partial class: re-parenting,
 * posting and refreshing, clearing test coverage with an audit note, sending mail, writing fields,
 * and checking or repairing document fields. Field writes go through SetFieldValue, which uses
 * VirtualFieldSupport for new requirements and otaReq otherwise, and RemoveTestCoverage and
 * RepairTopLevel build on it. RepairDocument and VerifyDocument set up the same way: they parse
 * the document configuration, fetch this requirement's children from the ReqFactory and read the
 * type and id fields, then hand off to DoRepair or doVerifyDocument. Outcomes reach the user as
 * RulesetContext post-processing messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Telsatra.AgiliProve.Core.API.Models.Ruleset;
using Telsatra.AgiliProve.Core.API.Models;



using Mercury.TD.Client.Ota.QC9;
using  Telsatra.Analyzer.Log;

using log4net;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.ALM.API.Helper;
using Telsatra.AgiliProve.ALM.API;


namespace Telsatra.AgiliProve.ALM.Data.COM
{
	#region ALM Requirement specific data translation/access functions

	public partial class AlmReqData : IAlmReqData, ISystemEntitySupportLockable
	{
		/// <summary>
		/// Resolves both ids through the connection's ReqFactory indexer, then moves the child
		/// using the parent's numeric ID; the second Move argument is passed unchanged.
		/// </summary>
		public void MoveToParent(string reqId, string parentReqId)
		{
			_logger.Trace($"MoveToParent::reqId({reqId.LogParam()})  parentReqId({parentReqId.LogParam()})");

			ReqFactory factory = (ReqFactory)_almHelper.otaTDConn.ReqFactory;
			Req req = (Req)factory[reqId];
			Req parentReq = (Req)factory[parentReqId];
			int parentID = parentReq.ID;
			req.Move(parentID, -4);
		}

		/// <summary>
		/// A new requirement reports an empty name instead of reading otaReq.
		/// </summary>
		public string Name
		{
			get { return isNewReq ? "" : otaReq.Name; }
		}

		/// <summary>
		/// Only null or "Req" is accepted as the sub-entity type, and anything else throws
		/// ArgumentException. With keepLocked the object is locked again right after the post.
		/// </summary>
		public void Post(string subEntityType = null, bool keepLocked = false)
		{
			_logger.Trace($"Post::subEntityType({subEntityType.LogParam()})  keepLocked({keepLocked.LogParam()})");

			switch (subEntityType)
			{
				case null:
				case "Req":
					otaReq.Post();
					if (keepLocked) otaReq.LockObject();
					break;
				default:
					throw new ArgumentException("Entity Type <" + subEntityType + "> is not valid for Post in AlmReqData");
			}
		}

		/// <summary>
		/// Does nothing when otaReq is null.
		/// </summary>
		public void Refresh()
		{
			_logger.Trace($"Refresh::");
			if (otaReq != null) otaReq.Refresh();
		}

		/// <summary>
		/// Removes every test covering this requirement. When addComment is set, it records the
		/// removals in RQ_DEV_COMMENTS as an HTML block: a header with user and timestamp, one line
		/// per test, then a closing rule. prepend chooses whether the block goes before or after
		/// the existing text. Returns at once when otaReq is null.
		/// </summary>
		public void RemoveTestCoverage(bool addComment, bool prepend)
		{
			_logger.Trace($"RemoveTestCoverage::addComment({addComment.LogParam()})  prepend({prepend.LogParam()})");

			if (otaReq == null) return;
			// The OTA list is indexed from 1, so the loop below runs from 1 through Count
			// inclusive.
			List otaCovList = otaReq.GetCoverList(false);

			StringBuilder sbComment = new StringBuilder();
			if (addComment)
			{
				// The #UserFullName#, #UserId# and #DTTM# tokens are expanded by
				// RulesetContext.ParseTokens before the header lines are added.
				sbComment.AppendLine(RulesetContext.ParseTokens("#UserFullName# (#UserId#) - #DTTM#"));
				sbComment.AppendLine(RulesetContext.ParseTokens("----------------------------------------"));
			}

			for (int i = 1; i <= otaCovList.Count; i++)
			{
				Test otaTest = (Test)otaCovList[i];
				if (addComment)
				{
					sbComment.AppendLine($"Removed Test Coverage : [{otaTest.ID}] - {otaTest.Name}");
				}
				otaReq.RemoveCoverage(otaTest, false);
			}

			if (addComment)
			{
				// The existing comment is read before anything is written, so the new block is
				// merged with it rather than replacing it.
				string oldComments = GetFieldValue("RQ_DEV_COMMENTS");
				sbComment.AppendLine(RulesetContext.ParseTokens("========================================"));
				// AppendLine ends each line with \r\n; turning these into <br /> keeps the line
				// breaks once the text sits inside HTML.
				string strNewComment = sbComment.ToString().Replace("\r\n", "<br />");
				// Existing text counts as HTML only if it starts with <html>, optional whitespace
				// and then <body>, ignoring case; anything else is treated as plain text and
				// wrapped in a new html/body pair.
				bool commentIsHtml = Regex.IsMatch(oldComments, @"^<html>[\r\n\s]*<body>", RegexOptions.IgnoreCase);

				string newComment = "";
				if (prepend)
				{
					if (commentIsHtml)
					{
						// The part of the old comment after <body> goes behind the new block, so
						// the new lines appear first inside the existing body.
						newComment = $"<html><body>{strNewComment}{oldComments.GetTextAfter(@"<body>")}";
					}
					else
					{
						newComment = $"<html><body>{strNewComment}{oldComments}</body></html>";
					}
				}
				else
				{
					if (commentIsHtml)
					{
						// Cutting at the last </body> puts the new block inside the existing body,
						// and the closing tags are then added back.
						newComment = $"{oldComments.GetTextBeforeLast("</body>")}{strNewComment}</body></html>";
					}
					else
					{
						// Plain text is wrapped whole; e.g. old "abc" and new "X<br />" give
						// "<html><body>abcX<br /></body></html>".
						newComment = $"<html><body>{oldComments}{strNewComment}</body></html>";
					}

				}
				SetFieldValue("RQ_DEV_COMMENTS", newComment);
			}
		}

		/// <summary>
		/// Returns false with an "invalid document type" message when the type field's value
		/// matches no DocTypeName in the configuration. Otherwise DoRepair's result picks either
		/// the complete or the partially complete message, and that result is returned.
		/// </summary>
		public bool RepairDocument(string documentConfig, string docTypeField, string docIdField, string docAlmIdField,
			string approvalStatusField, string approvalStatusValidValues, string approvalStatusDefaultValue)
		{
			_logger.Trace($"RepairDocument::documentConfig({documentConfig.LogParam()})  docTypeField({docTypeField.LogParam()})  docIdField({docIdField.LogParam()})  docAlmIdField({docAlmIdField.LogParam()})  approvalStatusField({approvalStatusField.LogParam()})  approvalStatusValidValues({approvalStatusValidValues.LogParam()})  approvalStatusDefaultValue({approvalStatusDefaultValue.LogParam()})");

			ReqFactory otaReqFactory = (ReqFactory)_almHelper.otaTDConn.ReqFactory;
			// int.Parse throws if this requirement's Id is not a numeric string.
			List otaReqList = otaReqFactory.GetChildrenList(int.Parse(this.Id));
			ReqDocumentConfig docConfig = DocumentConfigHelper.DeserializeDocumentConfig(documentConfig);
			string docTypeValue = this.GetFieldValue(docTypeField);
			string docIdValue = this.GetFieldValue(docIdField);
			string docAlmId = this.Id;

			// Type names are matched exactly and case-sensitively, and FirstOrDefault takes the
			// first entry if a name is duplicated.
			ReqDocumentType docType = docConfig.DocTypes.Where(o => o.DocTypeName.Equals(docTypeValue)).FirstOrDefault();
			if (docType == null)
			{
				RulesetContext.AddPostProcessingMessage(new PostProcessMessage("Analysis not attempted due to invalid document type.", "", ""));
				return false;
			}
			// Commas split the list and empty entries are dropped, so "A,,B" gives [A, B]; entries
			// are not trimmed, so "A, B" keeps " B" with its space.
			List<string> approvalStatusValidValueList =
				approvalStatusValidValues.Split(",".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries).ToList();

			bool result = DoRepair(docType, otaReqFactory, otaReqList, docTypeField, docTypeValue, docIdField, docIdValue, docAlmIdField, docAlmId, approvalStatusField, approvalStatusValidValueList, approvalStatusDefaultValue);

			if (result) RulesetContext.AddPostProcessingMessage(new PostProcessMessage("Analysis and Repair Complete", "", ""));
			else RulesetContext.AddPostProcessingMessage(new PostProcessMessage("Analysis and Repair Partially Complete", "", ""));
			return result;
		}

		/// <summary>
		/// Treats this requirement as a top-level node that must not carry document fields. It
		/// resets an approval status found in the invalid list to the default and clears any
		/// non-empty doc type, doc id and doc ALM id. Each fix adds its own message, and the method
		/// returns true.
		/// </summary>
		public bool RepairTopLevel(string documentConfig, string docTypeField, string docIdField, string docAlmIdField,
			string approvalStatusField, string approvalStatusInvalidValues, string approvalStatusDefaultValue)
		{
			_logger.Trace(
				$"RepairTopLevel::documentConfig({documentConfig.LogParam()})  docTypeField({docTypeField.LogParam()})  docIdField({docIdField.LogParam()})  docAlmIdField({docAlmIdField.LogParam()})  approvalStatusField({approvalStatusField.LogParam()})  approvalStatusInvalidValues({approvalStatusInvalidValues.LogParam()})  approvalStatusDefaultValue({approvalStatusDefaultValue.LogParam()})");

			ReqFactory otaReqFactory = (ReqFactory)_almHelper.otaTDConn.ReqFactory;
			List otaReqList = otaReqFactory.GetChildrenList(int.Parse(this.Id));
			ReqDocumentConfig docConfig = DocumentConfigHelper.DeserializeDocumentConfig(documentConfig);

			string docAlmId = this.Id;
			string docTypeValue = this.GetFieldValue(docTypeField);
			string docIdValue = this.GetFieldValue(docIdField);
			string docAlmIdValueValue = this.GetFieldValue(docAlmIdField);
			ReqDocumentType docType = docConfig.DocTypes.Where(o => o.DocTypeName.Equals(docTypeValue)).FirstOrDefault();

			bool checkedOut = false;
			string approvalStatusValue = this.GetFieldValue(approvalStatusField);
			// Matching is exact: with invalid values "Draft,Rejected", a current value of
			// "Rejected" triggers the reset but "rejected" does not.
			string[] approvalStatusInvalidValueList = approvalStatusInvalidValues.Split(",".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);

			bool wasCheckedOut;
			string postProcMsg;
			if (approvalStatusInvalidValueList.Contains(approvalStatusValue))
			{
				// The checkedOut flag means CheckOut runs at most once across the four independent
				// fixes, just before the first change.
				if (!checkedOut)
				{
					this.CheckOut("Fix Requirement", true, out wasCheckedOut);
					checkedOut = true;
				}
				this.SetFieldValue(approvalStatusField, approvalStatusDefaultValue);

				postProcMsg = $"Approval Status was changed from '{approvalStatusValue}' to '{approvalStatusDefaultValue}'";
				RulesetContext.AddPostProcessingMessage(new PostProcessMessage("Invalid Approval Status", postProcMsg, $"Req ID: {docAlmId}"));
			}

			if (!string.IsNullOrEmpty(docTypeValue))
			{
				if (!checkedOut)
				{
					this.CheckOut("Fix Requirement", true, out wasCheckedOut);
					checkedOut = true;
				}
				this.SetFieldValue(docTypeField, "");
				postProcMsg = $"Doc Type was changed from '{docTypeValue}' to ''";
				RulesetContext.AddPostProcessingMessage(new PostProcessMessage("Cleared Doc Type", postProcMsg, $"Req ID: {docAlmId}"));
			}

			if (!string.IsNullOrEmpty(docIdValue))
			{
				if (!checkedOut)
				{
					this.CheckOut("Fix Requirement", true, out wasCheckedOut);
					checkedOut = true;
				}
				this.SetFieldValue(docIdField, "");
				postProcMsg = $"Doc Id was changed from '{docIdValue}' to ''";
				RulesetContext.AddPostProcessingMessage(new PostProcessMessage("Cleared Doc Id", postProcMsg, $"Req ID: {docAlmId}"));
			}

			if (!string.IsNullOrEmpty(docAlmIdValueValue))
			{
				if (!checkedOut)
				{
					this.CheckOut("Fix Requirement", true, out wasCheckedOut);
					checkedOut = true;
				}
				this.SetFieldValue(docAlmIdField, "");
				postProcMsg = $"Doc Alm Id was changed from '{docAlmIdValueValue}' to ''";
				RulesetContext.AddPostProcessingMessage(new PostProcessMessage("Cleared Doc Alm Id", postProcMsg, $"Req ID: {docAlmId}"));
			}

			// A single post saves all changes and keeps the item locked; nothing is posted when no
			// field needed changing.
			if (checkedOut) this.Post("Req", true);

			RulesetContext.AddPostProcessingMessage(new PostProcessMessage("Analysis and Repair Complete", "", ""));
			return true;
		}

		/// <summary>
		/// In queued mode the whole recipient list goes to QueueEmail in one call and maxCount
		/// plays no part. Otherwise recipients are mailed directly in batches of at most maxCount.
		/// Only COMException is caught; other exceptions propagate.
		/// </summary>
		public void SendEmail(string subject, string comment, string toUsers, string ccUsers, string groups, string addAttachments, bool queue, int maxCount)
		{
			_logger.Trace($"SendEmail::subject({subject.LogParam()})  comment({comment.LogParam()})  toUsers({toUsers.LogParam()})  ccUsers({ccUsers.LogParam()})  groups({groups.LogParam()})  addAttachments({addAttachments.LogParam()})  queue({queue.LogParam()})  maxCount({maxCount.LogParam()})");

			Req otaReq = GetOtaReq();
			Customization otaCustom = (Customization)_almHelper._otaTDConn.Customization;
			List<string> otaUsers = _almHelper.GetUserListForEmail(toUsers, groups, queue);

			// This comma-joined form is used only by the queued path.
			string delim = string.Join(",", otaUsers.ToArray());
			
			int cntLeft = otaUsers.Count;
			int userCount = 0;
			StringBuilder userNameList = new StringBuilder();
			string splitter = string.Empty;

			if (queue)
			{
				((IALMSystemSupport)RulesetContext.SystemSupport).QueueEmail(delim, ccUsers, subject, comment, EntityType, Id, Name);
			}
			else
			{
				// Names build up separated by semicolons until the batch reaches maxCount or
				// covers every remaining user. With 5 users and maxCount 2, mails go out for 2, 2,
				// then 1 when userCount equals cntLeft. A maxCount of zero or less sends one mail
				// per user.
				foreach (string user in otaUsers)
				{
					userNameList.Append(splitter + user);
					splitter = ";";
					userCount++;

					if (userCount >= maxCount || userCount == cntLeft)
					{
						try
						{
							bool attach = false;
							bool.TryParse(addAttachments, out attach);

							// Options start at 8 and gain bit 1 when addAttachments parses as
							// true; text that doesn't parse leaves attach false.
							int emailOptions = 8;
							if (attach)
							{
								emailOptions = emailOptions | 1;
							}

							// The counters are updated before Mail is called, so a batch that
							// throws is still counted and the next batch starts empty.
							cntLeft = cntLeft - userCount;
							userCount = 0;
							splitter = string.Empty;

							otaReq.Mail(userNameList.ToString(), ccUsers, emailOptions, subject, comment);
							userNameList.Clear();
							// CC recipients are included only in the first batch that is sent
							// successfully.
							ccUsers = string.Empty;
						}
						catch (System.Runtime.InteropServices.COMException e)
						{
							// A failed batch is dropped, not retried. Codes in the list produce
							// the missing-email-address message, others report the code and text,
							// and the loop goes on with the next users.
							userNameList.Clear();
							int[] badUser = { -2147220457, -2147220455, -2147220094 };
							int errorCode = e.ErrorCode;
							if (badUser.Contains(errorCode))
							{
								RulesetContext.AddPostProcessingMessage(new PostProcessMessage("Error sending email", "The email wasn't sent because the selected user doesn't have an email address configured.", ""));
							}
							else
							{
								RulesetContext.AddPostProcessingMessage(new PostProcessMessage("Error sending email", "Error sending email\n" + "Code: " + e.ErrorCode.ToString() + "\nMessage:" + e.Message, ""));
							}

						}
					}
				}
			}
		}

		/// <summary>
		/// Only names starting with RQ_ are accepted; others throw ArgumentException. A new
		/// requirement stores the value only in VirtualFieldSupport. For an existing one, otaReq
		/// receives it whenever otaReq is non-null, and the virtual store also does when its
		/// RQ_REQ_ID matches otaReq.ID.
		/// </summary>
		public void SetFieldValue(string fieldName, string value)
		{
			_logger.Trace($"SetFieldValue::fieldName({fieldName.LogParam()})  value({value.LogParam()})");
			if (fieldName.StartsWith("RQ_"))
			{
				if (isNewReq)
				{
					VirtualFieldSupport.SetFieldValue(fieldName, value);
				}
				else
				{
					if (otaReq != null)
					{
						// The comparison is done on strings: otaReq.ID 42 matches only the stored
						// value "42".
						if (VirtualFieldSupport != null && otaReq.ID.ToString().Equals(VirtualFieldSupport.GetFieldValue("RQ_REQ_ID")))
						{
							VirtualFieldSupport.SetFieldValue(fieldName, value);
						}
						else
						{
							otaReq[fieldName] = value;
						}
						otaReq[fieldName] = value;
					}
				}
			}
			else
			{
				throw new ArgumentException("SetFieldValue : Invalid field name " + fieldName, "fieldName");
			}
		}

		/// <summary>
		/// Converts the value through the ALM helper using the schema field. It works only for
		/// existing requirements; a new one, or a name without the RQ_ prefix, throws
		/// ArgumentException.
		/// </summary>
		public void SetFieldValue(string fieldName, string value, IALMSchemaField schemaField)
		{
			_logger.Trace($"SetFieldValue::fieldName({fieldName.LogParam()})  value({value.LogParam()})  schemaField({schemaField.LogParam()})");
			if (fieldName.StartsWith("RQ_"))
			{
				if (isNewReq)
				{
					throw new ArgumentException($"GetFieldValue with schema field for {fieldName} is not valid on new item");
				}
				else
				{
					_almHelper.SetFieldStringRepresentation(otaReq, value, schemaField);
				}
			}
			else
			{
				throw new ArgumentException("GetFieldValue : Invalid field name " + fieldName, "fieldName");
			}
		}

		/// <summary>
		/// Sets up the same way as RepairDocument, then delegates to doVerifyDocument, which writes
		/// its findings into sb. errMsg receives whatever sb holds on every normal return, possibly
		/// empty, alongside the boolean result.
		/// </summary>
		public bool VerifyDocument(string documentConfig, string docTypeField, string docIdField, string docAlmIdField, string approvalStatusField,
		bool checkedOut, string approvalStatuses, bool docFields, out string errMsg)
		{
			_logger.Trace($"VerifyDocument::documentConfig({documentConfig.LogParam()})  docTypeField({docTypeField.LogParam()})  docIdField({docIdField.LogParam()})  docAlmIdField({docAlmIdField.LogParam()})  approvalStatusField({approvalStatusField.LogParam()})  checkedOut({checkedOut.LogParam()})  approvalStatuses({approvalStatuses.LogParam()})  docFields({docFields.LogParam()})");

			ReqDocumentConfig docConfig = DocumentConfigHelper.DeserializeDocumentConfig(documentConfig);
			ReqFactory otaReqFactory = (ReqFactory)_almHelper.otaTDConn.ReqFactory;
			List otaReqList = otaReqFactory.GetChildrenList(int.Parse(this.Id));

			string docTypeValue = this.GetFieldValue(docTypeField);
			string docId = this.GetFieldValue(docIdField);
			string docAlmId = this.Id;

			StringBuilder sb = new StringBuilder();
			// Approval statuses are split the same way as in RepairDocument: empty entries are
			// dropped and the rest are not trimmed.
			List<string> approvalValueList = approvalStatuses.Split(",".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries).ToList();

			bool result = doVerifyDocument(docConfig, otaReqFactory, otaReqList, docTypeField, docTypeValue, docIdField,
				docId, docAlmIdField, docAlmId, approvalStatusField, checkedOut, approvalValueList, docFields, sb);

			errMsg = sb.ToString();

			return result;
		}
	}
	#endregion

}
