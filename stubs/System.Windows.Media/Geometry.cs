// Stand-in for Silverlight: the base of geometries.
namespace System.Windows.Media
{
    public abstract class Geometry : DependencyObject
    {
        public abstract Rect Bounds { get; }
    }
}
