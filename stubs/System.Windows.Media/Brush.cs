// Stand-in for Silverlight: the base of brushes.
namespace System.Windows.Media
{
    public abstract class Brush : DependencyObject
    {
    }
}
