/*
 * Describes a multi-line text input and builds its WinForms pair: a right-aligned caption from
 * GetLabel and a five-line TextBox from GetControl. The box is pre-filled from the shared
 * parameters dictionary and linked back to this descriptor through its Tag.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.UIControl;
using Telsatra.Analyzer.Log;

namespace Telsatra.AgiliProve.ALM.Integration.ClientDialog
{
    [AnalyzeLogging]
    public class MemoInput: IDesktopControl, IMemoInput
    {
        public string Label { get; set; }
        public string Text { get; set; }
        public int Row { get; set; }
        public int Col { get; set; }

        public string SubmitVariable { get; set; }
        public bool Password { get; set; }

        public MemoInput()
        {
            _logger.Trace($"<constructor>MemoInput::");
        }

        public MemoInput(IMemoInput mi)
        {
            _logger.Trace($"<constructor>MemoInput::mi({mi.LogParam()})");
            Label = mi.Label; 
            Text = mi.Text;
            Row = mi.Row;
            Col = mi.Col;
            SubmitVariable = mi.SubmitVariable;
        }

        public Label GetLabel(int left, int width, int nextTop, Dictionary<string, string> parameters)
        {
            _logger.Trace($"GetLabel::left({left.LogParam()})  width({width.LogParam()})  nextTop({nextTop.LogParam()})  parameters({parameters.LogParam()})");
            Label l = new Label();
            l.AutoSize = false;
            l.Text = Label;
            l.Location = new System.Drawing.Point(left,nextTop);
            l.Size = new System.Drawing.Size(width, l.Font.Height);
            // The caption is right-aligned and one font line tall; AutoSize is off, so it keeps
            // the given width.
            l.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

            return l;
        }

        public Control GetControl(int left, int width, int nextTop, Dictionary<string, string> parameters)
        {
            _logger.Trace($"GetControl::left({left.LogParam()})  width({width.LogParam()})  nextTop({nextTop.LogParam()})  parameters({parameters.LogParam()})");
            TextBox t = new TextBox();
            t.AutoSize = false;
            // A stored value for SubmitVariable takes priority over the default Text:
            // parameters["Notes"] = "done" shows "done" even when Text is "n/a". ContainsKey
            // throws on a null key, so SubmitVariable must be set.
            t.Text = parameters.ContainsKey(SubmitVariable) ? parameters[SubmitVariable] : Text;
            t.Location = new System.Drawing.Point(left, nextTop);
            // The height is five text lines plus 4 px, so a 13 px font gives 69 px.
            t.Size = new System.Drawing.Size(width, t.Font.Height*5+4);
            t.Multiline = true;
            t.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            t.TabIndex = 0;
            t.TabStop = true;
            t.Tag = this;
            // Enter inserts a line break here instead of pressing the form's accept button.
            t.AcceptsReturn = true;
            // Every character is masked with '*' when Password is set.
            if (Password) t.PasswordChar = '*';

            return t;
        }

        private static log4net.ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
    }
}
