// Stand-in for Silverlight: a rectangle, as used for clips.
namespace System.Windows.Media
{
    public sealed class RectangleGeometry : Geometry
    {
        public Rect Rect { get; set; }

        public override Rect Bounds
        {
            get { return Rect; }
        }
    }
}
