/*
 * Converts between Silverlight cursors and CSS cursor keywords in both directions. ToHtml turns a
 * cursor into a keyword and FromHtml turns a keyword back into a cursor. Both are plain lookups
 * with no shared state, return null for anything outside their tables, and map several keywords
 * onto one cursor.
 */
using System;
using System.Globalization;
using System.Windows.Input;

namespace C1.Silverlight.RichTextBox.Documents
{
    internal static class CursorTranslator
    {
        public static string ToHtml(Cursor cursor)
        {
            // Matching uses the lowercased string form under the invariant culture, so the
            // lowercase case labels below match whatever the current culture is.
            var result = cursor.ToString().ToLower(CultureInfo.InvariantCulture);
            switch (result)
            {
                case "arrow":     return "default";
                case "hand":      return result;
                case "ibeam":     return "text";
                case "sizens":    return "n-resize";
                case "sizewe":    return "w-resize";
                case "stylus":    return "crosshair";
                case "eraser":    return "no-drop";
                case "wait":      return result;
                // Cursors with no entry, such as None, yield null, so callers must handle a
                // missing keyword.
                default:          return null;
            }
        }

        public static Cursor FromHtml(string cursor)
        {
            // Matching is exact and case-sensitive, so "Pointer" or null falls to default and
            // returns null. Because many keywords share one cursor, a round trip can change the
            // keyword: "pointer" becomes Hand, which ToHtml writes back as "hand".
            switch (cursor)
            {
                case "default":     return Cursors.Arrow;
                case "pointer":     return Cursors.Hand;
                case "hand":        return Cursors.Hand;
                case "text":        return Cursors.IBeam;
                case "vertical-text": return Cursors.IBeam;
                case "s-resize":    return Cursors.SizeNS;
                case "n-resize":    return Cursors.SizeNS;
                case "row-resize":  return Cursors.SizeNS;
                case "ne-resize":   return Cursors.SizeNS;
                case "nw-resize":   return Cursors.SizeNS;
                case "w-resize":    return Cursors.SizeWE;
                case "e-resize":    return Cursors.SizeWE;   
                case "col-resize":  return Cursors.SizeWE;
                case "se-resize":   return Cursors.SizeWE;
                case "sw-resize":   return Cursors.SizeWE;
                case "crosshair":   return Cursors.Stylus;
                case "wait":        return Cursors.Wait;
                case "no-drop":        return Cursors.Wait;
                case "not-allowed": return Cursors.Wait;
                case "progress":    return Cursors.Wait;
                default:            return null;
            }
        }
    }
}
