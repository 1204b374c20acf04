/*
 * Describes a single-line text input and builds its WinForms pair: a right-aligned caption from
 * GetLabel and a one-line TextBox from GetControl. The constructor copies every field from an
 * ITextInput, Password included. The box is pre-filled from the shared parameters dictionary and
 * points back to this descriptor through its Tag.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.UIControl;
using Telsatra.Analyzer.Log;

namespace Telsatra.AgiliProve.ALM.Integration.ClientDialog
{
    [AnalyzeLogging]
    public class TextInput: IDesktopControl, ITextInput
    {
        public string Label { get; set; }
        public string Text { get; set; }
        public int Row { get; set; }
        public int Col { get; set; }

        public string SubmitVariable { get; set; }
        public bool Password { get; set; }

        public TextInput()
        {
            _logger.Trace($"<constructor>TextInput::");
        }

        public TextInput(ITextInput ti)
        {
            _logger.Trace($"<constructor>TextInput::ti({ti.LogParam()})");
            _logger.InfoFormat("~constructor");
            Label = ti.Label; 
            Text = ti.Text;
            Row = ti.Row;
            Col = ti.Col;
            SubmitVariable = ti.SubmitVariable;
            Password = ti.Password;
        }

        public Label GetLabel(int left, int width, int nextTop, Dictionary<string, string> parameters)
        {
            _logger.Trace($"GetLabel::left({left.LogParam()})  width({width.LogParam()})  nextTop({nextTop.LogParam()})  parameters({parameters.LogParam()})");
            Label l = new Label();
            l.AutoSize = false;
            l.Text = Label;
            l.Location = new System.Drawing.Point(left,nextTop);
            l.Size = new System.Drawing.Size(width, l.Font.Height);
            l.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

            return l;
        }

        public Control GetControl(int left, int width, int nextTop, Dictionary<string, string> parameters)
        {
            _logger.Trace($"GetControl::left({left.LogParam()})  width({width.LogParam()})  nextTop({nextTop.LogParam()})  parameters({parameters.LogParam()})");
            TextBox t = new TextBox();
            t.AutoSize = false;
            // A stored value for SubmitVariable wins over the default Text: with
            // parameters["User"] = "bob" and Text "guest" the box shows "bob", and without the key
            // it shows "guest". ContainsKey throws on a null key, so SubmitVariable must be set.
            t.Text = parameters.ContainsKey(SubmitVariable) ? parameters[SubmitVariable] : Text;
            t.Location = new System.Drawing.Point(left, nextTop);
            // The height is one text line plus 4 px of padding, so a 13 px font gives 17 px; the
            // Anchor lets the box widen with the form.
            t.Size = new System.Drawing.Size(width, t.Font.Height+4);
            t.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            t.TabIndex = 0;
            t.TabStop = true;
            // Tag links the control back to this descriptor so that code holding only the TextBox
            // can find its SubmitVariable.
            t.Tag = this;
            if (Password) t.PasswordChar = '*';

            return t;
        }

        private static log4net.ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
    }
}
