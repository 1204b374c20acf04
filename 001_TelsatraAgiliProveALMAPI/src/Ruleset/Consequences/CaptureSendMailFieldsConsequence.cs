using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Windows.Forms;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.Ruleset.Consequences;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Consequences
{
    /// <summary>
    /// Keystroke automation against a live dialog, so no coverage is collected for it.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class CaptureSendMailFieldsConsequence : AbstractConsequence
    {
        public const string SHORT_DESC = "Capture Send Main Fields";
        public const string LONG_DESC = @"Capture the 'To:', 'CC:' and 'Subject:' fields in 'Send E-Mail' dialog to Special Values.
(provides ability to Abort if the 'To:' capture fails)
Be sure to count the number of TAB keystrokes needed to move from 'Send' button to 'To' or 'Subj' field.

Use a positive Tab Count to move from 'Send' to 'To' (2 additional tab keystrokes will be used for 'Cc' and 'Subj'
Use a negative Tab Count to move from 'Send' to 'Subj' (2 additional backtab keystrokes will be used for 'Cc' and 'To'

Note: this should only be used on the Integration Client's SendMail.SendMail action";

        private const string PARAM_ToSVName = "toSVName";
        private const string PARAM_CcSVName = "ccSVName";
        private const string PARAM_SubjSVName = "subjSVName";
        private const string PARAM_AbortOnFailure = "abortOnFalse";

        /// <summary>
        /// Enabled for the "ALM" system whatever the entity type; the entity type is ignored.
        /// </summary>
        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            if (system.Equals("ALM"))
            {
                return true;
            }

            return false;
        }

        public CaptureSendMailFieldsConsequence()
        {
            // Each value names the ruleset variable that receives one captured field. Surrounding
            // '#' delimiters are stripped before use.
            RegisterParam(PARAM_ToSVName, "SendMailToSV", "Special Value for To", ParamEditorType.TEXTBOX);
            RegisterParam(PARAM_CcSVName, "SendMailCcSV", "Special Value for Cc", ParamEditorType.TEXTBOX);
            RegisterParam(PARAM_SubjSVName, "SendMailSubjSV", "Special Value for Subj", ParamEditorType.TEXTBOX);
            // Defaults to true, so the step throws when nothing is captured unless a rule turns
            // this off.
            RegisterParam(PARAM_AbortOnFailure, bool.TrueString, "Abort on blank To", ParamEditorType.CHECKBOX);
        }

        public override string ToString()
        {
            return SHORT_DESC;
        }

        /// <summary>
        /// Focus must be on the dialog's 'Send' button when this runs. Fields are reached by
        /// backtab alone, so the tab order sets which field is read.
        /// </summary>
        public override void PreCommit()
        {
            string toIdValue = null;
            string ccIdValue = null;
            string subjValue = null;
            // shift-tab to go backwards from 'Send' button to 'Subj'
            SendKeys.SendWait("+{TAB}");
            doDelay(3);

            SendKeys.SendWait("+{TAB}");
            doDelay(3);

            SendKeys.SendWait("+{TAB}");
            doDelay(3);


            // If Subj was not reached after the three backtabs, up to 10 more backtabs are tried.
            // If all come back empty, this returns without setting any variable and without
            // aborting.
            int maxLoops = 10;
            while (true)
            {
                string tempValue = doCapture();
                if (!string.IsNullOrEmpty(tempValue))
                {
                    subjValue = tempValue;
                    break;
                }
                SendKeys.SendWait("+{TAB}");
                doDelay(3);
                maxLoops--;
                if (maxLoops <= 0)
                {
                    return;
                }
            }

            // Cc sits one backtab before Subj and To one before Cc. A changed tab order would swap
            // the captured values.
            SendKeys.SendWait("+{TAB}");
            doDelay(3);

            ccIdValue = doCapture();

            SendKeys.SendWait("+{TAB}");
            doDelay(3);

            toIdValue = doCapture();


            // no need to capture Subj, it was already done ...
            if (!(toIdValue.Length <= 0 && ccIdValue.Length <= 0) || subjValue.Length > 0)
            {

                // A name written as "#Name#" becomes "Name". Replace drops every '#', including
                // any inside the name.
                string toSVName = RulesetEntity.ParseTokens(GetParamValue(PARAM_ToSVName));
                if (toSVName.StartsWith("#") && toSVName.EndsWith("#"))
                    toSVName = toSVName.Replace("#", "");
                RulesetEntity.RulesetContext.SetVariable(toSVName, toIdValue, RulesetVarType.Local);

                string ccSVName = RulesetEntity.ParseTokens(GetParamValue(PARAM_CcSVName));
                if (ccSVName.StartsWith("#") && ccSVName.EndsWith("#"))
                    ccSVName = ccSVName.Replace("#", "");
                RulesetEntity.RulesetContext.SetVariable(ccSVName, ccIdValue, RulesetVarType.Local);

                string subjectSVName = RulesetEntity.ParseTokens(GetParamValue(PARAM_SubjSVName));
                if (subjectSVName.StartsWith("#") && subjectSVName.EndsWith("#"))
                    subjectSVName = subjectSVName.Replace("#", "");
                RulesetEntity.RulesetContext.SetVariable(subjectSVName, subjValue, RulesetVarType.Local);
            }
            else
            {
                // Only this path can abort the rule. A blank capture on the other path is stored
                // as an empty variable.
                if (GetParamValueBool(PARAM_AbortOnFailure))
                    throw UIActionResponseException.CreateFailedShowMessage("No To: value", "System couldn't find the To: user for the email.", "", "");
            }
        }

        /// <summary>
        /// Reads the focused field's text through the clipboard. It overwrites whatever the user
        /// had copied.
        /// </summary>
        private string doCapture()
        {

            // Cleared first so text left from an earlier copy is not read back as this field's
            // value.
            Clipboard.Clear();
            // END then Shift+HOME selects the field's text from end to start before the copy.
            SendKeys.SendWait("{END}");
            doDelay(5);
            SendKeys.SendWait("+{HOME}");
            doDelay(5);
            SendKeys.SendWait("^C");
            doDelay(5);
            string captureValue = null;

            // Polls up to 100 times with 50 ms sleeps, so about 5 seconds at most. Messages are
            // pumped so the dialog can finish the copy.
            for (int i = 0; i < 100; ++i)
            {
                Application.DoEvents();
                captureValue = Clipboard.GetText();
                if (captureValue != null)
                {
                    break;
                }
                Thread.Sleep(50);
            }

            return captureValue;

        }
        /// <summary>
        /// Each count is a 10 ms sleep plus a message pump, so doDelay(3) is about 30 ms. The pump
        /// lets the target window handle the queued keys.
        /// </summary>
        private void doDelay(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Application.DoEvents();
                Thread.Sleep(10);

            }
        }

        public override void Commit()
        {
            // Not implemented
        }
    }
}
