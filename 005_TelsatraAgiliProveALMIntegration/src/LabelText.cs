/*
 * Wraps a fixed line of text from the rule definition as a WinForms Label for the dialog, copying
 * the text and position in the constructor.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.UIControl;
using Telsatra.Analyzer.Log;

namespace Telsatra.AgiliProve.ALM.Integration.ClientDialog
{
    [AnalyzeLogging]
    public class LabelText : IDesktopControl, ILabelText
    {
        public string Text { get; set; }
        public int Row { get; set; }
        public int Col { get; set; }

        public LabelText()
        {
            _logger.Trace($"<constructor>LabelText::");
        }

        public LabelText(ILabelText lt)
        {
            _logger.Trace($"<constructor>LabelText::lt({lt.LogParam()})");
            Text = lt.Text;
            Row = lt.Row;
            Col = lt.Col;
        }

        public Label GetLabel(int left, int width, int nextTop, Dictionary<string, string> parameters)
        {
            _logger.Trace($"GetLabel::left({left.LogParam()})  width({width.LogParam()})  nextTop({nextTop.LogParam()})  parameters({parameters.LogParam()})");
            // Returns null because the text itself is the control, with no caption beside it.
            return null;
        }

        public Control GetControl(int left, int width, int nextTop, Dictionary<string, string> parameters)
        {
            _logger.Trace($"GetControl::left({left.LogParam()})  width({width.LogParam()})  nextTop({nextTop.LogParam()})  parameters({parameters.LogParam()})");
            Label l = new Label();
            l.AutoSize = false;
            l.Text = Text;
            l.Location = new System.Drawing.Point(left, nextTop);
            // The height is one font line and AutoSize is off, so the label never grows to fit
            // longer text.
            l.Size = new System.Drawing.Size(width, l.Font.Height);
            l.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            // No Anchor or Tag is set, so the label keeps its width when the form is resized and
            // is not linked back to this descriptor.
            return l;
        }

        private static log4net.ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
    }
}
