// Stand-in for Silverlight: a point, compared by value.
namespace System.Windows
{
    public record struct Point(double X, double Y);
}
