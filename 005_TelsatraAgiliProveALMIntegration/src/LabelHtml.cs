/*
 * Places a WebBrowser in the dialog to show HTML taken from the shared parameters, not from this
 * descriptor. The descriptor supplies only the position and the display height.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.UIControl;
using Telsatra.Analyzer.Log;

namespace Telsatra.AgiliProve.ALM.Integration.ClientDialog
{
    [AnalyzeLogging]
    public class LabelHtml : IDesktopControl, ILabelHtml
    {
        public int Row { get; set; }
        public int Col { get; set; }
        public int Height { get; set; }

        public LabelHtml()
        {
            _logger.Trace($"<constructor>LabelHtml::");
        }

        public LabelHtml(ILabelHtml lt)
        {
            _logger.Trace($"<constructor>LabelHtml::lt({lt.LogParam()})");
            Row = lt.Row;
            Col = lt.Col;
            Height = lt.Height;
        }

        public Label GetLabel(int left, int width, int nextTop, Dictionary<string, string> parameters)
        {
            _logger.Trace($"GetLabel::left({left.LogParam()})  width({width.LogParam()})  nextTop({nextTop.LogParam()})  parameters({parameters.LogParam()})");
            // There is nothing to caption; the browser fills the control slot alone.
            return null;
        }

        public Control GetControl(int left, int width, int nextTop, Dictionary<string, string> parameters)
        {
            _logger.Trace($"GetControl::left({left.LogParam()})  width({width.LogParam()})  nextTop({nextTop.LogParam()})  parameters({parameters.LogParam()})");
            WebBrowser l = new WebBrowser();
            // Kept out of the tab order so keyboard focus moves only between the input controls.
            l.TabStop = false;
            l.Location = new System.Drawing.Point(left, nextTop);
            String html_data = "";
            // Content comes only from the "HTML_Data" entry; a missing key and an empty value are
            // treated alike.
            if (parameters.ContainsKey("HTML_Data")) html_data = parameters["HTML_Data"];
            if (!String.IsNullOrEmpty(html_data))
            {
                l.DocumentText = html_data;
                // With content the browser takes the configured Height, so width 400 and Height
                // 200 give 400 by 200. Without content the height is 1 px and the slot takes
                // almost no room.
                l.Size = new System.Drawing.Size(width, Height);
            }
            else
            {
                l.Size = new System.Drawing.Size(width, 1);
            }
            l.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            return l;
        }

        private static log4net.ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
    }
}
