// Stand-in for Silverlight: an axis-aligned rectangle, compared by value.
namespace System.Windows
{
    public record struct Rect(double X, double Y, double Width, double Height)
    {
        public Rect(Point location, Size size)
            : this(location.X, location.Y, size.Width, size.Height)
        {
        }

        /// <summary>
        /// The rectangle spanned by two corners, in any order.
        /// </summary>
        public Rect(Point point1, Point point2)
            : this(Math.Min(point1.X, point2.X), Math.Min(point1.Y, point2.Y), Math.Abs(point2.X - point1.X), Math.Abs(point2.Y - point1.Y))
        {
        }

        public double Left { get { return X; } }
        public double Top { get { return Y; } }
        public double Right { get { return X + Width; } }
        public double Bottom { get { return Y + Height; } }
    }
}
