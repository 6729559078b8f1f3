// Stand-in for Silverlight: a translation.
namespace System.Windows.Media
{
    /// <summary>
    /// Lacks Silverlight's Inverse and TryTransform.
    /// </summary>
    public sealed class TranslateTransform : GeneralTransform
    {
        public double X { get; set; }
        public double Y { get; set; }

        public override Point Transform(Point point)
        {
            return new Point(point.X + X, point.Y + Y);
        }
    }
}
