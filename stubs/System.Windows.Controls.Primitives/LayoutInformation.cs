// Stand-in for Silverlight: layout details of an element.
using System.Windows.Media;

namespace System.Windows.Controls.Primitives
{
    public static class LayoutInformation
    {
        /// <summary>
        /// Panels here never clip their children, so there is no layout clip.
        /// </summary>
        public static Geometry GetLayoutClip(FrameworkElement element)
        {
            return null;
        }
    }
}
