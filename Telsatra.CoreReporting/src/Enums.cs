namespace Telsatra.CoreReporting.Interfaces
{
    // One member per concept. The names are those of the DocumentFormat.OpenXml value enums
    // (HighlightColorValues, JustificationValues, TabStopValues, TableVerticalAlignmentValues,
    // BorderValues), because the OpenXml writer converts them by name with Enum.Parse.

    public enum HighlightColorValues { None, Black, Blue, Cyan, Green, Magenta, Red, Yellow, White, DarkBlue, DarkCyan, DarkGreen, DarkMagenta, DarkRed, DarkYellow, DarkGray, LightGray }

    /// <summary>Paragraph alignment; Both is justified.</summary>
    public enum enumJustificationValues { Left, Center, Right, Both }

    public enum enumTabStopValues { Left, Center, Right, Decimal }

    public enum enumTableVerticalAlignmentValues { Top, Center, Bottom }

    /// <summary>None is also the "not set" value of a row border.</summary>
    public enum BorderType
    {
        None, Single, Thick, Double, Dotted, Dashed, DotDash, DotDotDash, Triple,
        ThinThickSmallGap, ThickThinSmallGap, ThinThickThinSmallGap, ThinThickMediumGap, ThickThinMediumGap,
        ThinThickThinMediumGap, ThinThickLargeGap, ThickThinLargeGap, ThinThickThinLargeGap,
        Wave, DoubleWave, DashSmallGap, DashDotStroked
    }

    public enum BorderWhich { top, bottom, left, right, vertical }
}
