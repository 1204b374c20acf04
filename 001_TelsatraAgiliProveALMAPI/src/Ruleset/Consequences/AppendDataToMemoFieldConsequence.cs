/*
 * Adds text before or after the current contents of a memo field and stores the result as HTML,
 * enabled only when the system is "ALM". PreCommit locks the entity when it has an Id. Commit
 * token-parses the text and turns it into an HTML fragment. It then splices the fragment into the
 * existing value, or wraps both in new tags when that value does not start with html and body
 * tags. The whole field is written back with SetFieldValue, and the Prepend parameter defaults to
 * true.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using Telsatra.AgiliProve.Core.Ruleset.Consequences;
using System;
using System.Text.RegularExpressions;
using Telsatra.AgiliProve.Core.API.Enums;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Consequences
{
	/// <summary>
	/// This class is a ruleset cosequence. Appends the value into a MemoType Field.
	/// </summary>
	public class AppendDataToMemoFieldConsequence : AbstractConsequence
	{
		public const String SHORT_DESC = "Append Data to Memo Field";
		public const String LONG_DESC = "Append Data to Memo Field.";
		public const String PARAM_FieldName = "fieldName";
		public const String PARAM_AppendTextValue = "appendTextValue";
		public const String PARAM_Prepend = "prepend";

		public static bool IsModuleEnabled(string system, string rulesetEntityType)
		{
			if(system.Equals("ALM")) {
				return true;
			}

			return false;
		}

		public AppendDataToMemoFieldConsequence()
		{
			RegisterParam(PARAM_FieldName, "", "Field Name", ParamEditorType.FIELDLIST, ParamBlankAction.IgnoreBlank);
			RegisterParam(PARAM_AppendTextValue, "", "Append Text", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
			RegisterParam(PARAM_Prepend, "true", "Prepend", ParamEditorType.CHECKBOX, ParamBlankAction.IgnoreBlank);
		}

		public override string ToString()
		{
			return "Append Data to Memo Field<<" + GetParamValue(PARAM_FieldName) + ">>";
		}

		public override void PreCommit()
		{
			String id = RulesetEntity.SystemEntitySupport.Id;
			// An entity whose Id is null or empty is not locked. Otherwise the entity support must
			// implement ISystemEntitySupportLockable for the cast to work.
			if (id != null && id.Length > 0)
			{
				((ISystemEntitySupportLockable)RulesetEntity.SystemEntitySupport).LockObject();

				string fieldName = GetParamValue(PARAM_FieldName);
			}
		}

		public override void Commit()
		{
			String fieldName = GetParamValue(PARAM_FieldName);
			String existingFieldData = RulesetEntity.GetFieldValue(fieldName);
			bool prepend = GetParamValueBool(PARAM_Prepend);

			string appendText = GetParamValue(PARAM_AppendTextValue);
			String newValue = "";

			appendText = RulesetEntity.ParseTokens(appendText);

			// For example, "<html>\r\n<body>Hi</body></html>" becomes "Hi". The replacement
			// patterns are not anchored, so the tags are removed wherever they occur.
			if (Regex.IsMatch(appendText, @"<html>[\r\n\s]*<body>", RegexOptions.IgnoreCase)) {
				// Text is already in valid HTML format, so strip out just the content
				appendText = Regex.Replace(appendText, @"<html>[\r\n\s]*<body>", "", RegexOptions.IgnoreCase);
				appendText = Regex.Replace(appendText, @"</body>[\r\n\s]*</html>", "", RegexOptions.IgnoreCase);
			} else {
				// Text is not in html format so turn its line breaks into html line breaks
				appendText = appendText.Replace("\r\n", "<br />");
			}


			// Only \r\n pairs in plain text become line breaks, so "a\r\nb" turns into "a<br />b"
			// while a lone \n is left as is. The existing value counts as HTML only when it begins
			// with the tags, because this pattern is anchored at the start.
			bool bFormattedAsHtml = Regex.IsMatch(existingFieldData, @"^<html>[\r\n\s]*<body>", RegexOptions.IgnoreCase);
			string htmlSettings = "";
			if (bFormattedAsHtml) {
				// htmlSettings is whatever sits between the opening tags, such as a newline, and
				// it is reinserted around the body tags when the value is rebuilt.
				htmlSettings = StringExtensions.GetTextBetween(existingFieldData, "<html>", "<body>");
			}

			if (prepend) {
				if (bFormattedAsHtml) {
					newValue = "<html>" + htmlSettings + "<body>" + htmlSettings + appendText + StringExtensions.GetTextAfter(existingFieldData, "<body>");
				} else {
					// Plain existing text is wrapped as it is, with no line-break conversion.
					// "Old" with "New" prepended gives "<html><body>NewOld</body></html>", and
					// appending instead gives "<html><body>OldNew</body></html>"; no separator
					// goes between the parts.
					newValue = "<html><body>" + appendText + existingFieldData + "</body></html>";
				}
			}
			else {
				if (bFormattedAsHtml) {
					newValue = StringExtensions.GetTextBeforeLast(existingFieldData, "</body>") + appendText + htmlSettings + "</body>" + htmlSettings + "</html>";
				} else {
					newValue = "<html><body>" + existingFieldData + appendText + "</body></html>";
				}
			}

			RulesetEntity.SetFieldValue(fieldName, newValue);
		}
	}
}
