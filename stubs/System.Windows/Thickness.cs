// Stand-in for Silverlight: the four sides of a frame, compared by value.
namespace System.Windows
{
    public record struct Thickness(double Left, double Top, double Right, double Bottom)
    {
        public Thickness(double uniformLength)
            : this(uniformLength, uniformLength, uniformLength, uniformLength)
        {
        }
    }
}
