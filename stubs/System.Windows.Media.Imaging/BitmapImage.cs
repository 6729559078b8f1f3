// Stand-in for Silverlight: a bitmap named by its address; nothing is downloaded.
namespace System.Windows.Media.Imaging
{
    public sealed class BitmapImage : BitmapSource
    {
        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }

        public Uri UriSource { get; set; }
    }
}
