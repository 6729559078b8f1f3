// Stand-in for the maker's shared library: helpers on framework elements.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace C1.Silverlight
{
    public static class FrameworkElementExtensions
    {
        /// <summary>
        /// The visual ancestors, nearest first; empty when there are none.
        /// </summary>
        public static IEnumerable<FrameworkElement> GetAllParents(this FrameworkElement element)
        {
            for (DependencyObject parent = VisualTreeHelper.GetParent(element); parent is FrameworkElement; parent = VisualTreeHelper.GetParent(parent))
            {
                yield return (FrameworkElement)parent;
            }
        }

        /// <summary>
        /// Sets the style's property values on the element.
        /// </summary>
        public static void ApplyStyle(this FrameworkElement element, Style style)
        {
            foreach (Setter setter in style.Setters)
            {
                element.SetValue(setter.Property, setter.Value);
            }
        }
    }
}
