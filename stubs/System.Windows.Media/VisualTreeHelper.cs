// Stand-in for Silverlight: walks the visual tree.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace System.Windows.Media
{
    public static class VisualTreeHelper
    {
        public static DependencyObject GetParent(DependencyObject reference)
        {
            UIElement element = reference as UIElement;
            return element == null ? null : element.VisualParent;
        }

        public static int GetChildrenCount(DependencyObject reference)
        {
            return GetChildren(reference).Count;
        }

        public static DependencyObject GetChild(DependencyObject reference, int childIndex)
        {
            return GetChildren(reference)[childIndex];
        }

        public static System.Collections.Generic.IEnumerable<System.Windows.Controls.Primitives.Popup> GetOpenPopups()
        {
            return System.Windows.Controls.Primitives.Popup.Open.ToList();
        }

        /// <summary>
        /// A panel's children, or a control's template root.
        /// </summary>
        internal static IList<UIElement> GetChildren(DependencyObject reference)
        {
            Control control = reference as Control;
            // Other elements, such as a Border, report no children here, while in Silverlight a
            // Border's Child is its visual child.
            return reference is Panel panel ? panel.Children
                : control != null && control.TemplateRoot != null ? new UIElement[] { control.TemplateRoot } : new UIElement[0];
        }
    }
}
