// Stand-in for Silverlight: delivers the host's keyboard, text and mouse input to elements.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;

namespace System.Windows.Input
{
    /// <summary>
    /// Keys and text go to the focused element (or the root visual), mouse input to the element
    /// holding the capture or else the topmost element under the pointer. Routed events bubble up
    /// the visual parents until one is handled.
    /// </summary>
    internal static class InputManager
    {
        internal static UIElement Focused;
        internal static UIElement Captured;
        private static List<UIElement> _underPointer = new List<UIElement>();

        /// <summary>
        /// Any element takes the focus here, with none of Silverlight's checks that it is an
        /// enabled, visible control with IsTabStop set.
        /// </summary>
        internal static void Focus(UIElement element)
        {
            if (element == Focused)
            {
                return;
            }
            UIElement old = Focused;
            Focused = element;
            if (old != null)
            {
                Bubble(old, new RoutedEventArgs { OriginalSource = old }, (c, e) => c.OnLostFocus(e));
            }
            Bubble(element, new RoutedEventArgs { OriginalSource = element }, (c, e) => c.OnGotFocus(e));
        }

        internal static void KeyDown(Key key)
        {
            UIElement target = Focused ?? Application.Current.RootVisual;
            Bubble(target, new KeyEventArgs(key) { OriginalSource = target }, (c, e) => c.OnKeyDown(e), e => e.Handled);
        }

        internal static void TextInput(string text)
        {
            if (Focused is TextBox textBox)
            {
                textBox.Type(text);
            }
        }

        internal static void Mouse(Point position, Action<UIElement, MouseButtonEventArgs> raise)
        {
            UIElement root = Application.Current.RootVisual;
            UIElement hit = HitTest(root, position);
            List<UIElement> under = new List<UIElement>();
            for (UIElement e = hit; e != null; e = e.VisualParent)
            {
                under.Add(e);
            }
            // Only MouseLeave is raised; elements the pointer comes over get no MouseEnter, which
            // Silverlight raises.
            foreach (Control left in _underPointer.Except(under).OfType<Control>())
            {
                left.OnMouseLeave(new MouseEventArgs(position) { OriginalSource = left });
            }
            _underPointer = under;
            UIElement target = Captured ?? hit;
            MouseButtonEventArgs args = new MouseButtonEventArgs(position) { OriginalSource = target };
            for (UIElement e = target; e != null && !args.Handled; e = e.VisualParent)
            {
                raise(e, args);
            }
        }

        private static void Bubble<T>(UIElement target, T args, Action<Control, T> raise, Func<T, bool> handled = null)
        {
            for (UIElement e = target; e != null && (handled == null || !handled(args)); e = e.VisualParent)
            {
                if (e is Control control)
                {
                    raise(control, args);
                }
            }
        }

        /// <summary>
        /// The deepest visible element whose arranged bounds hold the point, the last child first.
        /// </summary>
        private static UIElement HitTest(UIElement element, Point point)
        {
            // A panel with no Background is hit over its empty area too, unlike Silverlight, where
            // only rendered content takes the pointer.
            if (element == null || element.Visibility == Visibility.Collapsed || !element.IsHitTestVisible
                || point.X < 0 || point.Y < 0 || point.X > element.RenderSize.Width || point.Y > element.RenderSize.Height)
            {
                return null;
            }
            foreach (UIElement child in VisualTreeHelper.GetChildren(element).Reverse())
            {
                UIElement hit = HitTest(child, new Point(point.X - child.VisualOffset.X, point.Y - child.VisualOffset.Y));
                if (hit != null)
                {
                    return hit;
                }
            }
            return element;
        }
    }
}
