// Stand-in for Silverlight: a panel that places children at their Left and Top.
namespace System.Windows.Controls
{
    /// <summary>
    /// Children get their desired size at (Left, Top); the canvas itself asks for no space.
    /// </summary>
    public class Canvas : Panel
    {
        /// <summary>
        /// ZIndex only stores a value in this stub and changes neither layout nor drawing order,
        /// unlike Silverlight, where a child with a higher ZIndex draws above its siblings.
        /// </summary>
        public static readonly DependencyProperty LeftProperty = DependencyProperty.RegisterAttached("Left", typeof(double), typeof(Canvas), new PropertyMetadata(0.0, OnPositionChanged));
        public static readonly DependencyProperty TopProperty = DependencyProperty.RegisterAttached("Top", typeof(double), typeof(Canvas), new PropertyMetadata(0.0, OnPositionChanged));
        public static readonly DependencyProperty ZIndexProperty = DependencyProperty.RegisterAttached("ZIndex", typeof(int), typeof(Canvas), new PropertyMetadata(0));

        public static void SetZIndex(UIElement element, int value)
        {
            element.SetValue(ZIndexProperty, value);
        }

        private static void OnPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement parent = ((UIElement)d).VisualParent;
            if (parent != null)
            {
                parent.InvalidateArrange();
            }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (UIElement child in Children)
            {
                child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            }
            return new Size();
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (UIElement child in Children)
            {
                child.Arrange(new Rect(new Point((double)child.GetValue(LeftProperty), (double)child.GetValue(TopProperty)), child.DesiredSize));
            }
            return finalSize;
        }
    }
}
