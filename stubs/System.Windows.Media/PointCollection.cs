// Stand-in for Silverlight: a list of points.
using System.Collections.ObjectModel;

namespace System.Windows.Media
{
    public sealed class PointCollection : Collection<Point>
    {
    }
}
