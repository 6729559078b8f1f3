// Stand-in for the maker's shared library: the root of the visual tree.
using System.Windows;
using System.Windows.Media;

namespace C1.Silverlight
{
    public static class PlatformIndependent
    {
        /// <summary>
        /// The topmost visual ancestor of the element, or the root visual when it has no parent.
        /// </summary>
        public static UIElement C1GetRootVisual(DependencyObject element)
        {
            DependencyObject root = element;
            for (DependencyObject parent = VisualTreeHelper.GetParent(root); parent != null; parent = VisualTreeHelper.GetParent(root))
            {
                root = parent;
            }
            return root == element ? Application.Current.RootVisual : root as UIElement;
        }
    }
}
