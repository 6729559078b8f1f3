// Stand-in for the maker's shared library: CSS colours for the HTML filter.
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Media;

namespace C1.Silverlight
{
    public static class ColorTranslator
    {
        static readonly Dictionary<string, uint> _names = new Dictionary<string, uint>(System.StringComparer.OrdinalIgnoreCase)
        {
            { "black", 0x000000 }, { "white", 0xFFFFFF }, { "red", 0xFF0000 }, { "green", 0x008000 },
            { "blue", 0x0000FF }, { "yellow", 0xFFFF00 }, { "gray", 0x808080 }, { "grey", 0x808080 },
            { "silver", 0xC0C0C0 }, { "maroon", 0x800000 }, { "purple", 0x800080 }, { "fuchsia", 0xFF00FF },
            { "lime", 0x00FF00 }, { "olive", 0x808000 }, { "navy", 0x000080 }, { "teal", 0x008080 },
            { "aqua", 0x00FFFF }, { "orange", 0xFFA500 }
        };
        static readonly Regex _rxRgb = new Regex(@"^rgb\(\s*(\d{1,3})\s*,\s*(\d{1,3})\s*,\s*(\d{1,3})\s*\)$", RegexOptions.IgnoreCase);

        /// <summary>
        /// "#RRGGBB", or "transparent" for a fully transparent colour.
        /// </summary>
        public static string ToHtml(Color c)
        {
            return c.A == 0 ? "transparent" : string.Format("#{0:X2}{1:X2}{2:X2}", c.R, c.G, c.B);
        }

        /// <summary>
        /// Reads #rgb, #rrggbb, rgb(r,g,b), "transparent" and the named colours; false for anything else.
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
            else if (!_names.TryGetValue(s, out rgb))
            {
                c = Colors.Transparent;
                return string.Equals(s, "transparent", System.StringComparison.OrdinalIgnoreCase);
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
