// Stand-in for Silverlight: shows its child above the page while open.
namespace System.Windows.Controls.Primitives
{
    /// <summary>
    /// The child's Parent is the Popup; while open, layout passes lay the child out as a root.
    /// </summary>
    public sealed class Popup : FrameworkElement
    {
        private UIElement _child;
        private bool _isOpen;

        public UIElement Child
        {
            get { return _child; }
            set
            {
                if (_child is FrameworkElement old)
                {
                    old.LogicalParent = null;
                }
                _child = value;
                if (_child is FrameworkElement child)
                {
                    child.LogicalParent = this;
                    child.InvalidateMeasure();
                }
            }
        }

        /// <summary>
        /// The open popups, in the order they opened (VisualTreeHelper.GetOpenPopups).
        /// </summary>
        internal static readonly System.Collections.Generic.List<Popup> Open = new System.Collections.Generic.List<Popup>();

        public bool IsOpen
        {
            get { return _isOpen; }
            set
            {
                _isOpen = value;
                Open.Remove(this);
                if (value)
                {
                    Open.Add(this);
                }
                if (_child != null)
                {
                    _child.InvalidateMeasure();
                }
            }
        }
    }
}
