/*
 * Declares the enumerations for style attribute names and for list markers, text alignment,
 * vertical alignment, text decoration locations and units, visibility and table length units.
 */
namespace C1.Silverlight.RichTextBox.Documents
{
    using System.Windows.Media;

    /// <summary>
    /// Internal set of style attributes named after HTML and CSS style properties; member order
    /// fixes their underlying values.
    /// </summary>
    internal enum HtmlStyleAttribute
    {
        BackgroundColor,
        Color,
        Cursor,
        FontFamily,
        FontSize,
        FontStyle,
        FontWeight,
        TextAlignment,
        TextDecoration,
        VerticalAlign,
        Visibility,
        Padding,
        Margin,
        Border,
        BorderColor,
        MarkerStyle,
        Width,
        Height,
        LineHeight,
        BorderCollapse,
        BorderSpacing,
        ListStyleImage,
        TextIndent
    }

    /// <summary>
    /// List item markers, from bullet shapes to roman, latin and decimal numbering.
    /// </summary>
    public enum TextMarkerStyle
    {
        None,
        Disc,
        Circle,
        Square,
        Box,
        LowerRoman,
        UpperRoman,
        LowerLatin,
        UpperLatin,
        Decimal
    }

    public enum C1TextAlignment
    {
        Center,
        Left,
        Right,
        Justify
    }

    public enum C1VerticalAlignment
    {
        Baseline,
        Top,
        Bottom,
        Middle,
        Super,
        Sub
    }

    public enum C1TextDecorationLocation
    {
        Underline,
        OverLine,
        Strikethrough,
        Baseline,
        Line
    }

    /// <summary>
    /// Specifies C1TextDecorations UnitTypes.
    /// </summary>
    public enum C1TextDecorationUnit
    {
        Pixel,
        Font,
        Line
    }

    public enum C1Visibility
    {
        Visible,
        Hidden,
        Collapsed
    }

    /// <summary>
    /// Units for a table length: automatic, pixels or percent.
    /// </summary>
    public enum C1TableUnitType
    {
        Auto,
        Pixel,
        Percent
    }
}
