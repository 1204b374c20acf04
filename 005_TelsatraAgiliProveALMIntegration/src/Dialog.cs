/*
 * Turns a rule-defined dialog into a desktop form and runs it. The second constructor wraps each
 * rule control in its matching desktop control and keeps the caller's parameters dictionary. Show
 * builds a DialogUI from these wrappers and displays it modally. It then writes the entered values
 * and the result value back into that same dictionary and returns the submit or cancel action name
 * for the caller to act on.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.UIControl;
using Telsatra.Analyzer.Log;

namespace Telsatra.AgiliProve.ALM.Integration.ClientDialog
{
    [AnalyzeLogging]
    public class Dialog : IDialog
    {
        public string Title { get; set; }
        public string ResultVariable { get; set; }

        public string SubmitText { get; set; }
        public string SubmitValue { get; set; }

        public string CancelText { get; set; }
        public string CancelValue { get; set; }

        public string SubmitAction { get; set; }
        public string CancelAction { get; set; }

        public List<IControl> Controls { get; set; }

        public string ErrorMessage { get; set; }
        public string ErrorDetails { get; set; }

        /// <summary>
        /// The copying constructor replaces this with the caller's dictionary, so values written by
        /// Show are visible to the caller.
        /// </summary>
        public Dictionary<String, String> parameters = new Dictionary<String, String>();
        public List<IDesktopControl> uicontrols = new List<IDesktopControl>();

        public Dialog()
        {
            _logger.Trace($"<constructor>Dialog::");
            Title = "Default Dialog";
            SubmitText = "OK";
            Controls = new List<IControl>();
        }

        public Dialog(IDialog dlg, Dictionary<String,String> parameters)
        {
            _logger.Trace($"<constructor>Dialog::dlg({dlg.LogParam()})  parameters({parameters.LogParam()})");
            Title = dlg.Title;
            ResultVariable = dlg.ResultVariable;
            SubmitText = dlg.SubmitText;
            SubmitValue = dlg.SubmitValue;
            SubmitAction = dlg.SubmitAction;
            CancelText = dlg.CancelText;
            CancelValue = dlg.CancelValue;
            CancelAction = dlg.CancelAction;

            // The control list is shared with the source dialog by reference, not copied.
            Controls = dlg.Controls;
            foreach (IControl c in dlg.Controls)
            {
                // The checks are independent ifs, so a control implementing several of these
                // interfaces gets one wrapper for each. Wrappers keep the order of dlg.Controls,
                // which is the order they are added to the form.
                if (c is ITextInput)
                {
                    uicontrols.Add(new TextInput((ITextInput)c));
                }

                if (c is IMemoInput)
                {
                    uicontrols.Add(new MemoInput((IMemoInput)c));
                }

                if (c is ICheckBoxInput)
                {
                    uicontrols.Add(new CheckBoxInput((ICheckBoxInput)c));
                }

                if (c is ILabelText)
                {
                    uicontrols.Add(new LabelText((ILabelText)c));
                }

                if (c is ISelectionGroupInput)
                {
                    uicontrols.Add(new SelectionGroupInput((ISelectionGroupInput)c, parameters));
                }

                if (c is IDropDownInput)
                {
                    uicontrols.Add(new DropDownInput((IDropDownInput)c));
                }

                if (c is ILabelHtml)
                {
                    uicontrols.Add(new LabelHtml((ILabelHtml)c));
                }
            }

            this.parameters = parameters;
        }

        public string Show()
        {
            _logger.Trace($"Show::");
            DialogUI dui = new DialogUI();
            dui.Text = Title;
            dui.SetAcceptText(SubmitText);
            dui.SetCancelText(CancelText);
            dui.SetErrorText(ErrorMessage, ErrorDetails);
            foreach (IDesktopControl c in uicontrols)
            {
                dui.AddControl(c, parameters);
            }
            // This is called after the loop, once every control is on the form.
            dui.AdjustHeight();

            DialogResult dr = dui.Show();

            // Only OK counts as submit; Cancel, closing the window or any other result takes the
            // cancel path and reads no control values back.
            if (dr == DialogResult.OK)
            {
                dui.GetParameters(parameters);

                if (!String.IsNullOrEmpty(ResultVariable))
                {
                    // Written after GetParameters, so it wins if a control uses the same variable
                    // name: ResultVariable "Answer" with SubmitValue "yes" leaves
                    // parameters["Answer"] = "yes".
                    parameters[ResultVariable] = SubmitValue;
                }

                return SubmitAction;
            }
            else
            {
                if (!String.IsNullOrEmpty(ResultVariable))
                {
                    parameters[ResultVariable] = CancelValue;
                }

                return CancelAction;
            }
        }

        private static log4net.ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
    }
}
