// Stand-in for Silverlight: the base of bitmaps.
namespace System.Windows.Media.Imaging
{
    public abstract class BitmapSource : ImageSource
    {
    }
}
