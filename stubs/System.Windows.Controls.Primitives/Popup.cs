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

        public bool IsOpen
        {
            get { return _isOpen; }
            set
            {
                _isOpen = value;
                if (_child != null)
                {
                    _child.InvalidateMeasure();
                }
            }
        }
    }
}
