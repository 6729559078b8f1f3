/*
 * Converts list marker styles to CSS list-style-type keywords, and parses those keywords or HTML
 * ordered-list type letters back into TextMarkerStyle values.
 */
using System;

namespace C1.Silverlight.RichTextBox.Documents
{
    internal static class MarkerStyleTranslator
    {
        public static string ToHtml(TextMarkerStyle markerStyle)
        {
            string htmlMarker = markerStyle.ToString().ToLower();
            // Inserting hyphens puts enum names in CSS form, e.g. LowerRoman gives "lowerroman"
            // and then "lower-roman", while Decimal passes through as "decimal".
            htmlMarker = htmlMarker.Replace("lower", "lower-");
            htmlMarker = htmlMarker.Replace("upper", "upper-");
            return htmlMarker;
        }

        public static bool TryParse(string htmlMarker, out TextMarkerStyle markerStyle)
        {
            // Type letters are case-sensitive, so "a" and "A" must be checked here, before the
            // case-insensitive parse below.
            switch (htmlMarker)
            {
                case "1": markerStyle = TextMarkerStyle.Decimal; return true;
                case "a": markerStyle = TextMarkerStyle.LowerLatin; return true;
                case "A": markerStyle = TextMarkerStyle.UpperLatin; return true;
                case "i": markerStyle = TextMarkerStyle.LowerRoman; return true;
                case "I": markerStyle = TextMarkerStyle.UpperRoman; return true;
            }
            // Removing hyphens and renaming alpha turns "upper-alpha" into "upperlatin", which
            // Enum.Parse matches to UpperLatin ignoring case.
            htmlMarker = htmlMarker.Replace("-", string.Empty);
            htmlMarker = htmlMarker.Replace("alpha", "latin");
            try
            {
                markerStyle = (TextMarkerStyle)Enum.Parse(typeof(TextMarkerStyle), htmlMarker, true);
                return true;
            }
            catch
            {
                // An unrecognised name reports failure and sets the output to None.
                markerStyle = TextMarkerStyle.None;
                return false;
            }
        }
    }
}
