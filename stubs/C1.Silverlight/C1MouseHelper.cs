// Stand-in for the maker's shared library: mouse gestures that the plug-in does not report
// itself in windowless mode.
using System.Windows;
using System.Windows.Input;

namespace C1.Silverlight
{
    /// <summary>
    /// Raises ContextMenuInvoked when the right button is pressed over the element.
    /// </summary>
    public class C1MouseHelper
    {
        public C1MouseHelper(UIElement element)
        {
            element.MouseRightButtonDown += (s, e) =>
            {
                e.Handled = true;
                if (ContextMenuInvoked != null)
                {
                    ContextMenuInvoked(element, e);
                }
            };
        }

        public event MouseButtonEventHandler ContextMenuInvoked;
    }
}
