// Stand-in for Silverlight: the base of elements that lay out children.
namespace System.Windows.Controls
{
    public abstract class Panel : FrameworkElement
    {
        protected Panel()
        {
            Children = new UIElementCollection(this);
        }

        public UIElementCollection Children { get; private set; }
        public System.Windows.Media.Brush Background { get; set; }
    }
}
