// Stand-in for Silverlight: a straight line between two points.
namespace System.Windows.Shapes
{
    public sealed class Line : Shape
    {
        public double X1 { get; set; }
        public double Y1 { get; set; }
        public double X2 { get; set; }
        public double Y2 { get; set; }
    }
}
