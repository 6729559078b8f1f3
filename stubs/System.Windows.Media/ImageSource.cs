// Stand-in for Silverlight: the base of image sources.
namespace System.Windows.Media
{
    public abstract class ImageSource : DependencyObject
    {
    }
}
