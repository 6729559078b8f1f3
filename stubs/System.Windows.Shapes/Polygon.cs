// Stand-in for Silverlight: a closed shape through a list of points.
using System.Windows.Media;

namespace System.Windows.Shapes
{
    public sealed class Polygon : Shape
    {
        public PointCollection Points { get; set; } = new PointCollection();
    }
}
