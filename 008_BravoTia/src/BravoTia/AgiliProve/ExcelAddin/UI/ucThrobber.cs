/*
 * A spinner control that draws a 135-degree blue arc, which moves round as the timer repeatedly
 * invalidates the control. Each paint draws the arc and moves its start angle on by 10 degrees.
 * The timer is switched off in the designer, and DrawColor swaps the pen.
 */
using Telsatra.Analyzer.Log;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BravoTia.AgiliProve.ExcelAddin.UI
{
    [AnalyzeLogging]
    public partial class ucThrobber : UserControl
    {
        private static log4net.ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

        private int startAngle = 270;
        private int angleDiff = 135;
        private bool designMode = true;
        private System.Drawing.Pen DrawPen = new Pen(Brushes.Blue, 10);
        private System.Drawing.Color PenColor = Color.Blue;

        public ucThrobber()
        {
            _logger.Trace("<constructor>ucThrobber::");
            InitializeComponent();
            // UsageMode is Designtime inside the designer, which keeps the timer from animating
            // there.
            designMode = LicenseManager.UsageMode == LicenseUsageMode.Designtime;

            if (designMode)
            {
                timer1.Enabled = false;
            }
            else
            {
                timer1.Enabled = true;
            }
        }

        public Color DrawColor
        {
            set {
                PenColor = value;
                // The old pen is disposed before it is replaced, so its drawing handle is
                // released.
                DrawPen.Dispose();
                DrawPen = new Pen(PenColor, 10);
                this.Invalidate();
            }
            get { return this.PenColor; }

        }

        private void ucThrobber_Paint(object sender, PaintEventArgs e)
        {
            _logger.Trace("ucThrobber_Paint::sender(" + sender.LogParam() + ")  e(" + e.LogParam() + ")");

            // The arc is inset 10 pixels on each side, hence the width and height minus 20.
            e.Graphics.DrawArc(DrawPen, 10, 10, this.Width - 20, this.Height - 20, startAngle, angleDiff);

            // The angle advances on each paint, so any repaint moves it. From 360 the next value
            // is 370, which wraps to 10.
            startAngle += 10;
            if (startAngle > 360) { startAngle -= 360; }
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            _logger.Trace("timer1_Tick::sender(" + sender.LogParam() + ")  e(" + e.LogParam() + ")");


            this.Invalidate();
        }
    }
}
