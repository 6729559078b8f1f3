// Stand-in for Silverlight: a size, compared by value.
namespace System.Windows
{
    public record struct Size(double Width, double Height);
}
