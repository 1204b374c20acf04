/*
 * Describes a rule-defined check box and turns it into a WinForms CheckBox for the client dialog.
 * The copy constructor takes every field from an ICheckBoxInput. GetControl then builds the box at
 * the given position and pre-checks it from the shared parameters dictionary. GetLabel yields
 * nothing because the box draws its own caption.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.UIControl;
using Telsatra.Analyzer.Log;

namespace Telsatra.AgiliProve.ALM.Integration.ClientDialog
{
    [AnalyzeLogging]
    public class CheckBoxInput : IDesktopControl, ICheckBoxInput
    {
        public string Label { get; set; }
        public string CheckedValue { get; set;}
        public string UnCheckedValue { get; set;}
        public int Row { get; set; }
        public int Col { get; set; }

        public string SubmitVariable { get; set; }

        public CheckBoxInput()
        {
            _logger.Trace($"<constructor>CheckBoxInput::");
        }

        public CheckBoxInput(ICheckBoxInput cbi)
        {
            _logger.Trace($"<constructor>CheckBoxInput::cbi({cbi.LogParam()})");
            Label = cbi.Label; 
            CheckedValue = cbi.CheckedValue;
            UnCheckedValue = cbi.UnCheckedValue;
            Row = cbi.Row;
            Col = cbi.Col;
            SubmitVariable = cbi.SubmitVariable;
        }

        public Label GetLabel(int left, int width, int nextTop, Dictionary<string, string> parameters)
        {
            _logger.Trace($"GetLabel::left({left.LogParam()})  width({width.LogParam()})  nextTop({nextTop.LogParam()})  parameters({parameters.LogParam()})");
            // No separate label is needed, because GetControl puts Label into the box's own text.
            return null;
        }

        public Control GetControl(int left, int width, int nextTop, Dictionary<string, string> parameters)
        {
            _logger.Trace($"GetControl::left({left.LogParam()})  width({width.LogParam()})  nextTop({nextTop.LogParam()})  parameters({parameters.LogParam()})");
            CheckBox cb = new CheckBox();
            cb.AutoSize = false;
            cb.Text = Label;
            cb.Location = new System.Drawing.Point(left,nextTop);
            // The height is one text line plus 4 px of padding, so a 13 px font gives a 17 px box;
            // AutoSize is off, so this size holds.
            cb.Size = new System.Drawing.Size(width, cb.Font.Height+4);
            cb.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            cb.TabIndex = 0;
            cb.TabStop = true;
            // Tag points back to this descriptor so that code holding only the control can reach
            // its SubmitVariable and values.
            cb.Tag = this;
            // The box starts checked only when the stored value equals CheckedValue exactly
            // (case-sensitive): parameters["Agree"] = "yes" with CheckedValue "yes" checks it,
            // while "Yes" or a missing key leaves it unchecked.
            if (parameters.ContainsKey(SubmitVariable))
            {
                if (parameters[SubmitVariable].Equals(CheckedValue)) cb.Checked = true;
            }

            return cb;
        }

        private static log4net.ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
    }
}
