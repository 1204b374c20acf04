using System.Drawing;

namespace Telsatra.OpenXmlReporting.Properties
{
    /// <summary>
    /// The icons drawn on an attachment's picture, by file type. Each is a plain page outline
    /// (a placeholder); the file's name is written beneath it.
    /// </summary>
    internal static class Resources
    {
        internal static Icon GeneratedFileIcon => Page();
        internal static Icon docx => Page();
        internal static Icon xlsx => Page();
        internal static Icon pptx => Page();
        internal static Icon doc => Page();
        internal static Icon xls => Page();
        internal static Icon vsd => Page();
        internal static Icon xml => Page();
        internal static Icon txt => Page();
        internal static Icon zip => Page();
        internal static Icon pdf => Page();

        private static Icon Page()
        {
            using (Bitmap bmp = new Bitmap(32, 32))
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.FillRectangle(Brushes.White, 6, 2, 20, 28);
                g.DrawRectangle(Pens.Gray, 6, 2, 20, 28);
                return Icon.FromHandle(bmp.GetHicon());
            }
        }
    }
}
