// Stand-in for Silverlight: shows an image; nothing is loaded, so it takes no space.
using System.Windows.Media;

namespace System.Windows.Controls
{
    public sealed class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;
    }
}
