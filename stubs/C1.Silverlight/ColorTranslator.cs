// Stand-in for the maker's shared library: CSS colours for the HTML filter.
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Media;

namespace C1.Silverlight
{
    public static class ColorTranslator
    {
        static readonly Regex _rxRgb = new Regex(@"^rgb\(\s*(\d{1,3})\s*,\s*(\d{1,3})\s*,\s*(\d{1,3})\s*\)$", RegexOptions.IgnoreCase);

        /// <summary>
        /// "#RRGGBB", or "transparent" for a fully transparent colour.
        /// </summary>
        public static string ToHtml(Color c)
        {
            return c.A == 0 ? "transparent" : string.Format("#{0:X2}{1:X2}{2:X2}", c.R, c.G, c.B);
        }

        /// <summary>
        /// Reads #rgb, #rrggbb, rgb(r,g,b) and the CSS colour names; false for anything else.
        /// </summary>
        public static bool TryParse(string s, out Color c)
        {
            s = s.Trim();
            uint rgb;
            var m = _rxRgb.Match(s);
            if (m.Success)
            {
                rgb = Channel(m, 1) << 16 | Channel(m, 2) << 8 | Channel(m, 3);
            }
            else if (s.StartsWith("#") && (s.Length == 4 || s.Length == 7) &&
                uint.TryParse(s.Substring(1), NumberStyles.HexNumber, null, out rgb))
            {
                // #rgb doubles each digit: #f80 is #ff8800.
                if (s.Length == 4)
                    rgb = (rgb >> 8) * 0x110000 + (rgb >> 4 & 0xF) * 0x1100 + (rgb & 0xF) * 0x11;
            }
            else
            {
                // The CSS colour names are the .NET known colours, "transparent" included.
                var k = System.Drawing.Color.FromName(s.ToLowerInvariant().Replace("grey", "gray"));
                c = Color.FromArgb(k.A, k.R, k.G, k.B);
                return k.IsKnownColor && !k.IsSystemColor;
            }
            c = Color.FromArgb(0xFF, (byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb);
            return true;
        }

        static uint Channel(Match m, int group)
        {
            return (uint)System.Math.Min(255, int.Parse(m.Groups[group].Value));
        }
    }
}
