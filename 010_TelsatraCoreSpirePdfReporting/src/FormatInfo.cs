/*
 * Holds character formatting for a run, defaulting to 12-point, non-bold, black Arial with no
 * highlight; Helpers.SetFormatInfo copies these values onto Spire text ranges.
 */
using System.Drawing;
using Telsatra.CoreReporting.Interfaces; 

namespace Telsatra.CoreSpirePdfReporting
{
    class FormatInfo : IFormatInfo
    {
        public bool Bold { get; set; } = false;
        public Color Color { get; set; } = Color.Black;
        public HighlightColorValues  HighlightColor { get; set; } = HighlightColorValues.None;
        public string Name { get; set; } = "Arial";
        public float Size { get; set; } = 12f;
    }
}
