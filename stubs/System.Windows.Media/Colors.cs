// Stand-in for Silverlight: named colours, with Silverlight's ARGB values.
namespace System.Windows.Media
{
    /// <summary>
    /// Only four of Silverlight's named colours.
    /// </summary>
    public static class Colors
    {
        public static Color Black { get { return Color.FromArgb(0xFF, 0, 0, 0); } }
        public static Color Blue { get { return Color.FromArgb(0xFF, 0, 0, 0xFF); } }
        public static Color Transparent { get { return Color.FromArgb(0, 0xFF, 0xFF, 0xFF); } }
        public static Color White { get { return Color.FromArgb(0xFF, 0xFF, 0xFF, 0xFF); } }
    }
}
