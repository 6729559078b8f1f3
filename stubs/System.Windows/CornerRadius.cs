// Stand-in for Silverlight: the radii of a rectangle's corners, compared by value.
namespace System.Windows
{
    public record struct CornerRadius(double TopLeft, double TopRight, double BottomRight, double BottomLeft);
}
