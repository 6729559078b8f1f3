using System.Windows;

namespace C1.Silverlight.RichTextBox
{
    internal static class Extensions
    {
        /// <summary>
        /// Modifies a <see cref="Thickness"/> so that all of its constituent values are positive. 
        /// </summary>
        internal static Thickness MakePositive(this Thickness thickness)
        {
               // Each negative side becomes 0; for example (-2, 3, -1, 0) gives (0, 3, 0, 0).
               return new Thickness(
                    System.Math.Max(thickness.Left, 0),
                    System.Math.Max(thickness.Top, 0),
                    System.Math.Max(thickness.Right, 0),
                    System.Math.Max(thickness.Bottom, 0));
        }
    }
}
