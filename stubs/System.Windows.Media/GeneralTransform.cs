// Stand-in for Silverlight: maps points from one element's coordinates to another's.
namespace System.Windows.Media
{
    public abstract class GeneralTransform : DependencyObject
    {
        public abstract Point Transform(Point point);

        public Rect TransformBounds(Rect rect)
        {
            return new Rect(Transform(new Point(rect.Left, rect.Top)), Transform(new Point(rect.Right, rect.Bottom)));
        }
    }
}
