// Stand-in for Silverlight: a grid without row or column definitions (one cell).
namespace System.Windows.Controls
{
    /// <summary>
    /// Every child fills the whole grid; the grid asks for the largest child size.
    /// </summary>
    public class Grid : Panel
    {
        protected override Size MeasureOverride(Size availableSize)
        {
            Size size = new Size();
            foreach (UIElement child in Children)
            {
                child.Measure(availableSize);
                size.Width = Math.Max(size.Width, child.DesiredSize.Width);
                size.Height = Math.Max(size.Height, child.DesiredSize.Height);
            }
            return size;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (UIElement child in Children)
            {
                child.Arrange(new Rect(new Point(), finalSize));
            }
            return finalSize;
        }
    }
}
